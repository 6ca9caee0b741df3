internal partial class FormulaNodes
{
	/// <summary>
	/// WORKDAY(start_date, days, [holidays]): the date that many working days before or after the start. The third argument, when given, is the holidays; the weekend is always
	/// Saturday and Sunday (pattern "0000011", five working days).
	/// </summary>
	internal sealed class WorkdayFixedWeekendFunction : FormulaNodes.NetworkDaysFunction
	{
		internal WorkdayFixedWeekendFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, bool useDate1904) : base(engine, kind, args, owner, useDate1904)
		{
		}

		/// <summary>No argument is expanded element by element: the holidays are a list.</summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return false;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.BindFixedWeekend(ref state, result, this.AddWorkdays);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			this.StoreFixedWeekend(ref state, index, sink, this.AddWorkdays);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckCountRange(ref state, 2, 3))
			{
				slot.StoreNumberValue(ref state, this.ReadDouble(ref state));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.ReadFixedWeekend(ref state, this.AddWorkdays);
		}
	}
}
