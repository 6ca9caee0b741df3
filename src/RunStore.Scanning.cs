/*
 * Scans the store's rows as a sequence of typed runs (numbers, formula result slots, text
 * references and boolean/error codes) and feeds them to the calculation engine for lookups,
 * totals, criteria filtering and sorting. Each scan follows one pattern. A start call positions a
 * cursor and returns the length of the first run, clipped to the end row. The loop handles that
 * run by its kind, moves Position past it, and asks an advance call for the next run; that call
 * returns 0 when no segment follows. Stores are read through Cursor.Index, so these calls must set
 * the cursor's segment and index before any item is read. StartScan/AdvanceScan and
 * BeginRun/AdvanceRun skip gaps between segments, while BeginBoundedRun/AdvanceBoundedRun report
 * each gap as an Error run so blank rows can be tested.
 */
using System;

internal partial class RunStore : IArraySearch
{
	/// <summary>
	/// Returns the absolute row of the first cell whose comparison with writer yields 0, or -1 when
	/// no cell up to RowEnd gives 0. Which run kinds take part depends on writer.GetKind(); number
	/// cells are compared through CompareDoubleRounded against the stored double.
	/// </summary>
	internal int FindFirstMismatch(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		for (int count = StartScan(ref state); count != 0; count = AdvanceScan(ref state))
		{
			// The cursor's Kind and Index were set by StartScan or AdvanceScan and decide which
			// store holds this run's cells.
			RunKind kind = state.Cursor.Kind;
			switch (kind)
			{
			case RunKind.Number:
			{
				for (int i = 0; i < count; i++)
				{
					if (writer.CompareDoubleRounded(ref state, ref numberStore.items[state.Cursor.Index + i]) == 0)
					{
						return state.Cursor.Position + i;
					}
				}
				break;
			}
			case RunKind.Formula:
			{
				// ScanRuns' count splits the run: the first evaluated slots are compared through
				// their Number field, and the remaining slots answer the comparison themselves
				// through ApplyTallyNegated.
				int evaluated = ScanRuns(ref state, count, false);
				for (int i = 0; i < evaluated; i++)
				{
					if (writer.CompareDoubleRounded(ref state, ref resultSlotStore.items[state.Cursor.Index + i].Number) == 0)
					{
						return state.Cursor.Position + i;
					}
				}
				for (int j = evaluated; j < count; j++)
				{
					if (resultSlotStore.items[state.Cursor.Index + j].ApplyTallyNegated(ref state, writer) == 0)
					{
						return state.Cursor.Position + j;
					}
				}
				break;
			}
			case RunKind.Text:
				// Text cells hold an index into Rows(); they are compared only when the argument
				// kind is Name2.
				if (writer.GetKind() == FormulaNodes.ArgumentKind.Name2)
				{
					for (int i = 0; i < count; i++)
					{
						if (Rows()[integerStore.items[state.Cursor.Index + i]].CompareToCell(Sheet(), ref state, writer) == 0)
						{
							return state.Cursor.Position + i;
						}
					}
				}
				break;
			case RunKind.Boolean:
			case RunKind.Error:
				// Boolean and error codes share integerStore and are compared only against empty,
				// boolean or error arguments; for any other argument kind the run is passed over.
				switch (writer.GetKind())
				{
				case FormulaNodes.ArgumentKind.Empty2:
				case FormulaNodes.ArgumentKind.Boolean:
				case FormulaNodes.ArgumentKind.ErrorValue:
				{
					for (int i = 0; i < count; i++)
					{
						if (writer.CompareErrorCode(ref state, integerStore.items[state.Cursor.Index + i]) == 0)
						{
							return state.Cursor.Position + i;
						}
					}
					break;
				}
				}
				break;
			}
			// Position moves past the run before the RowEnd check, so the loop stops once the
			// requested rows are covered; for example Position 10 with count 5 becomes 15.
			state.Cursor.Position += count;
			if (state.Cursor.Position > state.RowEnd)
			{
				break;
			}
		}
		return -1;
	}

	/// <summary>
	/// Exact double equality search over number cells and formula results; text and boolean/error
	/// runs are passed over. Because == is used, a NaN target never matches a stored number, and
	/// 0.0 equals -0.0. Returns the absolute row of the first hit or -1.
	/// </summary>
	internal int FindFirstEqualNumber(ref CalcEngine.EvalState state, double value)
	{
		for (int count = StartScan(ref state); count != 0; count = AdvanceScan(ref state))
		{
			RunKind kind = state.Cursor.Kind;
			switch (kind)
			{
			case RunKind.Number:
			{
				for (int i = 0; i < count; i++)
				{
					if (numberStore.items[state.Cursor.Index + i] == value)
					{
						return state.Cursor.Position + i;
					}
				}
				break;
			}
			case RunKind.Formula:
			{
				int evaluated = ScanRuns(ref state, count, false);
				for (int i = 0; i < evaluated; i++)
				{
					if (resultSlotStore.items[state.Cursor.Index + i].Number == value)
					{
						return state.Cursor.Position + i;
					}
				}
				for (int j = evaluated; j < count; j++)
				{
					// Slots after the evaluated prefix are compared by the slot's own ordered
					// comparison, which receives the target by reference.
					if (resultSlotStore.items[state.Cursor.Index + j].CompareDoubleOrdered(ref state, ref value) == 0)
					{
						return state.Cursor.Position + j;
					}
				}
				break;
			}
			}
			state.Cursor.Position += count;
			if (state.Cursor.Position > state.RowEnd)
			{
				break;
			}
		}
		return -1;
	}

