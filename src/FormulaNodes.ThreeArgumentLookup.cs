using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// POISSON(x, mean, cumulative): the Poisson distribution.
	/// </summary>
	internal sealed class ThreeArgumentLookup : FormulaNodes.BaseNode
	{
		internal ThreeArgumentLookup(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third)
		{
		}

		internal override int FunctionId()
		{
			return 300;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ThreeArgumentLookup.Compute(ref state, this.firstArgument.ReadIndex(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadBool(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(ThreeArgumentLookup.Compute(ref state, FormulaNodes.CountCells(ref state, state.get_Slots()[index]), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateBoolean(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ThreeArgumentLookup.Compute(ref state, this.firstArgument.ReadIndex(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadBool(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ThreeArgumentLookup.Compute(ref state, this.firstArgument.ReadIndex(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadBool(ref state));
		}

		/// <summary>
		/// P(X &lt;= x) when cumulative, else P(X = x), for X Poisson with the given mean. A
		/// negative x or mean is #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, int x, double mean, bool cumulative)
		{
			// A NaN mean also fails this test and falls to #NUM!. x = 0 with mean 0 passes.
			if (x >= 0 && mean >= 0.0)
			{
				double result = cumulative ? GammaFunctions.PoissonCumulative(x, mean) : GammaFunctions.PoissonProbability(x, mean);
				double magnitude = Math.Abs(result);
				// NaN and infinity both fail this comparison, so an undefined or overflowed
				// probability becomes #NUM! instead of a value.
				if (magnitude <= double.MaxValue)
				{
					// Anything below the smallest normal double (about 2.2e-308) is flushed to 0,
					// so subnormal probabilities never reach a cell.
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			// The error is set on the shared state; the returned 0 is not meant to be used as a
			// result.
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
