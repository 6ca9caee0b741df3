using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// FVSCHEDULE(principal, schedule): the principal compounded by each rate of the schedule in
	/// turn.
	/// </summary>
	internal sealed class FvScheduleFunction : FormulaNodes.CollectedNumbersFunction
	{
		internal FvScheduleFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
		{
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
			double principal = this.EvaluateValue(ref state, this.arguments[0]);
			return this.ComputeOverNumbers(ref state, 1, delegate(ref CalcEngine.EvalState list, double[] rates, int start, int count)
			{
				double result = principal;
				for (int i = start; i < start + count; i++)
				{
					result *= 1.0 + rates[i];
				}
				return list.ValidateNumber(result);
			});
		}
	}
}
