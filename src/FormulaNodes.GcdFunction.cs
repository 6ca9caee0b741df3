using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// GCD(number1, [number2], ...): the greatest common divisor.
	/// </summary>
	internal sealed class GcdFunction : FormulaNodes.CollectedNumbersFunction
	{
		internal GcdFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
		{
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.CheckCountRange(ref state, 1, 255) ? this.ComputeOverNumbers(ref state, 0, GcdFunction.Compute) : 0.0;
		}

		/// <summary>
		/// The greatest common divisor of the values, each truncated to an integer. A negative
		/// value, or one of 2^53 or more, is #NUM!.
		/// </summary>
		private static double Compute(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			double result = 0.0;
			for (int i = 0; i < count; i++)
			{
				double value = Math.Floor(values[start + i]);
				if (value < 0.0 || value >= 9007199254740992.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				result = GcdFunction.Divisor(result, value);
			}
			return result;
		}

		/// <summary>Euclid's algorithm on two non-negative integers held as doubles.</summary>
		internal static double Divisor(double first, double second)
		{
			while (second != 0.0)
			{
				double remainder = first % second;
				first = second;
				second = remainder;
			}
			return first;
		}
	}
}
