using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// LCM(number1, [number2], ...): the least common multiple.
	/// </summary>
	internal sealed class LcmFunction : FormulaNodes.CollectedNumbersFunction
	{
		internal LcmFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
		{
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.CheckCountRange(ref state, 1, 255) ? this.ComputeOverNumbers(ref state, 0, LcmFunction.Compute) : 0.0;
		}

		/// <summary>
		/// The least common multiple of the values, each truncated to an integer; 0 when any of
		/// them is 0. A negative value, or a result of 2^53 or more, is #NUM!.
		/// </summary>
		private static double Compute(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			double result = 1.0;
			bool hasZero = false;
			for (int i = 0; i < count; i++)
			{
				double value = Math.Floor(values[start + i]);
				if (value < 0.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				if (value == 0.0)
				{
					hasZero = true;
					continue;
				}
				result = result / GcdFunction.Divisor(result, value) * value;
				if (result >= 9007199254740992.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
			}
			return hasZero ? 0.0 : result;
		}
	}
}
