using System;
using SpreadsheetGear;

/// <summary>
/// Base of the functions with several range and criteria pairs: SUMIFS and AVERAGEIFS
/// (value range, then the pairs) and COUNTIFS (the pairs only). A cell position counts when the
/// cell at that position of every criteria range meets its criteria; all ranges must have the
/// shape of the first criteria range.
/// </summary>
internal abstract class ValueNodeBase2 : FormulaNodes.ArgumentCheckedFunctionBase
{
	/// <summary>What is worked out over the cell positions that meet every criteria.</summary>
	internal enum ValueMode
	{
		Sum = 1,
		Count = 2,
		Average = 3
	}

	internal ValueNodeBase2(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent)
	{
	}

	internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
	{
		this.Emit(ref state, result);
	}

	/// <summary>
	/// Evaluates the arguments into levels of their own and writes the sum, count or average of
	/// the positions that meet every criteria to result. A range argument that is no area, or a
	/// criteria range of another shape, is #VALUE!; an average over no numbers is #DIV/0!; an
	/// error in a value cell that counts is passed on. An error in a criteria argument becomes
	/// the criteria, as in AVERAGEIF.
	/// </summary>
	internal void EvaluateIfs(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result, ValueMode mode)
	{
		int first = (mode == ValueMode.Count) ? 0 : 1;
		int pairs = (this.ArgumentCount() - first) / 2;
		if (pairs == 0 || (this.ArgumentCount() - first) % 2 != 0)
		{
			result.method_42(ref state, ValueError.Value);
			return;
		}
		int startSlot = state.get_SlotIndex();
		FormulaNodes.ResultWriter values = null;
		if (first == 1)
		{
			state.PushLevel();
			values = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, values);
			PrepareArea(ref state, values);
		}
		FormulaNodes.ResultWriter[] ranges = new FormulaNodes.ResultWriter[pairs];
		CalcEngine.CriteriaMatch[] criteria = new CalcEngine.CriteriaMatch[pairs];
		for (int i = 0; i < pairs && state.IsErrorFree(); i++)
		{
			state.PushLevel();
			ranges[i] = state.CurrentNode2();
			this.arguments[first + 2 * i].BindTo(ref state, ranges[i]);
			PrepareArea(ref state, ranges[i]);
			if (state.HasError())
			{
				break;
			}
			state.PushLevel();
			FormulaNodes.ResultWriter criterion = state.CurrentNode2();
			this.arguments[first + 2 * i + 1].BindTo(ref state, criterion);
			criterion.ApplyValueTo(ref state);
			if (state.HasError())
			{
				criterion.method_1(state.get_Error());
				state.ClearError();
			}
			criteria[i].Prepare(ref state, criterion, false, CalculationSettings.CompareMode.Wildcards);
		}
		if (state.IsErrorFree())
		{
			this.Accumulate(ref state, result, mode, values, ranges, criteria);
		}
		else
		{
			result.method_1(state.get_Error());
		}
		state.PopLevels(state.get_SlotIndex() - startSlot);
	}

	private void Accumulate(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result, ValueMode mode, FormulaNodes.ResultWriter values, FormulaNodes.ResultWriter[] ranges, CalcEngine.CriteriaMatch[] criteria)
	{
		int rows = ranges[0].EndRow - ranges[0].FirstRow + 1;
		int columns = ranges[0].ColEnd - ranges[0].ColStart + 1;
		for (int i = 1; i < ranges.Length; i++)
		{
			if (ranges[i].EndRow - ranges[i].FirstRow + 1 != rows || ranges[i].ColEnd - ranges[i].ColStart + 1 != columns)
			{
				result.method_42(ref state, ValueError.Value);
				return;
			}
		}
		if (values != null && (values.EndRow - values.FirstRow + 1 != rows || values.ColEnd - values.ColStart + 1 != columns))
		{
			result.method_42(ref state, ValueError.Value);
			return;
		}
		bool blankMatches = true;
		for (int i = 0; i < criteria.Length; i++)
		{
			blankMatches &= criteria[i].MatchesBlank;
		}
		FormulaNodes.ResultSink cell = new FormulaNodes.ResultSink(false);
		double count = 0.0;
		double total = 0.0;
		double numbers = 0.0;
		for (int column = 0; column < columns && state.IsErrorFree(); column++)
		{
			// Past the last row used in this column of every range all cells are blank, so those
			// rows count together, or not at all.
			int used = 0;
			for (int i = 0; i < ranges.Length; i++)
			{
				used = Math.Max(used, ranges[i].GetOwner().GetColumnRuns(ranges[i].ColStart + column).Length() - ranges[i].FirstRow);
			}
			if (values != null)
			{
				used = Math.Max(used, values.GetOwner().GetColumnRuns(values.ColStart + column).Length() - values.FirstRow);
			}
			used = Math.Min(Math.Max(used, 0), rows);
			for (int row = 0; row < used && state.IsErrorFree(); row++)
			{
				bool matches = true;
				for (int i = 0; i < ranges.Length && matches; i++)
				{
					ranges[i].GetOffsetCell(ref state, row, column).method_82(ref state, cell);
					matches = Meets(ref state, ref criteria[i], cell);
				}
				if (!matches)
				{
					continue;
				}
				count += 1.0;
				if (values != null)
				{
					values.GetOffsetCell(ref state, row, column).method_82(ref state, cell);
					if (cell.GetKind() == FormulaNodes.ArgumentKind.Number2)
					{
						total += cell.method_14();
						numbers += 1.0;
					}
					else if (cell.GetKind() == FormulaNodes.ArgumentKind.ErrorValue)
					{
						state.set_Error(cell.method_0());
					}
				}
			}
			if (blankMatches)
			{
				count += rows - used;
			}
		}
		if (state.HasError())
		{
			result.method_1(state.get_Error());
			return;
		}
		switch (mode)
		{
		case ValueMode.Count:
			result.SetNumber(count);
			break;
		case ValueMode.Sum:
			result.method_54(ref state, total);
			break;
		default:
			if (numbers > 0.0)
			{
				result.method_54(ref state, total / numbers);
			}
			else
			{
				result.method_42(ref state, ValueError.Div0);
			}
			break;
		}
	}

	/// <summary>Turns range into an area; an error value it holds goes to the state.</summary>
	private static void PrepareArea(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter range)
	{
		range.Prepare(ref state);
		if (range.GetKind() == FormulaNodes.ArgumentKind.ErrorValue)
		{
			state.set_Error(range.method_0());
		}
	}

	/// <summary>True when the value in cell meets criteria.</summary>
	internal static bool Meets(ref CalcEngine.EvalState state, ref CalcEngine.CriteriaMatch criteria, FormulaNodes.ResultSink cell)
	{
		switch (cell.GetKind())
		{
		case FormulaNodes.ArgumentKind.Empty2:
			return criteria.MatchesBlank;
		case FormulaNodes.ArgumentKind.Number2:
			return criteria.MatchesNumber(ref state, cell.method_14());
		case FormulaNodes.ArgumentKind.Name2:
			return criteria.MatchesRange(ref state, ref cell.struct98_0);
		case FormulaNodes.ArgumentKind.Boolean:
			return criteria.MatchesNegation(ref state, cell.method_12());
		case FormulaNodes.ArgumentKind.ErrorValue:
			return criteria.MatchesError(ref state, cell.method_0());
		}
		return false;
	}
}
