using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// EXPONDIST(x, lambda, cumulative): the exponential distribution.
	/// </summary>
	internal sealed class ConditionalCombiner : FormulaNodes.BaseNode
	{
		internal ConditionalCombiner(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third)
		{
		}

		internal override int FunctionId()
		{
			return 280;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ConditionalCombiner.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadBool(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(ConditionalCombiner.Compute(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateBoolean(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ConditionalCombiner.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadBool(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ConditionalCombiner.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadBool(ref state));
		}

		/// <summary>
		/// 1 - exp(-lambda x) when cumulative, else the density lambda exp(-lambda x). A negative x
		/// or a lambda that is not positive is #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, double x, double lambda, bool cumulative)
		{
			// x = 0 is allowed and gives 0 when cumulative or lambda as the density. A NaN
			// argument fails these tests and ends in #NUM!.
			if (x >= 0.0 && lambda > 0.0)
			{
				// For lambda 2 and x 0.5, exp(-1) is about 0.3679, so the cumulative value is
				// about 0.6321 and the density about 0.7358.
				double result = cumulative ? 1.0 - Math.Exp(-lambda * x) : lambda * Math.Exp(-lambda * x);
				double magnitude = Math.Abs(result);
				if (magnitude <= double.MaxValue)
				{
					// Subnormal results, such as the density for a very large lambda times x, are
					// flushed to 0.
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
