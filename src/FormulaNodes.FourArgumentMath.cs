using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// NORMDIST(x, mean, standard_dev, cumulative): the normal distribution.
	/// </summary>
	internal sealed class FourArgumentMath : FormulaNodes.FourArgFunctionBase
	{
		/// <summary>
		/// Flags Number | flag_15 match the ones QuadrupleMath passes for its four-argument
		/// distribution.
		/// </summary>
		internal FourArgumentMath(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third, FormulaNode fourth) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third, fourth)
		{
		}

		internal override int FunctionId()
		{
			return 293;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// The cumulative flag is read as a boolean, while the other three arguments are read
			// as doubles.
			result.SetNumber(FourArgumentMath.Compute(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The four arguments sit in consecutive slots starting at index, with the cumulative
			// flag in the fourth.
			sink.SetNumber(FourArgumentMath.Compute(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateBoolean(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, FourArgumentMath.Compute(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return FourArgumentMath.Compute(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state));
		}

		/// <summary>
		/// The cumulative normal distribution at x when cumulative, else its density. A deviation
		/// that is not positive is #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, double x, double mean, double standardDeviation, bool cumulative)
		{
			// A NaN deviation fails this test too, so NaN, zero and negative deviations all end in
			// #NUM!.
			if (standardDeviation > 0.0)
			{
				double result = cumulative ? FormulaNodes.NormalCdf(x, mean, standardDeviation) : FormulaNodes.NormalPdf(x, mean, standardDeviation);
				double magnitude = Math.Abs(result);
				// An infinite or NaN result fails this check and is reported as #NUM! instead of
				// being returned.
				if (magnitude <= double.MaxValue)
				{
					// Magnitudes below the smallest normal double are returned as 0, so subnormal
					// results never escape; 1E-310 becomes 0.
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
