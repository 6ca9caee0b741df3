using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// LCM(number1, [number2], ...): the least common multiple.
	/// </summary>
	internal sealed class Class854 : FormulaNodes.ArrayFunctionBase
	{
		internal Class854(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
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
			double result = state.HasError() ? 0.0 : Class854.Compute(ref state, state.Iteration.GetValues(), start, state.Iteration.ValueCount() - start);
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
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
				result = result / Class853.Divisor(result, value) * value;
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