	/// <summary>
	/// Writes the number, formula result and boolean code of each scanned row to state in row
	/// order; text runs write nothing. Number runs go out as one block, while formula slots write
	/// their number or zero and boolean codes pass through ApplyNumber one at a time.
	/// </summary>
	internal void WriteRuns(ref CalcEngine.EvalState state)
	{
		for (int count = StartScan(ref state); count != 0; count = AdvanceScan(ref state))
		{
			RunKind kind = state.Cursor.Kind;
			switch (kind)
			{
			case RunKind.Number:
				state.WriteArrayRange(numberStore.items, state.Cursor.Index, count);
				break;
			case RunKind.Formula:
				for (int i = 0; i < count; i++)
				{
					resultSlotStore.items[state.Cursor.Index + i].WriteNumberOrZero(ref state);
				}
				break;
			case RunKind.Boolean:
				for (int i = 0; i < count; i++)
				{
					ApplyNumber(ref state, integerStore.items[state.Cursor.Index + i]);
				}
				break;
			}
			state.Cursor.Position += count;
			if (state.Cursor.Position > state.RowEnd)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Returns position itself when it lies inside a run, otherwise the start row of the next run,
	/// or SpreadsheetLimits.RowBoundary when no run follows. FindSegmentIndex can return a segment
	/// that ends before position, and that is how a gap is detected.
	/// </summary>
	internal int NextBoundary(int position)
	{
		int segment = FindSegmentIndex(position);
		if (position <= runSegments.Items[segment].EndIndex())
		{
			return position;
		}
		return (segment = runSegments.NextIndex(segment)) < runSegments.Items.Length ? runSegments.Items[segment].startIndex : SpreadsheetLimits.RowBoundary;
	}

	/// <summary>
	/// Moves cursor to position and returns false when GetKind reports RunKind.Error, the kind the
	/// scans treat as a gap between runs.
	/// </summary>
	internal bool method_41(ref RunCursor cursor, int position)
	{
		cursor.Position = position;
		return GetKind(ref cursor) != RunKind.Error;
	}

	internal bool IsWithinSegment(int position)
	{
		return position <= runSegments.Items[FindSegmentIndex(position)].EndIndex();
	}

	/// <summary>
	/// Inside a run, boundary is the row just after that run and the result is true. In a gap,
	/// boundary is the next run's start (or RowBoundary) and the result is false. Example: with a
	/// run over rows 5..9, position 7 gives 10 and true; position 12 with the next run at 20 gives
	/// 20 and false.
	/// </summary>
	internal bool TryGetNextBoundary(int position, out int boundary)
	{
		int segment = FindSegmentIndex(position);
		int end = runSegments.Items[segment].EndIndex();
		if (position <= end)
		{
			boundary = end + 1;
			return true;
		}
		int next = runSegments.NextIndex(segment);
		segment = next;
		boundary = ((next < runSegments.Items.Length) ? runSegments.Items[segment].startIndex : SpreadsheetLimits.RowBoundary);
		return false;
	}

	internal bool HasFormulas()
	{
		return !resultSlotStore.IsEmpty();
	}

	/// <summary>
	/// True only when position falls inside a run of kind Formula; a row in the gap after a formula
	/// run returns false because of the end check.
	/// </summary>
	internal bool IsFormulaRun(int position)
	{
		int segment = FindSegmentIndex(position);
		RunSpec[] items = runSegments.Items;
		if (items[segment].Kind == RunKind.Formula)
		{
			return position <= items[segment].EndIndex();
		}
		return false;
	}

	/// <summary>
	/// Reports whether rows first..last touch any run: either first lies inside one, or the next
	/// run starts no later than last. Example: with runs 0..4 and 8..12, first 5 and last 7 give
	/// false, while last 8 gives true.
	/// </summary>
	internal bool HasContiguousRun(int first, int last)
	{
		int segment = FindSegmentIndex(first);
		if (first > runSegments.Items[segment].EndIndex())
		{
			segment = runSegments.NextIndex(segment);
			if (segment >= runSegments.Items.Length || last < runSegments.Items[segment].startIndex)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Calls SplitAt with its absolute row on each formula slot between first and last, and returns
	/// at once when the store has no formula slots. BeginRun and AdvanceRun skip gaps, so only
	/// stored cells are visited.
	/// </summary>
	internal void MarkFormulasDirty(int first, int last)
	{
		if (!HasFormulas())
		{
			return;
		}
		for (int count = BeginRun(out var cursor, first, last); count != 0; count = AdvanceRun(ref cursor, last))
		{
			if (cursor.Kind == RunKind.Formula)
			{
				for (int i = 0; i < count; i++)
				{
					resultSlotStore.items[cursor.Index + i].SplitAt(Tables(), cursor.Position + i);
				}
			}
			cursor.Position += count;
			if (cursor.Position > last)
			{
				break;
			}
		}
	}

	/// <summary>
	/// For every formula slot in first..last, refreshes the Lookups() entry named by the slot's
	/// node index, passing the whole range rather than the slot's row. A node shared by several
	/// slots is refreshed once per slot.
	/// </summary>
	internal void PropagateFormulaChanges(int first, int last)
	{
		if (!HasFormulas())
		{
			return;
		}
		for (int count = BeginRun(out var cursor, first, last); count != 0; count = AdvanceRun(ref cursor, last))
		{
			if (cursor.Kind == RunKind.Formula)
			{
				for (int i = 0; i < count; i++)
				{
					Lookups()[resultSlotStore.items[cursor.Index + i].GetNodeIndex()].Refresh(this, first, last);
				}
			}
			cursor.Position += count;
			if (cursor.Position > last)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Acts only when formula slots exist. The cell info at first gets method_41 and, when the
	/// range spans more than one row, the cell info at last gets method_43, each only if its
	/// method_45 returns false.
	/// </summary>
	internal void TouchBoundary(int first, int last)
	{
		if (HasFormulas())
		{
			RangeCursor info = GetCellInfo(first);
			if (!info.method_45())
			{
				info.method_41();
			}
			if (first < last)
			{
				info = GetCellInfo(last);
				if (!info.method_45())
				{
					info.method_43();
				}
			}
		}
	}

	/// <summary>
	/// Marks every formula slot in first..last dirty with the sheet's ShowFlagA setting, and passes
	/// every number cell by reference to its cell style's FormatDouble, so the style can rewrite
	/// the stored value in place. The store's version field is used as the column for the style
	/// lookup.
	/// </summary>
	internal void RefreshCellValues(int first, int last)
	{
		RunCursor cursor;
		Worksheet2 sheet = calculator;
		bool flag = sheet.ShowFlagA();
		int column = version;
		int count = BeginRun(out cursor, first, last);
		while (count != 0)
		{
			switch (cursor.Kind)
			{
			case RunKind.Formula:
			{
				for (int i = 0; i < count; i++)
				{
					resultSlotStore.items[cursor.Index + i].SetDirty(flag);
				}
				break;
			}
			case RunKind.Number:
			{
				int i;
				for (i = 0; i < count; i++)
				{
					sheet.GetCellStyle(cursor.Position + i, column).FormatDouble(ref numberStore.items[cursor.Index + i]);
				}
				break;
			}
			}
			cursor.Position += count;
			if (cursor.Position > last)
			{
				break;
			}
			count = AdvanceRun(ref cursor, last);
		}
	}

	/// <summary>
	/// Fills rows start..end with formula slots bound to node, one chunk at a time, each chunk
	/// ending before the next existing run. Rows already inside a run are skipped when overwrite is
	/// false. With overwrite set and version equal to excludedColumn, row excludedRow is left
	/// untouched and a chunk that would cross it stops just before it; this check is made only when
	/// start lies inside an existing run.
	/// </summary>
	internal void RebuildSegments(FormulaNodes.FormulaNode node, int excludedRow, int excludedColumn, bool overwrite, int start, int end)
	{
		int column = version;
		while (start <= end)
		{
			int segment = FindSegmentIndex(start);
			int stop = end;
			if (start <= runSegments.Items[segment].EndIndex())
			{
				if (!overwrite)
				{
					start = runSegments.Items[segment].EndIndex() + 1;
					continue;
				}
				if (column == excludedColumn)
				{
					if (start == excludedRow)
					{
						start++;
						continue;
					}
					// Example: start 3, end 10 and excludedRow 6 give stop 5, so this pass writes
					// rows 3..5.
					if (start < excludedRow && stop >= excludedRow)
					{
						stop = excludedRow - 1;
					}
				}
			}
			int next = runSegments.NextIndex(segment);
			// The chunk is clipped so it ends before the next run. Example: start 3, end 10 and a
			// next run at 8 give stop 7 and a length of 5.
			if (next < runSegments.Items.Length && stop >= runSegments.Items[next].startIndex)
			{
				stop = runSegments.Items[next].startIndex - 1;
			}
			// ResolveRun returns the first slot index for the chunk; the node index is looked up
			// once and shared by every row of the chunk.
			int slot = ResolveRun(ref resultSlotStore, start, stop - start + 1, RunKind.Formula, true, true);
			int nodeIndex = GetOrCreateIndex(start, node);
			Worksheet2.ResultSlot[] slots = resultSlotStore.items;
			RunBounds[] bounds = Tables().GetStyleTables();
			// Each row sets the node's lastRow to that row, so after the loop lastRow holds stop.
			// The node is marked dirty in Context() whenever method_35() returns null.
			while (true)
			{
				slots[slot].Initialize(calculator, nodeIndex);
				bounds[nodeIndex].lastRow = start;
				if (bounds[nodeIndex].method_35() == null)
				{
					Context().MarkCellDirty(nodeIndex);
				}
				slot++;
				start++;
				if (start > stop)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Walks runs from the one found for first, letting each run add into total and count. The walk
	/// stops when a run's ApplyToRange returns false or when no run follows.
	/// </summary>
	internal void ApplyToRange(int first, int last, ref double total, ref int count)
	{
		int segment = FindSegmentIndex(first);
		while (runSegments.Items[segment].ApplyToRange(this, first, last, ref total, ref count) && (segment = runSegments.NextIndex(segment)) < runSegments.Items.Length)
		{
		}
	}

	/// <summary>
	/// Begins a scan at state.ReferenceDepth. A start row in a gap hands off to AdvanceScan, which
	/// moves to the next run; otherwise the count is the rest of the current run, clipped to
	/// RowEnd. Example: ReferenceDepth 10, a run ending at 14 and RowEnd 30 give min(14, 30) - 10 +
	/// 1 = 5.
	/// </summary>
	internal int StartScan(ref CalcEngine.EvalState state)
	{
		state.Cursor.Position = state.ReferenceDepth;
		if (GetKind(ref state.Cursor) == RunKind.Error)
		{
			return AdvanceScan(ref state);
		}
		return Math.Min(runSegments.Items[state.Cursor.SegmentIndex].EndIndex(), state.RowEnd) - state.Cursor.Position + 1;
	}

	/// <summary>
	/// Same steps and same result as StartScan.
	/// </summary>
	internal int StartSpanScan(ref CalcEngine.EvalState state)
	{
		state.Cursor.Position = state.ReferenceDepth;
		if (GetKind(ref state.Cursor) == RunKind.Error)
		{
			return AdvanceScan(ref state);
		}
		return Math.Min(runSegments.Items[state.Cursor.SegmentIndex].EndIndex(), state.RowEnd) - state.Cursor.Position + 1;
	}

	/// <summary>
	/// Moves the cursor to the next run and lets that run's BeginScan produce the count. Returns 0,
	/// which ends every scan loop, when no run follows.
	/// </summary>
	internal int AdvanceScan(ref CalcEngine.EvalState state)
	{
		int next = runSegments.NextIndex(state.Cursor.SegmentIndex);
		if (next < runSegments.Items.Length)
		{
			state.Cursor.SegmentIndex = next;
			return runSegments.Items[next].BeginScan(ref state);
		}
		return 0;
	}

	/// <summary>
	/// Counterpart of StartScan for explicit rows. It builds a new cursor at start, skips a leading
	/// gap through AdvanceRun, and otherwise returns the current run's length from start, clipped
	/// to end.
	/// </summary>
	internal int BeginRun(out RunCursor cursor, int start, int end)
	{
		cursor = new RunCursor(start, FindSegmentIndex(start));
		if (runSegments.Items[cursor.SegmentIndex].Locate(ref cursor) == RunKind.Error)
		{
			return AdvanceRun(ref cursor, end);
		}
		return Math.Min(runSegments.Items[cursor.SegmentIndex].EndIndex(), end) - start + 1;
	}

	internal int AdvanceRun(ref RunCursor cursor, int end)
	{
		int next = runSegments.NextIndex(cursor.SegmentIndex);
		if (next < runSegments.Items.Length)
		{
			cursor.SegmentIndex = next;
			return runSegments.Items[next].BeginRun(ref cursor, end);
		}
		return 0;
	}

	/// <summary>
	/// Like StartScan, but a start row in a gap is not skipped. The count then covers the gap up to
	/// the row before the next run, or up to MaxRowIndex, clipped to RowEnd. Example: Position 10,
	/// a next run at 15 and RowEnd 30 give min(30, 14) - 10 + 1 = 5.
	/// </summary>
	internal int GetRunLength2(ref CalcEngine.EvalState state)
	{
		state.Cursor.Position = state.ReferenceDepth;
		if (GetKind(ref state.Cursor) != RunKind.Error)
		{
			return Math.Min(runSegments.Items[state.Cursor.SegmentIndex].EndIndex(), state.RowEnd) - state.Cursor.Position + 1;
		}
		int next = runSegments.NextIndex(state.Cursor.SegmentIndex);
		int stop = ((next < runSegments.Items.Length) ? (runSegments.Items[next].startIndex - 1) : SpreadsheetLimits.MaxRowIndex);
		return Math.Min(state.RowEnd, stop) - state.Cursor.Position + 1;
	}

	/// <summary>
	/// Continues from the current Position, so the caller must have advanced Position first. The
	/// next run's BeginSpan gives the count; once no run follows, the cursor kind becomes Error and
	/// the count covers the rows left up to RowEnd.
	/// </summary>
	internal int CountRemaining(ref CalcEngine.EvalState state)
	{
		int next = runSegments.NextIndex(state.Cursor.SegmentIndex);
		if (next < runSegments.Items.Length)
		{
			return runSegments.Items[next].BeginSpan(ref state, next);
		}
		state.Cursor.Kind = RunKind.Error;
		return state.RowEnd - state.Cursor.Position + 1;
	}

	/// <summary>
	/// Starts a scan that reports gaps: a start row in a gap yields an Error run reaching the row
	/// before the next run, or MaxRowIndex, clipped to end.
	/// </summary>
	internal int BeginBoundedRun(out RunCursor cursor, int start, int end)
	{
		cursor = new RunCursor(start, FindSegmentIndex(start));
		if (GetKind(ref cursor) != RunKind.Error)
		{
			return Math.Min(runSegments.Items[cursor.SegmentIndex].EndIndex(), end) - start + 1;
		}
		int next = runSegments.NextIndex(cursor.SegmentIndex);
		int stop = ((next < runSegments.Items.Length) ? (runSegments.Items[next].startIndex - 1) : SpreadsheetLimits.MaxRowIndex);
		return Math.Min(end, stop) - start + 1;
	}

	/// <summary>
	/// After the last run, the rest up to end is reported as one Error run; FilterRange and
	/// ApplyFilterResults rely on this to see trailing blank rows. The next run's BeginBoundedRun
	/// receives its index rather than this method setting SegmentIndex.
	/// </summary>
	internal int AdvanceBoundedRun(ref RunCursor cursor, int end)
	{
		int next = runSegments.NextIndex(cursor.SegmentIndex);
		if (next < runSegments.Items.Length)
		{
			return runSegments.Items[next].BeginBoundedRun(ref cursor, end, next);
		}
		cursor.Kind = RunKind.Error;
		return end - cursor.Position + 1;
	}

	/// <summary>
	/// Adds the scanned values to state.runningTotal: number runs in one block, the evaluated
	/// prefix of a formula run as tokens, and the remaining formula slots one by one through
	/// PushValue. Boolean codes add nothing, but an error code among them sets the state's error.
	/// Text runs are ignored.
	/// </summary>
	internal void CopyValuesTo(ref CalcEngine.EvalState state)
	{
		for (int count = StartScan(ref state); count != 0; count = AdvanceScan(ref state))
		{
			RunKind kind = state.Cursor.Kind;
			switch (kind)
			{
			case RunKind.Number:
				state.runningTotal.AddValues(numberStore.items, state.Cursor.Index, count);
				break;
			case RunKind.Formula:
			{
				int evaluated = ScanRuns(ref state, count, true);
				if (evaluated != 0)
				{
					state.runningTotal.AddTokens(resultSlotStore.items, state.Cursor.Index, evaluated);
				}
				for (int i = evaluated; i < count; i++)
				{
					resultSlotStore.items[state.Cursor.Index + i].PushValue(ref state);
				}
				break;
			}
			case RunKind.Boolean:
			{
				for (int i = 0; i < count; i++)
				{
					SetErrorValue(ref state, integerStore.items[state.Cursor.Index + i]);
				}
				break;
			}
			}
			state.Cursor.Position += count;
			if (state.Cursor.Position > state.RowEnd)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Codes accepted by IsTrueOrFalse are left alone; any other code is converted to a ValueError
	/// and stored on state.
	/// </summary>
	private static void SetErrorValue(ref CalcEngine.EvalState state, int code)
	{
		if (!IsTrueOrFalse(code))
		{
			state.set_Error(ToValueError(code));
		}
	}

	/// <summary>
	/// Records into tracker.Spans at tracker.Level each row from ReferenceDepth to RowEnd that
	/// fails tracker.Criteria, as an offset from ReferenceDepth, then flushes the level. Only rows
	/// that GetNextBoundary still reports as included are tested.
	/// </summary>
	internal void FilterRange(ref CalcEngine.EvalState state, ref CalcEngine.SpanTracker tracker)
	{
		tracker.Spans.SelectIndex(tracker.Level);
		bool bounded = true;
		// The bounded advance is used while blank gaps must be recorded. Once a gap that matches
		// blanks is found, the loop switches to AdvanceRun, so later gaps are skipped.
		for (int count = BeginBoundedRun(out RunCursor cursor, state.ReferenceDepth, state.RowEnd); count != 0; count = (bounded ? AdvanceBoundedRun(ref cursor, state.RowEnd) : AdvanceRun(ref cursor, state.RowEnd)))
		{
			switch (cursor.Kind)
			{
			case RunKind.Number:
			{
				int i = 0;
				while (i < count)
				{
					// GetNextBoundary moves i to the next row still included at this level and returns
					// the end of that span. Rows are passed relative to ReferenceDepth, the same
					// offset Exclude takes. The outer while repeats until i reaches count.
					for (int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, count); i < stop; i++)
					{
						if (!tracker.Criteria.MatchesNumber(ref state, numberStore.items[cursor.Index + i]))
						{
							tracker.Spans.AddCell(cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				break;
			}
			case RunKind.Formula:
			{
				// ScanRuns works on state.Cursor, so the local cursor is copied there first.
				state.Cursor = cursor;
				int evaluated = ScanRuns(ref state, count, true);
				for (int i = 0; i < evaluated; i++)
				{
					for (int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, evaluated); i < stop; i++)
					{
						if (!tracker.Criteria.MatchesNumber(ref state, resultSlotStore.items[cursor.Index + i].NumberValue()))
						{
							tracker.Spans.AddCell(cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				// Slots after the evaluated prefix are tested one at a time through
				// DispatchOnSheet against the calculator.
				int j = evaluated;
				while (j < count)
				{
					for (int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref j, count); j < stop; j++)
					{
						if (!resultSlotStore.items[cursor.Index + j].DispatchOnSheet(ref state, calculator, ref tracker.Criteria))
						{
							tracker.Spans.AddCell(cursor.Position + j - state.ReferenceDepth);
						}
					}
				}
				break;
			}
			case RunKind.Text:
			{
				int i = 0;
				while (i < count)
				{
					for (int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, count); i < stop; i++)
					{
						if (!Rows()[integerStore.items[cursor.Index + i]].Relate(Sheet(), ref state, ref tracker.Criteria))
						{
							tracker.Spans.AddCell(cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				break;
			}
			case RunKind.Boolean:
			{
				int i = 0;
				while (i < count)
				{
					for (int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, count); i < stop; i++)
					{
						if (!CheckCriteriaStatic(ref state, ref tracker.Criteria, integerStore.items[cursor.Index + i]))
						{
							tracker.Spans.AddCell(cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				break;
			}
			case RunKind.Error:
				// A gap that fails the blank test is added as one range, using the same offset
				// from ReferenceDepth as single cells.
				if (!tracker.Criteria.MatchesBlank)
				{
					tracker.Spans.AddCellRange(cursor.Position - state.ReferenceDepth, count);
				}
				else
				{
					bounded = false;
				}
				break;
			}
			cursor.Position += count;
			if (cursor.Position > state.RowEnd)
			{
				break;
			}
		}
		tracker.Spans.Flush(tracker.Level);
	}

	/// <summary>
	/// Counts and sums the rows still included at tracker.Level. Numbers and evaluated formula
	/// results raise tracker.Total and go into state.runningTotal, and the other formula slots go
	/// through Accumulate. The first error code in a boolean run sets the state's error and ends
	/// that run. Text runs and gaps are skipped.
	/// </summary>
	internal void CountMatches(ref CalcEngine.EvalState state, ref CalcEngine.SpanTracker tracker)
	{
		int first = 0;
		int last = state.RowEnd - state.ReferenceDepth;
		// GetRunBounds narrows first and last to the rows still included at this level, relative to
		// ReferenceDepth. With ReferenceDepth 10 and RowEnd 30 the range starts as 0..20. If first
		// > last, no row remains.
		tracker.Spans.GetRunBounds(tracker.Level, ref first, ref last);
		if (first > last)
		{
			return;
		}
		// The offsets are turned back into absolute rows for BeginRun.
		first += state.ReferenceDepth;
		last += state.ReferenceDepth;
		for (int count = BeginRun(out RunCursor cursor, first, last); count != 0; count = AdvanceRun(ref cursor, last))
		{
			switch (cursor.Kind)
			{
			case RunKind.Number:
			{
				int i = 0;
				while (i < count)
				{
					int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, count);
					if (i < stop)
					{
						// A whole included span is counted and summed at once, and i jumps to
						// stop.
						tracker.Total += stop - i;
						state.runningTotal.AddValues(numberStore.items, cursor.Index + i, stop - i);
						i = stop;
					}
				}
				break;
			}
			case RunKind.Formula:
			{
				int i = 0;
				while (i < count)
				{
					int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, count);
					if (i < stop)
					{
						// state.Cursor is placed at the span's first slot, so ScanRuns covers only
						// stop - i cells. Example: in a run starting at row 20, i 3 and stop 7
						// scan 4 slots from row 23.
						state.Cursor = cursor;
						state.Cursor.Advance(i);
						int evaluated = ScanRuns(ref state, stop - i, true);
						if (evaluated != 0)
						{
							tracker.Total += evaluated;
							state.runningTotal.AddTokens(resultSlotStore.items, state.Cursor.Index, evaluated);
							i += evaluated;
						}
						while (i < stop)
						{
							resultSlotStore.items[cursor.Index + i].Accumulate(ref state, ref tracker);
							i++;
						}
					}
				}
				break;
			}
			case RunKind.Boolean:
			{
				int i = 0;
				while (i < count)
				{
					for (int stop = tracker.Spans.GetNextBoundary(cursor.Position - state.ReferenceDepth, ref i, count); i < stop; i++)
					{
						int code = integerStore.items[cursor.Index + i];
						if (!IsTrueOrFalse(code))
						{
							state.set_Error(ToValueError(code));
							// Setting i to count ends both loops, so at most one error is taken
							// from a run.
							i = count;
							break;
						}
					}
				}
				break;
			}
			}
			cursor.Position += count;
			if (cursor.Position > last)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Passes each row that matches visitor.Criteria to the visitor, as an offset from
	/// ReferenceDepth. When IncludeEnd is set and EndCell is non-null, matches are only reported
	/// through VisitCellSafe. Otherwise VisitCell is used, and when it returns true the cell's
	/// value is pushed into state.runningTotal.
	/// </summary>
	internal void ApplyFilterResults(ref CalcEngine.EvalState state, ref CalcEngine.RangeVisitor visitor)
	{
		bool bounded = true;
		for (int count = BeginBoundedRun(out RunCursor cursor, state.ReferenceDepth, state.RowEnd); count != 0; count = (bounded ? AdvanceBoundedRun(ref cursor, state.RowEnd) : AdvanceRun(ref cursor, state.RowEnd)))
		{
			switch (cursor.Kind)
			{
			case RunKind.Number:
				if (visitor.IncludeEnd && visitor.EndCell != null)
				{
					for (int i = 0; i < count; i++)
					{
						if (visitor.Criteria.MatchesNumber(ref state, numberStore.items[cursor.Index + i]))
						{
							visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						if (visitor.Criteria.MatchesNumber(ref state, numberStore.items[cursor.Index + i]) && visitor.VisitCell(ref state, cursor.Position + i - state.ReferenceDepth))
						{
							state.runningTotal.method_2(numberStore.items[cursor.Index + i]);
						}
					}
				}
				break;
			case RunKind.Formula:
			{
				state.Cursor = cursor;
				int evaluated = ScanRuns(ref state, count, true);
				if (visitor.IncludeEnd && visitor.EndCell != null)
				{
					for (int i = 0; i < evaluated; i++)
					{
						if (visitor.Criteria.MatchesNumber(ref state, resultSlotStore.items[cursor.Index + i].NumberValue()))
						{
							visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
						}
					}
					for (int i = evaluated; i < count; i++)
					{
						if (resultSlotStore.items[cursor.Index + i].DispatchOnSheet(ref state, calculator, ref visitor.Criteria))
						{
							visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				else
				{
					for (int i = 0; i < evaluated; i++)
					{
						if (visitor.Criteria.MatchesNumber(ref state, resultSlotStore.items[cursor.Index + i].NumberValue()) && visitor.VisitCell(ref state, cursor.Position + i - state.ReferenceDepth))
						{
							state.runningTotal.method_2(resultSlotStore.items[cursor.Index + i].NumberValue());
						}
					}
					for (int i = evaluated; i < count; i++)
					{
						if (resultSlotStore.items[cursor.Index + i].DispatchOnSheet(ref state, calculator, ref visitor.Criteria) && visitor.VisitCell(ref state, cursor.Position + i - state.ReferenceDepth))
						{
							resultSlotStore.items[cursor.Index + i].PushValue(ref state);
						}
					}
				}
				break;
			}
			case RunKind.Text:
				// Text rows are passed over when IncludeStart or IncludeEnd is set without an
				// EndCell.
				if ((visitor.IncludeStart || visitor.IncludeEnd) && visitor.EndCell == null)
				{
					break;
				}
				if (visitor.IncludeEnd)
				{
					for (int i = 0; i < count; i++)
					{
						if (Rows()[integerStore.items[cursor.Index + i]].Relate(Sheet(), ref state, ref visitor.Criteria))
						{
							visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						if (Rows()[integerStore.items[cursor.Index + i]].Relate(Sheet(), ref state, ref visitor.Criteria))
						{
							visitor.VisitCell(ref state, cursor.Position + i - state.ReferenceDepth);
						}
					}
				}
				break;
			case RunKind.Boolean:
				if (!visitor.IncludeEnd)
				{
					for (int i = 0; i < count; i++)
					{
						int code = integerStore.items[cursor.Index + i];
						if (CheckCriteriaStatic(ref state, ref visitor.Criteria, code) && visitor.VisitCell(ref state, cursor.Position + i - state.ReferenceDepth))
						{
							SetErrorValue(ref state, code);
						}
					}
				}
				else
				{
					// With IncludeEnd, matching true/false codes go to VisitCellSafe only when
					// StartCell is set, and error codes go to VisitCellSafe when EndCell is set.
					// Otherwise error codes go to VisitCell, whose true result stores the error on
					// state.
					for (int i = 0; i < count; i++)
					{
						int code = integerStore.items[cursor.Index + i];
						if (!CheckCriteriaStatic(ref state, ref visitor.Criteria, code))
						{
							continue;
						}
						if (IsTrueOrFalse(code))
						{
							if (visitor.StartCell != null)
							{
								visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
							}
						}
						else if (visitor.EndCell != null)
						{
							visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
						}
						else if (visitor.VisitCell(ref state, cursor.Position + i - state.ReferenceDepth))
						{
							SetErrorValue(ref state, code);
						}
					}
				}
				break;
			case RunKind.Error:
				// A gap that fails the blank test switches the loop to AdvanceRun, so later gaps
				// are not produced. A matching gap is visited cell by cell when IncludeEnd is set,
				// and otherwise as one range.
				if (!visitor.Criteria.MatchesBlank)
				{
					bounded = false;
					break;
				}
				if (visitor.IncludeEnd)
				{
					for (int i = 0; i < count; i++)
					{
						visitor.VisitCellSafe(ref state, cursor.Position + i - state.ReferenceDepth);
					}
					break;
				}
				visitor.VisitRange(ref state, cursor.Position - state.ReferenceDepth, count);
				break;
			}
			cursor.Position += count;
			if (cursor.Position > state.RowEnd)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Pushes the single cell at state.Cursor: a number into runningTotal, a formula result through
	/// PushNumber, and an error code as the state's error. True/false codes, text and gaps add
	/// nothing.
	/// </summary>
	internal void method_66(ref CalcEngine.EvalState state)
	{
		switch (GetKind(ref state.Cursor))
		{
		case RunKind.Number:
			state.runningTotal.method_2(numberStore.items[state.Cursor.Index]);
			break;
		case RunKind.Formula:
			resultSlotStore.items[state.Cursor.Index].PushNumber(ref state);
			break;
		case RunKind.Boolean:
		{
			int code = integerStore.items[state.Cursor.Index];
			if (!IsTrueOrFalse(code))
			{
				state.set_Error(ToValueError(code));
			}
			break;
		}
		}
	}

	/// <summary>
	/// Like method_66, but returns whether a numeric value was pushed: true for numbers, the slot's
	/// answer for formulas, and false for every other kind. An error code still sets the state's
	/// error.
	/// </summary>
	internal bool TryPushNext(ref CalcEngine.EvalState state)
	{
		switch (GetKind(ref state.Cursor))
		{
		case RunKind.Number:
			state.runningTotal.method_2(numberStore.items[state.Cursor.Index]);
			return true;
		case RunKind.Formula:
			return resultSlotStore.items[state.Cursor.Index].TryPushNumber(ref state);
		case RunKind.Boolean:
		{
			int code = integerStore.items[state.Cursor.Index];
			if (!IsTrueOrFalse(code))
			{
				SetErrorValue(ref state, code);
			}
			break;
		}
		}
		return false;
	}

	/// <summary>
	/// Returns a sort order value for the cell at the cursor, built by ResultWriter's ordering
	/// helpers for numbers, booleans and errors. An error code also sets the state's error. Rows of
	/// no handled kind return 0.
	/// </summary>
	internal int SortRankAtCursor(ref CalcEngine.EvalState state)
	{
		RunKind kind = GetKind(ref state.Cursor);
		switch (kind)
		{
		case RunKind.Number:
			return FormulaNodes.ResultWriter.DoubleToOrder(ref numberStore.items[state.Cursor.Index]);
		case RunKind.Formula:
			return resultSlotStore.items[state.Cursor.Index].GetSortRank(ref state);
		case RunKind.Text:
			return Rows()[integerStore.items[state.Cursor.Index]].GetPriority(ref state);
		case RunKind.Boolean:
		{
			int code = integerStore.items[state.Cursor.Index];
			if (IsTrueOrFalse(code))
			{
				return FormulaNodes.ResultWriter.BoolToOrder(IsNonZero(code));
			}
			SpreadsheetGear.ValueError error = ToValueError(code);
			state.set_Error(error);
			return FormulaNodes.ResultWriter.ErrorToOrder(error);
		}
		}
		return 0;
	}

	/// <summary>
	/// Returns a rank for the cell at the cursor, given the search direction. Numbers always give
	/// -2, and formula and text cells answer for themselves. Rows of no handled kind give 0, or -1
	/// when descending.
	/// </summary>
	internal int method_69(ref CalcEngine.EvalState state, bool descending)
	{
		RunKind kind = GetKind(ref state.Cursor);
		switch (kind)
		{
		case RunKind.Number:
			return -2;
		case RunKind.Formula:
			return resultSlotStore.items[state.Cursor.Index].GetSearchRank(ref state, descending);
		case RunKind.Text:
			return Rows()[integerStore.items[state.Cursor.Index]].CompareLess(ref state, descending);
		case RunKind.Boolean:
		{
			int code = integerStore.items[state.Cursor.Index];
			if (IsTrueOrFalse(code))
			{
				// Example: true ascending gives 1, true descending 0, false ascending 0, and false
				// descending -1.
				return (IsNonZero(code) ? 1 : 0) - (descending ? 1 : 0);
			}
			// An error code sets the state's error and ranks 1 in either direction.
			state.set_Error(ToValueError(code));
			return 1;
		}
		}
		if (!descending)
		{
			return 0;
		}
		return -1;
	}
}
