using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// GAMMAINV(probability, alpha, beta): the inverse of the cumulative gamma distribution.
	/// </summary>
	internal sealed class TripleMath : FormulaNodes.BaseNode
	{
		internal TripleMath(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third)
		{
		}

		internal override int FunctionId()
		{
			return 287;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(TripleMath.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The three arguments sit in consecutive slots, from index to index + 2, in order.
			sink.SetNumber(TripleMath.Compute(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, TripleMath.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return TripleMath.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state));
		}

		/// <summary>
		/// The x with GAMMADIST(x, alpha, beta, TRUE) = probability. The probability must lie in
		/// [0, 1) and alpha and beta must be positive, else #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, double probability, double alpha, double beta)
		{
			// Each test is written so that a NaN argument fails it and ends in #NUM!. A
			// probability of 1 is excluded because the inverse there has no finite value.
			if (probability >= 0.0 && probability < 1.0 && alpha > 0.0 && beta > 0.0)
			{
				// The inverse at scale 1 is stretched by the scale beta. For example, 2.0 at scale
				// 1 with beta 3 gives 6.0.
				double result = GammaFunctions.InverseRegularizedGamma(probability, alpha) * beta;
				double magnitude = Math.Abs(result);
				// This rejects infinity, and also NaN because every comparison with NaN is false.
				if (magnitude <= double.MaxValue)
				{
					// Results below the smallest normal double become 0 rather than a subnormal. A
					// probability of 0 also ends here with 0.
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
