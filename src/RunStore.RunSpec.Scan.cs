using System;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class RunStore
{
	internal partial struct RunSpec
	{
		/// <summary>
		/// Takes count new items for the run in storage and returns where they start.
		/// </summary>
		internal int Allocate<T, U>(RunStore store, ref SharedStringStore<T, U> storage, int count) where U : struct, ICountable
		{
			this.dataOffset = storage.Allocate(count, store);
			this.length = count;
			return this.dataOffset;
		}

		/// <summary>
		/// 0 when position lies in the run, which then fills the cursor's kind and data index; -1
		/// when it lies before the run and 1 when it lies after it.
		/// </summary>
		internal int CompareCursor(ref RunStore.RunCursor cursor)
		{
			int offset = cursor.Position - this.startIndex;
			if (offset < 0)
			{
				return -1;
			}
			if (offset >= this.length)
			{
				return 1;
			}
			cursor.Kind = this.Kind;
			cursor.Index = this.dataOffset + offset;
			return 0;
		}

		/// <summary>
		/// Fills the cursor from this run when its position lies in it; otherwise the cursor is in
		/// the gap after the run and gets RunKind.Error.
		/// </summary>
		internal RunStore.RunKind ResolveKind(ref RunStore.RunCursor cursor)
		{
			int offset = cursor.Position - this.startIndex;
			if (offset >= 0 && offset < this.length)
			{
				cursor.Kind = this.Kind;
				cursor.Index = this.dataOffset + offset;
				return this.Kind;
			}
			cursor.Kind = RunStore.RunKind.Error;
			return RunStore.RunKind.Error;
		}

		internal RunStore.RunKind Locate(ref RunStore.RunCursor cursor)
		{
			return this.ResolveKind(ref cursor);
		}

		/// <summary>
		/// Puts the state's cursor on the first cell of the run and returns how many cells of the
		/// run lie up to RowEnd (0 when the run starts after it).
		/// </summary>
		internal int BeginScan(ref CalcEngine.EvalState state)
		{
			return this.BeginRun(ref state.Cursor, state.RowEnd);
		}

		internal int BeginRun(ref RunStore.RunCursor cursor, int end)
		{
			if (this.startIndex > end)
			{
				return 0;
			}
			cursor.Position = this.startIndex;
			cursor.Kind = this.Kind;
			cursor.Index = this.dataOffset;
			return Math.Min(this.EndIndex(), end) - this.startIndex + 1;
		}

		/// <summary>
		/// The next piece after the cursor up to RowEnd: the gap before this run (RunKind.Error)
		/// or, once the cursor reached the run, the run itself (which then becomes the cursor's
		/// segment index).
		/// </summary>
		internal int BeginSpan(ref CalcEngine.EvalState state, int index)
		{
			return this.BeginBoundedRun(ref state.Cursor, state.RowEnd, index);
		}

		internal int BeginBoundedRun(ref RunStore.RunCursor cursor, int end, int index)
		{
			if (cursor.Position < this.startIndex)
			{
				cursor.Kind = RunStore.RunKind.Error;
				return Math.Min(end, this.startIndex - 1) - cursor.Position + 1;
			}
			cursor.SegmentIndex = index;
			cursor.Kind = this.Kind;
			cursor.Index = this.dataOffset + (cursor.Position - this.startIndex);
			return Math.Min(this.EndIndex(), end) - cursor.Position + 1;
		}

		/// <summary>
		/// Copies the value at position into filter; false (and a blank filter) past the run.
		/// </summary>
		internal bool ReadCell(RunStore store, int position, ref RunStore.RunFilter filter)
		{
			int offset = position - this.startIndex;
			filter.Clear();
			if (offset >= this.length)
			{
				return false;
			}
			int index = this.dataOffset + offset;
			filter.Kind = this.Kind;
			switch (this.Kind)
			{
				case RunStore.RunKind.Number:
					filter.Number = store.numberStore.items[index];
					break;
				case RunStore.RunKind.Formula:
					filter.Slot = store.resultSlotStore.items[index];
					break;
				case RunStore.RunKind.Text:
					filter.Index = store.integerStore.items[index];
					break;
				default:
					filter.Code = store.integerStore.items[index];
					break;
			}
			return true;
		}

		internal RunStore.RangeCursor GetCellInfo(RunStore store, int position)
		{
			int offset = position - this.startIndex;
			if (offset < this.length && this.Kind == RunStore.RunKind.Formula)
			{
				return new RunStore.RangeCursor(store, position, this.dataOffset + offset);
			}
			return RunStore.RangeCursor.smethod_0();
		}

		/// <summary>
		/// For a text cell, points format at its shared string; false for any other cell.
		/// </summary>
		internal bool TryGetCellFormat(RunStore store, int position, ref RunStore.CellFormat format)
		{
			int offset = position - this.startIndex;
			if (offset < this.length && this.Kind == RunStore.RunKind.Text)
			{
				format.Assign(store.Sheet(), store.integerStore.items[this.dataOffset + offset]);
				return true;
			}
			return false;
		}

		internal FormulaNodes.FormulaNode GetReference(RunStore store, int position)
		{
			int offset = position - this.startIndex;
			if (offset < this.length && this.Kind == RunStore.RunKind.Formula)
			{
				return store.resultSlotStore.items[this.dataOffset + offset].GetNode(store.Tables());
			}
			return null;
		}

		internal IValue GetValue(RunStore store, int position)
		{
			int offset = position - this.startIndex;
			if (offset >= this.length)
			{
				return null;
			}
			int index = this.dataOffset + offset;
			switch (this.Kind)
			{
				case RunStore.RunKind.Number:
					return new Worksheet2.NumberValue(store.numberStore.items[index]);
				case RunStore.RunKind.Formula:
					return new Worksheet2.FormulaValue(store, position);
				case RunStore.RunKind.Text:
					return new Worksheet2.TextValue(store.Sheet(), store.integerStore.items[index]);
				default:
					{
						int code = store.integerStore.items[index];
						if (RunStore.IsTrueOrFalse(code))
						{
							return Worksheet2.LogicalValue.Of(RunStore.IsNonZero(code));
						}
						return Worksheet2.ErrorValue.FromError(RunStore.ToValueError(code));
					}
			}
		}

		internal CharBuffer.TextRun[] GetTextRuns(RunStore store, int position)
		{
			int offset = position - this.startIndex;
			if (offset < this.length && this.Kind == RunStore.RunKind.Text)
			{
				int slot = store.integerStore.items[this.dataOffset + offset];
				return store.Rows()[slot].GetRuns(store.Sheet(), slot);
			}
			return null;
		}

		/// <summary>
		/// The text of the cell at position: a formula's text when showResult is false, else the
		/// value as text; empty past the run.
		/// </summary>
		internal void method_7(RunStore store, int position, bool showResult, out CharBuffer text)
		{
			text = CharBuffer.Empty;
			int offset = position - this.startIndex;
			if (offset >= this.length)
			{
				return;
			}
			if (this.Kind == RunStore.RunKind.Formula && !showResult)
			{
				CalcEngine engine = store.Context();
				store.resultSlotStore.items[this.dataOffset + offset].Format(store.Tables(), ref engine.Context.State, position, ref text, ReferenceStyle.A1, false);
				return;
			}
			this.AppendValueText(store, position, ref text);
		}

		/// <summary>
		/// The formula text of the cell at position in the reference style; for a constant, its
		/// value as text.
		/// </summary>
		internal void method_8(ref CalcEngine.EvalState state, RunStore store, int position, ref CharBuffer text, ReferenceStyle style, bool flag)
		{
			int offset = position - this.startIndex;
			if (offset < this.length && this.Kind == RunStore.RunKind.Formula)
			{
				store.resultSlotStore.items[this.dataOffset + offset].Format(store.Tables(), ref state, position, ref text, style, flag);
				return;
			}
			text.SetLength(0);
			if (offset < this.length)
			{
				this.AppendValueText(store, position, ref text);
			}
		}

		private void AppendValueText(RunStore store, int position, ref CharBuffer text)
		{
			int index = this.dataOffset + (position - this.startIndex);
			CalculationSettings settings = store.Tables().method_79();
			switch (this.Kind)
			{
				case RunStore.RunKind.Number:
					text.AppendNumber(store.numberStore.items[index], 15, settings);
					break;
				case RunStore.RunKind.Formula:
					{
						object value = store.resultSlotStore.items[index].GetObjectValue(store.Tables(), position);
						if (value is double)
						{
							text.AppendNumber((double)value, 15, settings);
						}
						else if (value is bool)
						{
							text.Append(settings.BooleanText((bool)value));
						}
						else if (value is ValueError)
						{
							text.Append(settings.ErrorText((ValueError)value));
						}
						else if (value != null)
						{
							text.Append(value.ToString());
						}
						break;
					}
				case RunStore.RunKind.Text:
					store.Rows()[store.integerStore.items[index]].AppendTo(store.Sheet(), ref text);
					break;
				default:
					text.Append(RunStore.ErrorOrNumberText(store.integerStore.items[index], settings));
					break;
			}
		}

		/// <summary>
		/// Adds the numbers of the run in first .. last to total and counts them. True when the
		/// range goes on past the run.
		/// </summary>
		internal bool ApplyToRange(RunStore store, int first, int last, ref double total, ref int count)
		{
			int from = Math.Max(first, this.startIndex);
			int to = Math.Min(last, this.EndIndex());
			if (this.Kind == RunStore.RunKind.Number)
			{
				for (int row = from; row <= to; row++)
				{
					total += store.numberStore.items[this.dataOffset + (row - this.startIndex)];
					count++;
				}
			}
			else if (this.Kind == RunStore.RunKind.Formula)
			{
				for (int row = from; row <= to; row++)
				{
					double value = 0.0;
					if (store.resultSlotStore.items[this.dataOffset + (row - this.startIndex)].TryGetNumberRef(store.Tables(), row, ref value, true))
					{
						total += value;
						count++;
					}
				}
			}
			return last > this.EndIndex();
		}

		/// <summary>
		/// Calls action with each number of the run in first .. last. True when the range goes on
		/// past the run.
		/// </summary>
		internal bool ForEachNumber(RunStore store, int first, int last, Action<double> action)
		{
			if (this.Kind == RunStore.RunKind.Number)
			{
				int to = Math.Min(last, this.EndIndex());
				for (int row = Math.Max(first, this.startIndex); row <= to; row++)
				{
					action(store.numberStore.items[this.dataOffset + (row - this.startIndex)]);
				}
			}
			return last > this.EndIndex();
		}

		/// <summary>
		/// Calls action with the result slot of each formula cell of the run in first .. last.
		/// True when the range goes on past the run.
		/// </summary>
		internal bool ForEachStruct(RunStore store, int first, int last, IndexAction action)
		{
			if (this.Kind == RunStore.RunKind.Formula)
			{
				WorkbookContext context = store.Tables();
				int to = Math.Min(last, this.EndIndex());
				for (int row = Math.Max(first, this.startIndex); row <= to; row++)
				{
					action(context, ref store.resultSlotStore.items[store.GetIndex(row)]);
				}
			}
			return last > this.EndIndex();
		}

		internal bool ForEachBool(RunStore store, int first, int last, IndexAction action)
		{
			return this.ForEachStruct(store, first, last, action);
		}

		/// <summary>
		/// Calls action with a cursor on each formula cell of the run in first .. last. True when
		/// the range goes on past the run.
		/// </summary>
		internal bool ForEachDelegate(RunStore store, int first, int last, ValueAction2 action)
		{
			if (this.Kind == RunStore.RunKind.Formula)
			{
				int to = Math.Min(last, this.EndIndex());
				for (int row = Math.Max(first, this.startIndex); row <= to; row++)
				{
					RunStore.RangeCursor cursor = new RunStore.RangeCursor(store, row);
					action(ref cursor);
				}
			}
			return last > this.EndIndex();
		}

		/// <summary>
		/// The values of count cells from position are replaced: formula cells among them are
		/// calculated again.
		/// </summary>
		internal void MarkChanged(RunStore store, int position, int count)
		{
			if (this.Kind == RunStore.RunKind.Formula)
			{
				RunStore.RunBounds[] table = store.Lookups();
				for (int row = position; row < position + count; row++)
				{
					int node = store.resultSlotStore.items[this.dataOffset + (row - this.startIndex)].GetNodeIndex();
					table[node].Refresh(store, row, row);
				}
			}
		}

		/// <summary>
		/// Lets go of what count cells from position hold: the shared strings of text cells and
		/// the calculation chain entries of formula cells.
		/// </summary>
		internal void ReleaseCells(RunStore store, int position, int count)
		{
			if (this.Kind == RunStore.RunKind.Formula)
			{
				WorkbookContext context = store.Tables();
				for (int row = position; row < position + count; row++)
				{
					store.resultSlotStore.items[store.GetIndex(row)].BindTo(context, row);
				}
			}
			else if (this.Kind == RunStore.RunKind.Text)
			{
				for (int row = position; row < position + count; row++)
				{
					int slot = store.integerStore.items[this.dataOffset + (row - this.startIndex)];
					store.Rows()[slot].ReleaseAndNotify(store, row, slot);
				}
			}
		}

		private void FreeData(RunStore store, int offset, int count)
		{
			switch (this.Kind)
			{
				case RunStore.RunKind.Number:
					store.numberStore.ReleaseRange(offset, count);
					break;
				case RunStore.RunKind.Formula:
					store.resultSlotStore.ReleaseRange(offset, count);
					break;
				default:
					store.integerStore.ReleaseRange(offset, count);
					break;
			}
		}

		/// <summary>
		/// Releases every cell of the run.
		/// </summary>
		internal void Clear(RunStore store)
		{
			if (this.length != 0)
			{
				this.ReleaseCells(store, this.startIndex, this.length);
			}
		}

		/// <summary>
		/// Removes the cells start .. start + count - 1 that lie in the run (index is its slot in
		/// the run list): the run loses its head or tail, is cut in two, or goes. After a removal
		/// index names the run before it. True when the range goes on past the run.
		/// </summary>
		internal bool Split(RunStore store, int start, int count, ref int index, bool record)
		{
			int end = start + count - 1;
			int last = this.EndIndex();
			int from = Math.Max(start, this.startIndex);
			int to = Math.Min(end, last);
			if (from > to)
			{
				return end > last;
			}
			int removed = to - from + 1;
			if (record)
			{
				this.MarkChanged(store, from, removed);
			}
			this.ReleaseCells(store, from, removed);
			// Releasing formula cells can change the run list; the run is read again.
			RunStore.RunSpec[] items = store.runSegments.Items;
			int offset = items[index].dataOffset + (from - items[index].startIndex);
			items[index].FreeData(store, offset, removed);
			if (from == items[index].startIndex && to == last)
			{
				int logical = store.runSegments.LogicalIndex(index);
				store.MarkRunDirty(logical);
				index = store.runSegments.PhysicalIndex(logical - 1);
				return end > last;
			}
			if (from == items[index].startIndex)
			{
				items[index].startIndex += removed;
				items[index].dataOffset += removed;
				items[index].length -= removed;
				return false;
			}
			if (to == last)
			{
				items[index].length -= removed;
				return end > last;
			}
			RunStore.RunSpec tail = new RunStore.RunSpec(items[index].Kind, to + 1, last, items[index].dataOffset + (to + 1 - items[index].startIndex));
			items[index].length = from - items[index].startIndex;
			store.InsertSegment(store.runSegments.LogicalIndex(index) + 1, tail);
			return false;
		}

		/// <summary>
		/// Brings the formula cells of the run up to date.
		/// </summary>
		internal void Recalculate(ref CalcEngine.EvalState state, RunStore store)
		{
			if (this.Kind == RunStore.RunKind.Formula)
			{
				int first = this.startIndex;
				int last = this.EndIndex();
				for (int row = first; row <= last; row++)
				{
					state.Cursor.SetPositionOn(store, row);
					store.resultSlotStore.items[state.Cursor.Index].EnsureReady(ref state);
				}
			}
		}

		/// <summary>
		/// Marks the formula cells of the run in first .. last to be calculated again.
		/// </summary>
		internal void ApplyFlags(RunStore store, int first, int last, ref int index)
		{
			if (this.Kind == RunStore.RunKind.Formula)
			{
				int from = Math.Max(first, this.startIndex);
				int to = Math.Min(last, this.EndIndex());
				if (from <= to)
				{
					this.MarkChanged(store, from, to - from + 1);
				}
			}
		}

		/// <summary>
		/// Moves the run delta rows; the calculation chain entries of formula cells move with it.
		/// </summary>
		internal void Shift(RunStore store, int delta)
		{
			this.startIndex += delta;
			if (this.Kind == RunStore.RunKind.Formula)
			{
				int previous = 0;
				for (int i = 0; i < this.length; i++)
				{
					int node = store.resultSlotStore.items[this.dataOffset + i].GetNodeIndex();
					if (node != previous)
					{
						store.resultSlotStore.items[this.dataOffset + i].AddDependent(store, delta);
						previous = node;
					}
				}
			}
		}

		/// <summary>
		/// Adds the run to the statistics: runs, cells, cells per kind (number, formula, text,
		/// logical, error), formula cells with a result other than a number, characters of text,
		/// chain entries started, and the sums of numbers and of formula numbers.
		/// </summary>
		internal void AddCounters(RunStore store, ref long runs, ref long cells, ref long numbers, ref long formulas, ref long texts, ref long logicals, ref long errors, ref long storedResults, ref long characters, ref long entries, ref long dataItems, ref double numberTotal, ref double formulaTotal)
		{
			runs++;
			cells += this.length;
			dataItems += this.length;
			switch (this.Kind)
			{
				case RunStore.RunKind.Number:
					numbers += this.length;
					for (int i = 0; i < this.length; i++)
					{
						numberTotal += store.numberStore.items[this.dataOffset + i];
					}
					break;
				case RunStore.RunKind.Formula:
					{
						formulas += this.length;
						int previous = 0;
						for (int i = 0; i < this.length; i++)
						{
							Worksheet2.ResultSlot slot = store.resultSlotStore.items[this.dataOffset + i];
							if (slot.IsStored())
							{
								storedResults++;
							}
							else
							{
								formulaTotal += slot.NumberValue();
							}
							if (slot.GetNodeIndex() != previous)
							{
								entries++;
								previous = slot.GetNodeIndex();
							}
						}
						break;
					}
				case RunStore.RunKind.Text:
					texts += this.length;
					for (int i = 0; i < this.length; i++)
					{
						characters += store.Rows()[store.integerStore.items[this.dataOffset + i]].GetLength();
					}
					break;
				default:
					for (int i = 0; i < this.length; i++)
					{
						if (RunStore.IsTrueOrFalse(store.integerStore.items[this.dataOffset + i]))
						{
							logicals++;
						}
						else
						{
							errors++;
						}
					}
					break;
			}
		}
	}
}
