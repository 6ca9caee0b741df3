using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// FVSCHEDULE(principal, schedule): the principal compounded by each rate of the schedule in
	/// turn.
	/// </summary>
	internal sealed class Class904 : FormulaNodes.ArrayFunctionBase
	{
		internal Class904(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		/// <summary>
		/// The principal is read as a number; the rates are collected on the iteration value stack
		/// and dropped again afterwards.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 2))
			{
				return 0.0;
			}
			double result = this.EvaluateValue(ref state, this.arguments[0]);
			state.Iteration.Begin();
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int start = state.Iteration.ValueCount();
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			this.arguments[1].WriteBack(ref state);
			if (!state.HasError())
			{
				double[] rates = state.Iteration.GetValues();
				for (int i = start; i < state.Iteration.ValueCount(); i++)
				{
					result *= 1.0 + rates[i];
				}
				result = state.ValidateNumber(result);
			}
			else
			{
				result = 0.0;
			}
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
		}
	}
}
