using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// GAMMADIST(x, alpha, beta, cumulative): the gamma distribution.
	/// </summary>
	internal sealed class QuadrupleMath : FormulaNodes.FourArgFunctionBase
	{
		/// <summary>
		/// Flags Number | flag_15 match the ones FourArgumentMath passes for its four-argument
		/// distribution.
		/// </summary>
		internal QuadrupleMath(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third, FormulaNode fourth) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third, fourth)
		{
		}

		internal override int FunctionId()
		{
			return 286;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(QuadrupleMath.Compute(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The four arguments sit in consecutive slots starting at index, with the cumulative
			// flag in the fourth.
			sink.SetNumber(QuadrupleMath.Compute(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateBoolean(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, QuadrupleMath.Compute(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return QuadrupleMath.Compute(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state));
		}

		/// <summary>
		/// The regularized lower incomplete gamma P(alpha, x / beta) when cumulative, else the
		/// density. A negative x or an alpha or beta that is not positive is #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, double x, double alpha, double beta, bool cumulative)
		{
			// NaN in x, alpha or beta fails these comparisons, so it also ends in #NUM!; x = 0 is
			// allowed.
			if (x >= 0.0 && alpha > 0.0 && beta > 0.0)
			{
				// The cumulative form evaluates at x / beta: x = 6 with beta = 2 evaluates the
				// regularized gamma at 3 with shape alpha.
				double result = cumulative ? GammaFunctions.RegularizedLowerGamma(x / beta, alpha) : GammaFunctions.GammaDensity(x, alpha, beta);
				double magnitude = Math.Abs(result);
				// An infinite or NaN result fails this check and becomes #NUM!.
				if (magnitude <= double.MaxValue)
				{
					// Magnitudes below the smallest normal double are returned as 0, so subnormal
					// results never escape.
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
