using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// NEGBINOMDIST(number_f, number_s, probability_s): the probability of number_f failures
	/// before the number_s-th success.
	/// </summary>
	internal sealed class BinomialDistribution : FormulaNodes.BaseNode
	{
		internal BinomialDistribution(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third)
		{
		}

		internal override int FunctionId()
		{
			return 292;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// The first two arguments are read as integer indexes, the probability as a double.
			result.SetNumber(BinomialDistribution.Compute(ref state, this.firstArgument.ReadIndex(ref state), this.secondArgument.ReadIndex(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(BinomialDistribution.Compute(ref state, FormulaNodes.CountCells(ref state, state.get_Slots()[index]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 1]), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, BinomialDistribution.Compute(ref state, this.firstArgument.ReadIndex(ref state), this.secondArgument.ReadIndex(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return BinomialDistribution.Compute(ref state, this.firstArgument.ReadIndex(ref state), this.secondArgument.ReadIndex(ref state), this.thirdArgument.ReadDouble(ref state));
		}

		/// <summary>
		/// C(failures + successes - 1, successes - 1) p^successes (1 - p)^failures, taken as
		/// successes / (failures + successes) times the binomial point probability of successes
		/// in failures + successes trials. Failures below 0, successes below 1 or a probability
		/// outside [0, 1] is #NUM!.
		/// </summary>
		internal static double Compute(ref CalcEngine.EvalState state, int failures, int successes, double probability)
		{
			// A NaN probability fails both range tests and ends in #NUM!, as do zero successes.
			if (failures >= 0 && successes >= 1 && probability >= 0.0 && probability <= 1.0)
			{
				int trials = failures + successes;
				// For 2 failures and 3 successes, trials is 5, and the factor 3 / 5 turns C(5, 3)
				// = 10 into C(4, 2) = 6, the coefficient the negative binomial needs.
				double result = DiscreteDistributions.BinomialCumulativeSum(successes, trials, probability) * successes / trials;
				double magnitude = Math.Abs(result);
				// Infinity and NaN fail this test and fall through to #NUM!; subnormal results
				// become exactly 0.
				if (magnitude <= double.MaxValue)
				{
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
