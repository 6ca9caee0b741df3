using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// GCD(number1, [number2], ...): the greatest common divisor.
	/// </summary>
	internal sealed class Class853 : FormulaNodes.ArrayFunctionBase
	{
		internal Class853(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		/// <summary>
		/// Collects the numbers of every argument on the iteration value stack, passes them to
		/// Compute and drops them again, restoring the stack's owner and mode.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckCountRange(ref state, 1, 255))
			{
				return 0.0;
			}
			state.Iteration.Begin();
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int start = state.Iteration.ValueCount();
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			for (int i = 0; i < this.ArgumentCount(); i++)
			{
				this.arguments[i].WriteBack(ref state);
			}
			double result = state.HasError() ? 0.0 : Class853.Compute(ref state, state.Iteration.GetValues(), start, state.Iteration.ValueCount() - start);
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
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
				result = Class853.Divisor(result, value);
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
