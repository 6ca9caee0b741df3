using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// MULTINOMIAL(number1, [number2], ...): the multinomial coefficient.
	/// </summary>
	internal sealed class MultinomialFunction : FormulaNodes.CollectedNumbersFunction
	{
		internal MultinomialFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
		{
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.CheckCountRange(ref state, 1, 255) ? this.ComputeOverNumbers(ref state, 0, MultinomialFunction.Compute) : 0.0;
		}

		/// <summary>
		/// (a1 + a2 + ...)! / (a1! a2! ...) for the values truncated to integers, built up as a
		/// product of binomial coefficients. A negative value, or a result too large for a double,
		/// is #NUM!.
		/// </summary>
		private static double Compute(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			double result = 1.0;
			double total = 0.0;
			for (int i = 0; i < count; i++)
			{
				double value = Math.Floor(values[start + i]);
				if (value < 0.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				total += value;
				if (total > int.MaxValue)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				result *= DiscreteDistributions.Combinations((int)total, (int)value);
			}
			return state.ValidateNumber(result);
		}
	}
}
