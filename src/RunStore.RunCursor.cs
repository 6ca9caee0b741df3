/*
 * Stores the cells along one dimension as an ordered list of typed runs. Each run covers
 * consecutive filled positions and points at a contiguous block in one of three per-kind arrays:
 * doubles for Number, result slots for Formula, and ints shared by Text and Boolean. Empty
 * positions are the gaps between runs, and each loop here that visits every run starts at logical
 * index 1, skipping index 0. Copies follow one pattern: ResolveRun finds or builds a target run of
 * the wanted kind and returns its data offset, cells are then copied, converted or tiled into it,
 * SplitAt empties ranges and AssignRange shifts runs.
 */
using SpreadsheetGear;
using System;
using System.Diagnostics;
internal partial class RunStore : IArraySearch
{
	/// <summary>
	/// Supplies RowBoundary as the limit for the generic per-kind stores, which take this struct as
	/// their ICountable parameter.
	/// </summary>
	internal struct RunItem : ICountable
	{
		[System.Runtime.CompilerServices.SpecialName]
		public int GetLimit()
		{
			return SpreadsheetLimits.RowBoundary;
		}
	}
	/// <summary>
	/// Caches where a position sits: the run (SegmentIndex), the element in that run kind's data
	/// array (Index) and the run's Kind. Advance, Retreat and Next move Index and Position
	/// together, which stays correct only while the cursor remains inside one run, because a run's
	/// data is contiguous; IsValid checks exactly that.
	/// </summary>
	internal struct RunCursor
	{
		internal int Position;
		internal int Index;
		internal int SegmentIndex;
		internal RunStore.RunKind Kind;
		/// <summary>
		/// Fields are zeroed and Kind set to Error before GetKind runs, so GetKind starts from a
		/// known state.
		/// </summary>
		internal RunCursor(RunStore store, int position)
		{
			this.Position = position;
			this.SegmentIndex = 0;
			this.Index = 0;
			this.Kind = RunStore.RunKind.Error;
			store.GetKind(ref this);
		}
		/// <summary>
		/// Leaves the cursor unlocated: Index is 0 and Kind is Error until a caller runs GetKind,
		/// so segmentIndex here is only a starting value.
		/// </summary>
		internal RunCursor(int position, int segmentIndex)
		{
			this.Position = position;
			this.SegmentIndex = segmentIndex;
			this.Index = 0;
			this.Kind = RunStore.RunKind.Error;
		}
		internal void CopyFrom(ref RunStore.RunCursor other)
		{
			this.Position = other.Position;
			this.SegmentIndex = other.SegmentIndex;
			this.Index = other.Index;
			this.Kind = other.Kind;
		}
		/// <summary>
		/// Only Position changes; SegmentIndex, Index and Kind keep their old values until
		/// something calls GetKind. SetFromSheet and SetOn go through here, so cursors set with
		/// them are not located either.
		/// </summary>
		internal RunStore WithPosition(RunStore store, int position)
		{
			this.Position = position;
			return store;
		}
		internal void Advance(int count)
		{
			this.Index += count;
			this.Position += count;
		}
		internal void Retreat(int count)
		{
			this.Index -= count;
			this.Position -= count;
		}
		internal void Next()
		{
			this.Index++;
			this.Position++;
		}
		/// <summary>
		/// Unlike WithPosition, relocates with GetKind after moving.
		/// </summary>
		internal RunStore SetPositionOn(RunStore store, int position)
		{
			this.Position = position;
			store.GetKind(ref this);
			return store;
		}
		/// <summary>
		/// segmentIndex seeds SegmentIndex before GetKind and then receives the run GetKind settled
		/// on, so a caller can carry it into its next lookup.
		/// </summary>
		internal void SetAndLocate(RunStore store, ref int segmentIndex, int position)
		{
			this.Position = position;
			this.SegmentIndex = segmentIndex;
			store.GetKind(ref this);
			segmentIndex = this.SegmentIndex;
		}
		/// <summary>
		/// Takes SegmentIndex from the other cursor as the starting run for GetKind, then locates
		/// Position.
		/// </summary>
		internal RunStore SetFromCursor(RunStore store, ref RunStore.RunCursor other, int position)
		{
			this.Position = position;
			this.SegmentIndex = other.SegmentIndex;
			store.GetKind(ref this);
			return store;
		}
		/// <summary>
		/// The store comes from the sheet's GetRowStore for row; position is set without locating.
		/// </summary>
		internal RunStore SetFromSheet(WorksheetBase sheet, int position, int row)
		{
			return this.WithPosition(sheet.GetRowStore(row), position);
		}
		internal RunStore SetOn(RunStore store, int position)
		{
			return this.WithPosition(store, position);
		}
		/// <summary>
		/// True only when SegmentIndex is a valid slot, that run contains Position and Index equals
		/// the run's data index for Position; a cursor stepped past its run's end by Advance fails
		/// the second test.
		/// </summary>
		internal bool IsValid(RunStore store)
		{
			RunStore.RunSpec[] @struct = store.runSegments.Items;
			int segment = this.SegmentIndex;
			return store.runSegments.IsValidIndex(segment) && @struct[segment].Contains(this.Position) && @struct[segment].DataIndexOf(this.Position) == this.Index;
		}
		[Conditional("DEBUG")]
		internal void CheckInvariant(RunStore store)
		{
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsObjectKind()
		{
			return this.Kind == RunStore.RunKind.Formula;
		}
		/// <summary>
		/// Index is read as a result-slot index, so this applies only while the cursor sits on a
		/// Formula run.
		/// </summary>
		internal void DetachFromRun(RunStore store)
		{
			store.resultSlotStore.items[this.Index].EnsureCalculated(store.Tables(), this.Position);
		}
	}
	/// <summary>
	/// Points at one entry of a SharedStringTable's slot array by table and index. SameAs compares
	/// the table by reference and the index by value, so equal strings held in different slots or
	/// tables are not the same.
	/// </summary>
	internal struct CellFormat
	{
		private SharedStringTable table;
		private int index;
		public override string ToString()
		{
			return this.table.GetSlots()[this.index].GetString(this.table);
		}
		internal bool SameAs(ref RunStore.CellFormat other)
		{
			return this.table == other.table && this.index == other.index;
		}
		internal CellFormat(SharedStringTable table, int index)
		{
			this.table = table;
			this.index = index;
		}
		internal void CopyFrom(ref RunStore.CellFormat other)
		{
			this.table = other.table;
			this.index = other.index;
		}
		internal void Assign(SharedStringTable table, int index)
		{
			this.table = table;
			this.index = index;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal SharedStringTable GetTable()
		{
			return this.table;
		}
		internal object GetValue()
		{
			// Returns the same string as ToString, typed as object.
			return this.GetEntries()[this.GetEntryIndex()].GetString(this.GetTable());
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal Worksheet2.RefBounds[] GetEntries()
		{
			return this.table.GetSlots();
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal int GetEntryIndex()
		{
			return this.index;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasEntry()
		{
			// Checks each link in order (table, slot array, then index against the array length),
			// so it can be called before the format has been assigned.
			return this.table != null && this.table.GetSlots() != null && this.index < this.table.GetSlots().Length;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal int GetEntryLength()
		{
			return this.GetEntries()[this.GetEntryIndex()].GetLength();
		}
		[Conditional("DEBUG")]
		internal void CheckState()
		{
		}
	}
	internal partial struct RangeCursor
	{
		private RunStore store;
		private int Index;
		private int Offset;
		private static readonly RunStore.RangeCursor Empty;
		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsFlag()
		{
			return this.method_15()[this.method_13()].handledInPass;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal byte GetByte()
		{
			return this.method_15()[this.method_13()].byte_1;
		}
		/// <summary>
		/// Formats as the Name of method_76's result, '!', the column letters for method_58 and
		/// method_55 plus one; '???' replaces the name when method_76 returns null and 'null' is
		/// returned when there is no store.
		/// </summary>
		public override string ToString()
		{
			if (this.store == null)
			{
				return "null";
			}
			string text = "???";
			if (this.method_76() != null)
			{
				text = this.method_76().Name.ToString();
			}
			CharBuffer buffer = CharBuffer.Empty;
			buffer.Append(text);
			buffer.Append('!');
			WorkbookContext.AppendColumnLetters(this.method_58(), ref buffer);
			buffer.AppendInt(this.method_55() + 1);
			return buffer.ToString();
		}
		/// <summary>
		/// Offset is looked up from index through the store's GetIndex; the other constructor takes
		/// the caller's offset as given and skips that search.
		/// </summary>
		internal RangeCursor(RunStore store, int index)
		{
			this.store = store;
			this.Index = index;
			this.Offset = store.GetIndex(index);
		}
		internal RangeCursor(RunStore store, int index, int offset)
		{
			this.store = store;
			this.Index = index;
			this.Offset = offset;
		}
		internal void ApplyTo()
		{
			this.method_50()[this.method_53()].SetNodeValue(this.method_63(), this.method_55());
		}
		internal bool TryReadInto(ref Worksheet2.ResultSlot slot)
		{
			return this.method_50()[this.method_53()].IsSameState(ref slot);
		}
	}
	/// <summary>
	/// Fills count formula cells from start by cycling through the first period source cells: step
	/// wraps to 0 at period, so with period 2 and count 5 the source cells used are 0, 1, 0, 1, 0
	/// from sourceStart. ResolveRun runs first so the target run exists and its data offset is
	/// known; a negative sourceOffset means the caller left it to be looked up here, as CopyRangeTo
	/// does when source and target are one store.
	/// </summary>
	private void CopyObjectsWrapped(ref SharedStringStore<Worksheet2.ResultSlot, RunStore.RunItem> target, int start, int count, bool preserve, RunStore source, ref SharedStringStore<Worksheet2.ResultSlot, RunStore.RunItem> sourceStore, int sourceStart, int sourceOffset, int period, FormulaNodes.ChartEventArgs args, bool adjust)
	{
		int offset = this.ResolveRun<Worksheet2.ResultSlot, RunStore.RunItem>(ref target, start, count, RunStore.RunKind.Formula, preserve, false);
		if (sourceOffset < 0)
		{
			sourceOffset = source.GetIndex(sourceStart);
		}
		int step = 0;
		Worksheet2.ResultSlot[] sourceItems = sourceStore.items;
		Worksheet2.ResultSlot[] targetItems = target.items;
		for (int i = 0; i < count; i++)
		{
			sourceItems[sourceOffset + step].CopyCellFrom(source, sourceStart + step, this, start + i, args, ref targetItems[offset + i], offset + i, adjust);
			if (++step == period)
			{
				step = 0;
			}
		}
	}
	/// <summary>
	/// Copies count int entries one to one, passing each through ImportIndex so an index valid
	/// under the source's settings becomes one valid under this store's, then ApplyFormat applies
	/// it at its target position before it is stored. Unlike the two object copiers here,
	/// ResolveRun is asked to release overlapped target cells whenever preserve is set.
	/// </summary>
	private void CopyIntsWithCalc(ref SharedStringStore<int, RunStore.RunItem> target, int start, int count, RunStore.RunKind kind, bool preserve, RunStore source, ref SharedStringStore<int, RunStore.RunItem> sourceStore, int sourceStart, int sourceOffset, bool withFormulas, FormulaNodes.ChartEventArgs args)
	{
		int offset = this.ResolveRun<int, RunStore.RunItem>(ref target, start, count, kind, preserve, preserve);
		if (sourceOffset < 0)
		{
			sourceOffset = source.GetIndex(sourceStart);
		}
		int[] sourceItems = sourceStore.items;
		int[] targetItems = target.items;
		for (int i = 0; i < count; i++)
		{
			int index = this.Sheet().ImportIndex(this.Settings(), source.Settings(), sourceItems[sourceOffset + i]);
			this.Sheet().ApplyFormat(index, this, start + i);
			targetItems[offset + i] = index;
		}
	}
	/// <summary>
	/// Non-repeating form of CopyObjectsWrapped: source cell i goes to target cell i, each through
	/// CopyCellFrom with args and adjust.
	/// </summary>
	private void CopyObjectsSimple(ref SharedStringStore<Worksheet2.ResultSlot, RunStore.RunItem> target, int start, int count, bool preserve, RunStore source, ref SharedStringStore<Worksheet2.ResultSlot, RunStore.RunItem> sourceStore, int sourceStart, int sourceOffset, FormulaNodes.ChartEventArgs args, bool adjust)
	{
		int offset = this.ResolveRun<Worksheet2.ResultSlot, RunStore.RunItem>(ref target, start, count, RunStore.RunKind.Formula, preserve, false);
		if (sourceOffset < 0)
		{
			sourceOffset = source.GetIndex(sourceStart);
		}
		Worksheet2.ResultSlot[] sourceItems = sourceStore.items;
		Worksheet2.ResultSlot[] targetItems = target.items;
		for (int i = 0; i < count; i++)
		{
			sourceItems[sourceOffset + i].CopyCellFrom(source, sourceStart + i, this, start + i, args, ref targetItems[offset + i], offset + i, adjust);
		}
	}
	/// <summary>
	/// Makes positions start to start+count-1 part of one run of kind and returns the data index of
	/// start in store. Four cases: the run at start already has this kind and start lies in it or
	/// right after it, so it is used or grown forward; start lies in a gap and the range reaches
	/// into a following run of the same kind, which is grown backward; the range fits wholly in a
	/// gap, so a new run is inserted; otherwise the range is cleared with SplitAt and the call
	/// repeats.
	/// </summary>
	private int ResolveRun<T, U>(ref SharedStringStore<T, U> store, int start, int count, RunStore.RunKind kind, bool preserve, bool release) where U : struct, ICountable
	{
		int i = this.FindSegmentIndex(start);
		RunStore.RunSpec segment = this.runSegments.Items[i];
		int offset = start - segment.startIndex;
		int next = 0;
		if (segment.Kind == kind && offset <= segment.length)
		{
			if (release)
			{
				// Only cells the run already holds are released; when start is exactly one past
				// the run's end the overlap is 0.
				int overlap = Math.Min(offset + count, segment.length) - offset;
				if (overlap != 0)
				{
					segment.ReleaseCells(this, start, overlap);
				}
			}
			// Example: a run over 10..14 (length 5), start 12, count 6: offset 2 and extra 2+6-5 =
			// 3, so 15..17 are cleared, the run grows to length 8 and the result is
			// ExtendForward's return plus 2.
			int extra = offset + count - segment.length;
			if (extra <= 0)
			{
				return segment.dataOffset + offset;
			}
			this.SplitAt(segment.EndIndex() + 1, extra, preserve);
			// SplitAt may change the run list, so the index found earlier is not reused.
			i = this.FindSegmentIndex(start);
			return this.runSegments.Items[i].ExtendForward<T, U>(this, ref store, segment.length + extra) + offset;
		}
		else
		{
			if (offset >= segment.length)
			{
				next = this.runSegments.NextIndex(i);
				// start + count >= the next run's start accepts a range that ends right before
				// that run, which then grows back to meet it; the range must not pass that run's
				// end.
				if (next < this.runSegments.Items.Length && start + count >= this.runSegments.Items[next].startIndex && start + count - 1 <= this.runSegments.Items[next].EndIndex() && this.runSegments.Items[next].Kind == kind)
				{
					if (release)
					{
						int overlap2 = start + count - this.runSegments.Items[next].startIndex;
						if (overlap2 != 0)
						{
							this.runSegments.Items[next].ReleaseCells(this, this.runSegments.Items[next].startIndex, overlap2);
						}
					}
					return this.runSegments.Items[next].ExtendBackward<T, U>(this, ref store, this.runSegments.Items[next].startIndex - start);
				}
			}
			// Here the range lies in the gap after segment and ends before any next run, so a new
			// run of kind goes directly after segment in logical order.
			if (offset >= segment.length && (next >= this.runSegments.Items.Length || start + count - 1 < this.runSegments.Items[next].startIndex))
			{
				return this.InsertSegmentValue<T, U>(ref store, this.runSegments.LogicalIndex(i) + 1, kind, start, count);
			}
			// The repeat call passes false for preserve and release, since the range has just been
			// cleared.
			this.SplitAt(start, count, preserve);
			return this.ResolveRun<T, U>(ref store, start, count, kind, false, false);
		}
	}
	/// <summary>
	/// Locates position and narrows end to how far a walk may go from it. Inside a Text run, a cell
	/// whose string slot has dependents sets end to position and returns true; any other text cell
	/// but the run's last sets end to position and returns false. Otherwise end is only pulled back
	/// to just before the next run's start, if it reached that far, and the result is false.
	/// </summary>
	internal bool TryExtendRun(ref RunStore.RunCursor cursor, int position, ref int end)
	{
		cursor.Position = position;
		RunStore.RunKind kind = this.GetKind(ref cursor);
		int last = this.runSegments.Items[cursor.SegmentIndex].EndIndex();
		if (kind == RunStore.RunKind.Text && position <= last)
		{
			SharedStringTable table = this.Sheet();
			int slot = this.integerStore.items[cursor.Index];
			if (table.GetSlots()[slot].HasDependents)
			{
				end = position;
				return true;
			}
			if (position < last)
			{
				end = position;
				return false;
			}
		}
		int next = this.runSegments.NextIndex(cursor.SegmentIndex);
		if (next < this.runSegments.Items.Length)
		{
			int nextStart = this.runSegments.Items[next].startIndex;
			if (end >= nextStart)
			{
				end = nextStart - 1;
			}
		}
		return false;
	}
	/// <summary>
	/// The run found is the one at or before position; it also receives position, so a position in
	/// a gap is answered by the run before that gap.
	/// </summary>
	internal CharBuffer.TextRun[] GetRunInfos(int position)
	{
		return this.runSegments.Items[this.FindSegmentIndex(position)].GetTextRuns(this, position);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal int Length()
	{
		// One past the last position of the last run in logical order, so trailing empty positions
		// are not counted.
		return this.runSegments.Items[this.runSegments.LastIndex].EndIndex() + 1;
	}
	/// <summary>
	/// Returns the last position of the stretch holding position, filled or empty: the run's end
	/// inside a run, the position before the next run inside a gap, and MaxRowIndex when no run
	/// follows. With runs 5..9 and 20..25: 7 gives 9, 12 gives 19, 30 gives MaxRowIndex.
	/// </summary>
	internal int FindRunEnd(int position)
	{
		int index = this.FindSegmentIndex(position);
		int last = this.runSegments.Items[index].EndIndex();
		if (position <= last)
		{
			return last;
		}
		if ((index = this.runSegments.NextIndex(index)) < this.runSegments.Items.Length)
		{
			return this.runSegments.Items[index].startIndex - 1;
		}
		return SpreadsheetLimits.MaxRowIndex;
	}
	/// <summary>
	/// Returns the first filled position after position, or RowBoundary if there is none. With runs
	/// 5..9 and 20..25: 6 gives 7, 9 gives 20, 25 gives RowBoundary.
	/// </summary>
	internal int NextRunStart(int position)
	{
		position++;
		int index = this.FindSegmentIndex(position);
		if (position <= this.runSegments.Items[index].EndIndex())
		{
			return position;
		}
		if ((index = this.runSegments.NextIndex(index)) < this.runSegments.Items.Length)
		{
			return this.runSegments.Items[index].startIndex;
		}
		return SpreadsheetLimits.RowBoundary;
	}
	/// <summary>
	/// Start of the stretch holding position: the run's start inside a run, otherwise the first
	/// empty position after the run before it; with runs 5..9 and 20..25, 12 gives 10.
	/// </summary>
	internal int FindRunStart(int position)
	{
		int index = this.FindSegmentIndex(position);
		int last = this.runSegments.Items[index].EndIndex();
		if (position <= last)
		{
			return this.runSegments.Items[index].startIndex;
		}
		return last + 1;
	}
	/// <summary>
	/// Logical index 1 is the first run after the skipped index 0.
	/// </summary>
	internal int FirstRunStart()
	{
		return this.runSegments.Items[this.runSegments.PhysicalIndex(1)].startIndex;
	}
	/// <summary>
	/// Only formula cells can report a change; any other kind counts as unchanged.
	/// </summary>
	internal bool IsUnchangedAtCursor(ref CalcEngine.EvalState state)
	{
		return this.GetKind(ref state.Cursor) != RunStore.RunKind.Formula || this.resultSlotStore.items[state.Cursor.Index].IsUnchanged(ref state);
	}
	/// <summary>
	/// Walks the scan that StartScan and AdvanceScan set up, each step giving count cells at
	/// state.Cursor. Formula cells are recomputed one at a time; other kinds are passed over by
	/// moving Position only. Returns true when the cursor passes state.RowEnd or the scan ends, and
	/// false as soon as a recompute changes the state's row count, leaving that position in
	/// writer.Row.
	/// </summary>
	internal bool AdvanceRecalc(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		for (int count = this.StartScan(ref state); count != 0; count = this.AdvanceScan(ref state))
		{
			RunStore.RunKind kind = state.Cursor.Kind;
			if (kind == RunStore.RunKind.Formula)
			{
				RunStore.RunBounds[] bounds = this.Lookups();
				int j = 0;
				while (j < count)
				{
					int node = this.resultSlotStore.items[state.Cursor.Index].GetNodeIndex();
					// Cells up to the node's lastCalculatedRow are skipped in one step. A cell is
					// only recomputed once the cursor is past that position.
					int skip = bounds[node].lastCalculatedRow - state.Cursor.Position + 1;
					if (skip > 0)
					{
						state.Cursor.Advance(skip);
						j += skip;
					}
					else
					{
						int rows = state.get_RowCount();
						this.resultSlotStore.items[state.Cursor.Index].RecomputeState(ref state);
						// The cursor is not advanced before returning, so writer.Row is the cell
						// whose recompute changed the row count.
						if (rows != state.get_RowCount())
						{
							writer.Row = state.Cursor.Position;
							return false;
						}
						// bounds is refreshed after every recompute, so the next skip is computed
						// from the current Lookups() array rather than the one read before it.
						bounds = this.Lookups();
						state.Cursor.Next();
						j++;
					}
				}
			}
			else
			{
				// Index is left alone here; in this loop only formula chunks read data through
				// Index.
				state.Cursor.Position += count;
			}
			if (state.Cursor.Position > state.RowEnd)
			{
				return true;
			}
		}
		return true;
	}
	/// <summary>
	/// Copies from source only into positions of this store that are empty, leaving filled ones as
	/// they are; source and target advance together so their offsets stay aligned. Example:
	/// targetStart 3, count 10, this store holding 2..5 and a run from 9: 3..5 are skipped (count
	/// 7), 6..8 are copied (count 4), then the loop resumes at 9.
	/// </summary>
	internal void CopyFromOther(RunStore source, int sourceStart, int targetStart, int count, bool withFormulas)
	{
		while (count > 0)
		{
			int i = this.FindSegmentIndex(targetStart);
			int occupied = this.runSegments.Items[i].EndIndex() - targetStart + 1;
			if (occupied > 0)
			{
				targetStart += occupied;
				sourceStart += occupied;
				count -= occupied;
			}
			int next = this.runSegments.NextIndex(i);
			// The free stretch ends at the next run's start, or at RowBoundary when no run
			// follows.
			int free = Math.Min(count, ((next < this.runSegments.Items.Length) ? this.runSegments.Items[next].startIndex : SpreadsheetLimits.RowBoundary) - targetStart);
			if (free > 0)
			{
				// period equals free, so nothing repeats within this copy.
				this.CopyRangeTo(source, sourceStart, targetStart, free, free, true, withFormulas, null, false, false, true);
				targetStart += free;
				sourceStart += free;
				count -= free;
			}
		}
	}
	/// <summary>
	/// Copies the cell at from onto to, leaving from in place, and returns true only when a formula
	/// was copied. When both lie in one run the data entry is copied directly; otherwise the setter
	/// for the kind writes to. Boolean runs write through SetErrorCode because their ints are the
	/// codes read by SetCellFromCode. An empty from clears to.
	/// </summary>
	internal bool MoveCell(int from, int to)
	{
		int i = this.FindSegmentIndex(from);
		RunStore.RunSpec @struct = this.runSegments.Items[i];
		if (from <= @struct.EndIndex())
		{
			if (@struct.Contains(to))
			{
				switch (@struct.Kind)
				{
				case RunStore.RunKind.Number:
					this.numberStore.items[@struct.dataOffset + (to - @struct.startIndex)] = this.numberStore.items[@struct.dataOffset + (from - @struct.startIndex)];
					return false;
				case RunStore.RunKind.Formula:
				default:
					this.resultSlotStore.items[@struct.dataOffset + (to - @struct.startIndex)] = this.resultSlotStore.items[@struct.dataOffset + (from - @struct.startIndex)];
					// The copied formula's calculation entry moves to `to` with it, so the copy is
					// not treated as the cell at `from`.
					this.resultSlotStore.items[@struct.dataOffset + (to - @struct.startIndex)].ReleaseCell(this, to);
					return true;
				case RunStore.RunKind.Text:
				case RunStore.RunKind.Boolean:
					this.integerStore.items[@struct.dataOffset + (to - @struct.startIndex)] = this.integerStore.items[@struct.dataOffset + (from - @struct.startIndex)];
					return false;
				}
			}
			else
			{
				switch (@struct.Kind)
				{
				case RunStore.RunKind.Number:
					this.SetDouble(to, this.numberStore.items[@struct.dataOffset + (from - @struct.startIndex)], false);
					return false;
				case RunStore.RunKind.Formula:
				default:
				{
					// The source index is looked up again after GetOrAddSlot instead of taken from
					// @struct, which was copied before the target slot was added.
					int slot = this.GetOrAddSlot<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, to, RunStore.RunKind.Formula, false);
					this.resultSlotStore.items[slot] = this.resultSlotStore.items[this.GetIndex(from)];
					this.resultSlotStore.items[slot].ReleaseCell(this, to);
					return true;
				}
				case RunStore.RunKind.Text:
					this.SetInt(to, this.integerStore.items[@struct.dataOffset + (from - @struct.startIndex)], false);
					return false;
				case RunStore.RunKind.Boolean:
					this.SetErrorCode(to, this.integerStore.items[@struct.dataOffset + (from - @struct.startIndex)], false);
					return false;
				}
			}
		}
		this.SplitAt(to, 1, false);
		return false;
	}
	/// <summary>
	/// Copies count cells from source at sourceStart to this store at targetStart, repeating the
	/// first period source cells until count is used up. Each pass walks the source's runs: empty
	/// source stretches clear the matching target cells through SplitAt when split is set, and
	/// filled stretches go to the copier for their kind. Returns true when formulas were copied
	/// with withFormulas, but the whole-period exits for numbers, text, booleans and empty sources
	/// return false.
	/// </summary>
	internal bool CopyRangeTo(RunStore source, int sourceStart, int targetStart, int count, int period, bool convert, bool withFormulas, FormulaNodes.ChartEventArgs args, bool preserve, bool adjust, bool split = true)
	{
		bool result = false;
		int remaining = 0;
		int position = 0;
		int segmentIndex = 0;
		bool locate = false;
		bool sameStore = this == source;
		RunStore.RunSpec @struct = default(RunStore.RunSpec);
		while (count != 0)
		{
			// remaining counts the cells left in the current period; at zero the source position
			// returns to sourceStart and the run is looked up again.
			if (remaining == 0)
			{
				remaining = Math.Min(period, count);
				position = sourceStart;
				locate = true;
			}
			if (locate)
			{
				segmentIndex = source.FindSegmentIndex(position);
				// Index 0 holds no cells, so the walk starts at the run after it.
				if (segmentIndex == source.runSegments.PhysicalIndex(0))
				{
					segmentIndex = source.runSegments.NextIndex(segmentIndex);
				}
			}
			// dataStart is the first filled source position at or after position, RowBoundary when
			// nothing follows; with a run 5..9 and position 3 it is 5, a gap of 2.
			int dataStart = SpreadsheetLimits.RowBoundary;
			if (segmentIndex < source.runSegments.Items.Length)
			{
				@struct = source.runSegments.Items[segmentIndex];
				if (position <= @struct.EndIndex())
				{
					dataStart = Math.Max(@struct.startIndex, position);
				}
				else
				{
					int nextIndex = source.runSegments.NextIndex(segmentIndex);
					if (nextIndex < source.runSegments.Items.Length)
					{
						dataStart = source.runSegments.Items[nextIndex].startIndex;
					}
				}
			}
			int gap = Math.Min(dataStart - position, remaining);
			if (gap > 0)
			{
				// A gap as long as the period means the source period holds nothing, so all count
				// target cells are cleared at once.
				if (gap == period)
				{
					if (split)
					{
						this.SplitAt(targetStart, count, preserve);
					}
					return false;
				}
				if (split)
				{
					this.SplitAt(targetStart, gap, preserve);
				}
				position += gap;
				targetStart += gap;
				remaining -= gap;
				count -= gap;
				// Same-store copies relocate every time because clearing target cells can reshape
				// the runs being read; otherwise a new lookup is needed only once position passes
				// the current run.
				locate = (sameStore || position > @struct.EndIndex());
			}
			else
			{
				int last = @struct.EndIndex();
				// The stretch is capped at the end of the current period.
				if (last >= position + remaining)
				{
					last = position + remaining - 1;
				}
				int sourceOffset = @struct.dataOffset + (position - @struct.startIndex);
				int length = last - position + 1;
				if (sameStore)
				{
					// With one store the offset is left to the callees (-1) or recomputed per
					// cell, because writing target cells can move source data.
					sourceOffset = -1;
					int distance = Math.Abs(targetStart - position);
					// distance < length means source and target stretches overlap. Copying onto
					// itself (distance 0) makes the local kind Error so no case below copies
					// anything; other overlaps shorten the step to distance cells, so within one
					// step the cells read and written do not overlap. Formulas copied without
					// withFormulas are shortened only when the target lies after the source.
					if (distance < length)
					{
						if (@struct.Kind != RunStore.RunKind.Formula || withFormulas)
						{
							if (distance == 0)
							{
								// @struct is a local copy, so the stored run keeps its kind.
								@struct.Kind = RunStore.RunKind.Error;
							}
							else
							{
								length = distance;
							}
						}
						else if (targetStart > position)
						{
							length = distance;
						}
					}
				}
				switch (@struct.Kind)
				{
				case RunStore.RunKind.Number:
					// A run filling the whole period lets one CopyRange call tile it over all
					// count remaining target cells, ending the copy.
					if (length == period)
					{
						this.CopyRange<double, RunStore.RunItem>(ref this.numberStore, targetStart, count, RunStore.RunKind.Number, preserve, source, ref source.numberStore, position, sourceOffset, period);
						return false;
					}
					this.CopyRangeSimple<double, RunStore.RunItem>(ref this.numberStore, targetStart, length, RunStore.RunKind.Number, preserve, source, ref source.numberStore, position, sourceOffset);
					break;
				case RunStore.RunKind.Formula:
					if (!withFormulas)
					{
						// Without withFormulas each source slot goes to AssignInto one cell at a
						// time, its data index recomputed per cell when source and target are one
						// store.
						for (int k = 0; k < length; k++)
						{
							if (sameStore)
							{
								sourceOffset = source.GetIndex(position + k) - k;
							}
							source.resultSlotStore.items[sourceOffset + k].AssignInto(source, this, targetStart + k, preserve);
						}
						break;
					}
					if (length == period)
					{
						if (convert)
						{
							this.CopyObjectsWrapped(ref this.resultSlotStore, targetStart, count, preserve, source, ref source.resultSlotStore, position, sourceOffset, period, args, adjust);
						}
						else
						{
							this.CopyRange<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, targetStart, count, RunStore.RunKind.Formula, preserve, source, ref source.resultSlotStore, position, sourceOffset, period);
						}
						return true;
					}
					if (convert)
					{
						this.CopyObjectsSimple(ref this.resultSlotStore, targetStart, length, preserve, source, ref source.resultSlotStore, position, sourceOffset, args, adjust);
					}
					else
					{
						this.CopyRangeSimple<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, targetStart, length, RunStore.RunKind.Formula, preserve, source, ref source.resultSlotStore, position, sourceOffset);
					}
					// Kept and returned only if the loop runs to completion.
					result = true;
					break;
				case RunStore.RunKind.Text:
					if (length == period)
					{
						if (convert)
						{
							// convert sends text through the importing copiers, which import each
							// index and apply it at its target position; the raw copiers keep the
							// source indices as they are.
							this.CopyIntRange(ref this.integerStore, targetStart, count, RunStore.RunKind.Text, preserve, source, ref source.integerStore, position, sourceOffset, period, withFormulas, args);
						}
						else
						{
							this.CopyRange<int, RunStore.RunItem>(ref this.integerStore, targetStart, count, RunStore.RunKind.Text, preserve, source, ref source.integerStore, position, sourceOffset, period);
						}
						return false;
					}
					if (convert)
					{
						this.CopyIntsWithCalc(ref this.integerStore, targetStart, length, RunStore.RunKind.Text, preserve, source, ref source.integerStore, position, sourceOffset, withFormulas, args);
					}
					else
					{
						this.CopyRangeSimple<int, RunStore.RunItem>(ref this.integerStore, targetStart, length, RunStore.RunKind.Text, preserve, source, ref source.integerStore, position, sourceOffset);
					}
					break;
				// Boolean codes are copied raw only, with no convert path.
				case RunStore.RunKind.Boolean:
					if (length == period)
					{
						this.CopyRange<int, RunStore.RunItem>(ref this.integerStore, targetStart, count, RunStore.RunKind.Boolean, preserve, source, ref source.integerStore, position, sourceOffset, period);
						return false;
					}
					this.CopyRangeSimple<int, RunStore.RunItem>(ref this.integerStore, targetStart, length, RunStore.RunKind.Boolean, preserve, source, ref source.integerStore, position, sourceOffset);
					break;
				}
				position += length;
				remaining -= length;
				targetStart += length;
				count -= length;
				// Across stores the next source run follows in order; within one store the next
				// pass looks it up again.
				locate = sameStore;
				if (!sameStore)
				{
					segmentIndex = source.runSegments.NextIndex(segmentIndex);
				}
			}
		}
		return result;
	}
	/// <summary>
	/// Calls Clear on every run after index 0, in logical order.
	/// </summary>
	internal void ResetSegments()
	{
		int count = this.SegmentCount();
		for (int i = 1; i < count; i++)
		{
			this.runSegments.Items[this.runSegments.PhysicalIndex(i)].Clear(this);
		}
	}
	/// <summary>
	/// Hands start and count to Split on each run from the one at start onward until Split returns
	/// false; Split takes index by reference, so the walk continues from wherever Split leaves it.
	/// </summary>
	internal void SplitAt(int start, int count, bool preserve)
	{
		int index = this.FindSegmentIndex(start);
		while (index < this.runSegments.Items.Length && this.runSegments.Items[index].Split(this, start, count, ref index, preserve))
		{
			index = this.runSegments.NextIndex(index);
		}
	}
	/// <summary>
	/// Deletes count cells from start on: they are cleared and the cells below move up by count.
	/// </summary>
	internal void DeleteRows(int start, int count)
	{
		this.SplitAt(start, count, false);
		// Clearing comes first, so the deleted range is empty when every run from start + count is
		// shifted back by count.
		this.AssignRange(start + count, -count);
	}
	/// <summary>
	/// Takes a reference on the string of each text cell from first to last. A raw copy
	/// (CopyRangeTo without convert) shares its source's strings, which are let go when the
	/// source cells are cleared or overwritten afterwards.
	/// </summary>
	internal void AcquireTexts(int first, int last)
	{
		RunStore.RunFilter cell = default(RunStore.RunFilter);
		for (int row = first; row <= last; row++)
		{
			if (this.IsFlagged(ref cell, row) && cell.Kind == RunStore.RunKind.Text)
			{
				this.Sheet().ApplyFormat(cell.Index, this, row);
			}
		}
	}
	/// <summary>
	/// Visits formula cells between first and last. SplitRange returns the position to resume from;
	/// while that still lies in the same run the loop stays on it, so one run may be handled in
	/// several pieces. Non-formula runs and gaps are stepped over.
	/// </summary>
	internal void ScanRange(int first, int last)
	{
		int position = first;
		int i = this.FindSegmentIndex(position);
		while (i < this.runSegments.Items.Length)
		{
			int segmentStart = this.runSegments.Items[i].startIndex;
			int segmentEnd = this.runSegments.Items[i].EndIndex();
			RunStore.RunKind kind = this.runSegments.Items[i].Kind;
			if (position < segmentStart)
			{
				position = segmentStart;
			}
			if (position > last)
			{
				break;
			}
			if (position <= segmentEnd && kind == RunStore.RunKind.Formula)
			{
				int slot = this.runSegments.Items[i].dataOffset + (position - segmentStart);
				position = this.resultSlotStore.items[slot].SplitRange(this, first, last, this.resultSlotStore.items, slot);
				if (position <= segmentEnd)
				{
					continue;
				}
			}
			i = this.runSegments.NextIndex(i);
		}
	}
	/// <summary>
	/// Calls Recalculate with the same state on every run after index 0, in logical order.
	/// </summary>
	internal void ApplyRecalc(ref CalcEngine.EvalState state)
	{
		int count = this.SegmentCount();
		for (int i = 1; i < count; i++)
		{
			this.runSegments.Items[this.runSegments.PhysicalIndex(i)].Recalculate(ref state, this);
		}
	}
	/// <summary>
	/// Gathers the data of every run of kind into target through the store's MoveRange, passing the
	/// run's dataOffset and length by reference so MoveRange may rewrite them; offset threads
	/// through the calls and the last value is returned. Text also takes Boolean runs, since both
	/// keep their ints in one store; runs of length 0 are skipped.
	/// </summary>
	private int CopyRunsInto<T, U>(ref SharedStringStore<T, U> store, RunStore.RunKind kind, T[] target, int offset, int limit, ref int position, int step) where U : struct, ICountable
	{
		int count = this.SegmentCount();
		RunStore.RunSpec[] segments = this.runSegments.Items;
		for (int i = 1; i < count; i++)
		{
			int index = this.runSegments.PhysicalIndex(i);
			if (segments[index].Kind == kind || (kind == RunStore.RunKind.Text && segments[index].Kind == RunStore.RunKind.Boolean))
			{
				if (segments[index].length != 0)
				{
					offset = store.MoveRange(ref segments[index].dataOffset, ref segments[index].length, target, offset, limit, ref position, step);
				}
			}
		}
		return offset;
	}
	internal int CopyDoublesInto(double[] target, int offset, int limit, ref int position, int step)
	{
		return this.CopyRunsInto<double, RunStore.RunItem>(ref this.numberStore, RunStore.RunKind.Number, target, offset, limit, ref position, step);
	}
	internal int CopyObjectsInto(Worksheet2.ResultSlot[] target, int offset, int limit, ref int position, int step)
	{
		return this.CopyRunsInto<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, RunStore.RunKind.Formula, target, offset, limit, ref position, step);
	}
	internal int CopyIntsInto(int[] target, int offset, int limit, ref int position, int step)
	{
		return this.CopyRunsInto<int, RunStore.RunItem>(ref this.integerStore, RunStore.RunKind.Text, target, offset, limit, ref position, step);
	}
	internal static bool IsNonZero(int code)
	{
		return code != 0;
	}
	internal static ValueError ToValueError(int code)
	{
		return (ValueError)code;
	}
	/// <summary>
	/// Decodes the one-byte code of Boolean cells: 255 is TRUE, 0 is FALSE and any other value is
	/// cast to ValueError.
	/// </summary>
	private static void SetCellFromCode(WorkbookContext context, ref Worksheet2.ResultSlot slot, int code)
	{
		switch (code)
		{
		case 255:
			slot.SetLogical(context, true);
			return;
		case 0:
			slot.SetLogical(context, false);
			return;
		}
		slot.SetError(context, (ValueError)code);
	}
	/// <summary>
	/// TRUE and FALSE codes go through BooleanText, anything else through ErrorText as an error.
	/// </summary>
	private static string ErrorOrNumberText(int code, CalculationSettings settings)
	{
		if (!RunStore.IsTrueOrFalse(code))
		{
			return settings.ErrorText(RunStore.ToValueError(code));
		}
		return settings.BooleanText(RunStore.IsNonZero(code));
	}
	internal static bool IsTrueOrFalse(int code)
	{
		return code == 255 || code == 0;
	}
	/// <summary>
	/// Matches SetCellFromCode: true encodes as 255, false as 0.
	/// </summary>
	private static byte BoolToByte(bool value)
	{
		if (!value)
		{
			return 0;
		}
		return 255;
	}
	/// <summary>
	/// Errors share the byte with booleans, so a ValueError equal to 0 or 255 would read back as
	/// FALSE or TRUE.
	/// </summary>
	private static byte ErrorToByte(ValueError error)
	{
		return (byte)error;
	}
	/// <summary>
	/// Compacts storage first, then calls Reset on every run after index 0.
	/// </summary>
	internal void RefreshAll()
	{
		this.CompactStorage();
		int count = this.SegmentCount();
		for (int i = 1; i < count; i++)
		{
			this.runSegments.Items[this.runSegments.PhysicalIndex(i)].Reset(this);
		}
	}
	[Conditional("DEBUG")]
	internal void TraceCheck()
	{
	}
	/// <summary>
	/// Removes one entry, at index, from the run list.
	/// </summary>
	private void MarkRunDirty(int index)
	{
		this.runSegments.RemoveRange(index, 1);
	}
	/// <summary>
	/// Calls ApplyFlags with first and last on the run at first and on every later run to the end
	/// of the list, not stopping at last; ApplyFlags may move i by reference.
	/// </summary>
	internal void SetRangeFlags(int first, int last)
	{
		int i = this.FindSegmentIndex(first);
		int next;
		while (true)
		{
			this.runSegments.Items[i].ApplyFlags(this, first, last, ref i);
			next = this.runSegments.NextIndex(i);
			if (next >= this.runSegments.Items.Length)
			{
				break;
			}
			i = next;
		}
	}
	/// <summary>
	/// The run list is trimmed only when it has a gap; the three data stores are trimmed every
	/// time.
	/// </summary>
	internal void CompactStorage()
	{
		if (this.runSegments.GapLength != 0)
		{
			this.runSegments.TrimToCount();
		}
		this.numberStore.TrimStorage();
		this.resultSlotStore.TrimStorage();
		this.integerStore.TrimStorage();
	}
	/// <summary>
	/// Shifts by delta every run starting at or after start. A run straddling start is cut in two:
	/// the tail from start becomes a new run pointing into the same data at dataOffset + offset and
	/// is shifted, while the head stays. Example: run 10..19, start 14, delta 3: head 10..13
	/// (length 4), tail of length 6 moved to 17..22.
	/// </summary>
	internal void AssignRange(int start, int delta)
	{
		int i = this.FindSegmentIndex(start);
		if (i == this.runSegments.PhysicalIndex(0))
		{
			i = this.runSegments.NextIndex(i);
		}
		while (i != this.runSegments.Items.Length)
		{
			RunStore.RunSpec @struct = this.runSegments.Items[i];
			int segmentStart = @struct.startIndex;
			if (start <= segmentStart)
			{
				this.runSegments.Items[i].Shift(this, delta);
			}
			else
			{
				int segmentLength = @struct.length;
				int segmentEnd = segmentStart + segmentLength - 1;
				if (start <= segmentEnd)
				{
					int offset = start - segmentStart;
					RunStore.RunSpec tail = new RunStore.RunSpec(@struct.Kind, start);
					tail.dataOffset = @struct.dataOffset + offset;
					tail.length = segmentEnd - start + 1;
					// Only the local copy changes here; the stored head is shortened after the
					// insert.
					@struct.length -= tail.length;
					if (@struct.Kind == RunStore.RunKind.Formula)
					{
						// The tail's first cell names the formula node; if the node began before
						// the cut it spans both parts, so its bounds are split, with SplitBefore
						// when the tail is no longer than the head and SplitAfter otherwise.
						int node = this.resultSlotStore.items[tail.dataOffset].GetNodeIndex();
						if (this.Lookups()[node].firstRow < tail.startIndex)
						{
							if (tail.length <= @struct.length)
							{
								this.Lookups()[node].SplitBefore(node, tail.startIndex, tail.startIndex - 1, i);
							}
							else
							{
								this.Lookups()[node].SplitAfter(node, tail.startIndex - 1, tail.startIndex, i);
							}
						}
					}
					int logical = this.runSegments.LogicalIndex(i);
					this.InsertSegment(logical + 1, tail);
					// The head is found again from its logical index after the insert, rather than
					// by the physical index held before it.
					i = this.runSegments.PhysicalIndex(logical);
					int next = this.runSegments.NextIndex(i);
					this.runSegments.Items[i].length -= tail.length;
					this.runSegments.Items[next].Shift(this, delta);
					i = next;
				}
			}
			i = this.runSegments.NextIndex(i);
		}
	}
	/// <summary>
	/// Adds each run's figures into the caller's totals, which start from whatever values the
	/// caller passes in.
	/// </summary>
	internal void ReadCounters(ref long counter0, ref long counter1, ref long counter2, ref long counter3, ref long counter4, ref long counter5, ref long counter6, ref long counter7, ref long counter8, ref long counter9, ref long counter10, ref double total0, ref double total1)
	{
		int count = this.SegmentCount();
		for (int i = 1; i < count; i++)
		{
			this.runSegments.Items[this.runSegments.PhysicalIndex(i)].AddCounters(this, ref counter0, ref counter1, ref counter2, ref counter3, ref counter4, ref counter5, ref counter6, ref counter7, ref counter8, ref counter9, ref counter10, ref total0, ref total1);
		}
	}
	internal void OnResize(int size)
	{
	}
	/// <summary>
	/// Picks the store by the array's runtime type: double[] reads Number runs, ResultSlot[]
	/// Formula runs, and any other array is cast to int[] for Text and Boolean runs.
	/// </summary>
	int IArraySearch.CopyInto<T>(T[] target, int offset, int limit, ref int position, int step)
	{
		if (target is double[])
		{
			return this.CopyRunsInto<double, RunStore.RunItem>(ref this.numberStore, RunStore.RunKind.Number, (double[])(object)target, offset, limit, ref position, step);
		}
		if (target is Worksheet2.ResultSlot[])
		{
			return this.CopyRunsInto<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, RunStore.RunKind.Formula, (Worksheet2.ResultSlot[])(object)target, offset, limit, ref position, step);
		}
		return this.CopyRunsInto<int, RunStore.RunItem>(ref this.integerStore, RunStore.RunKind.Text, (int[])(object)target, offset, limit, ref position, step);
	}
	/// <summary>
	/// Locates position with the cursor, then asks the run GetKind settled on to read the cell into
	/// filter, returning its answer.
	/// </summary>
	internal bool TryGetRun(int position, ref RunStore.RunCursor cursor, ref RunStore.RunFilter filter)
	{
		cursor.Position = position;
		this.GetKind(ref cursor);
		return this.runSegments.Items[cursor.SegmentIndex].ReadCell(this, position, ref filter);
	}
}
