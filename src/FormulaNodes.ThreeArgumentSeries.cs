using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// NORMINV(probability, mean, standard_dev): the inverse of the cumulative normal
	/// distribution.
	/// </summary>
	internal sealed class ThreeArgumentSeries : FormulaNodes.BaseNode
	{
		internal ThreeArgumentSeries(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third)
		{
		}

		internal override int FunctionId()
		{
			return 295;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ThreeArgumentSeries.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(ThreeArgumentSeries.Compute(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ThreeArgumentSeries.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ThreeArgumentSeries.Compute(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state));
		}

		/// <summary>
		/// mean + standard_dev * z, with z the standard normal quantile of probability. The
		/// probability must lie strictly between 0 and 1 and the deviation must be positive, else
		/// #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, double probability, double mean, double standardDeviation)
		{
			// Bounds are strict because a probability of 0 or 1 has an infinite quantile. A zero
			// or negative deviation is rejected, and any NaN argument also fails here.
			if (probability > 0.0 && probability < 1.0 && standardDeviation > 0.0)
			{
				double result = FormulaNodes.NormalQuantile(probability, mean, standardDeviation);
				double magnitude = Math.Abs(result);
				// This rejects NaN and infinity as #NUM!. For example, a mean near double.MaxValue
				// plus a large deviation overflows to infinity.
				if (magnitude <= double.MaxValue)
				{
					// This is the same subnormal flush as POISSON, so a result of 1e-310 is
					// returned as exactly 0.
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			// The error is recorded on the shared state, and the 0 is returned only to satisfy the
			// signature.
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
