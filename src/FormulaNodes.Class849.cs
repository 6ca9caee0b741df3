internal partial class FormulaNodes
{
	/// <summary>
	/// WORKDAY(start_date, days, [holidays]): the date that many working days before or after the start. The third argument, when given, is the holidays; the weekend is always
	/// Saturday and Sunday (pattern "0000011", five working days).
	/// </summary>
	internal sealed class Class849 : FormulaNodes.NetworkDaysFunction
	{
		internal Class849(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, bool useDate1904) : base(engine, kind, args, owner, useDate1904)
		{
		}

		/// <summary>No argument is expanded element by element: the holidays are a list.</summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return false;
		}

		/// <summary>
		/// The holidays are evaluated into the result node itself, which is then overwritten by
		/// the number.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (this.CheckCountRange(ref state, 2, 3))
			{
				if (this.ArgumentCount() == 3)
				{
					if (this.arguments[2].ReturnsNumber())
					{
						this.arguments[2].Emit(ref state, result);
					}
					else
					{
						this.arguments[2].BindTo(ref state, result);
					}
				}
				result.SetNumber(this.AddWorkdays(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), new CharBuffer("0000011"), 5, (this.ArgumentCount() == 3) ? result : null));
			}
		}

		/// <summary>The arguments are already evaluated into consecutive slots.</summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (this.CheckCountRange(ref state, 2, 3))
			{
				sink.SetNumber(this.AddWorkdays(ref state, this.EvaluateNumber(ref state, state.get_Slots()[index]), this.EvaluateNumber(ref state, state.get_Slots()[index + 1]), new CharBuffer("0000011"), 5, (this.ArgumentCount() == 3) ? state.get_Slots()[index + 2] : null));
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckCountRange(ref state, 2, 3))
			{
				slot.method_114(ref state, this.ReadDouble(ref state));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckCountRange(ref state, 2, 3))
			{
				return 0.0;
			}
			ResultWriter holidays = null;
			if (this.ArgumentCount() == 3)
			{
				state.PushLevel();
				holidays = state.CurrentNode2();
				if (this.arguments[2].ReturnsNumber())
				{
					this.arguments[2].Emit(ref state, holidays);
				}
				else
				{
					this.arguments[2].BindTo(ref state, holidays);
				}
			}
			double result = this.AddWorkdays(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), new CharBuffer("0000011"), 5, holidays);
			state.PopLevels(this.ArgumentCount() - 2);
			return result;
		}
	}
}
