internal partial class RunStore : IArraySearch
{
    /// <summary>
    /// Single-entry segment list used to initialise every store on Reset. It holds one run of kind
    /// Error starting at row 0, so a fresh store has one segment covering the whole column.
    /// </summary>
    private static RunStore.RunSpec[] defaultSegments;

    /// <summary>
    /// Ordered segments, each naming a run kind, its first row (startIndex) and a dataOffset into
    /// the store for that kind. FindSegmentIndex picks the segment for a row. Items is read by
    /// physical position, so callers step through it with NextIndex and PreviousIndex and convert
    /// positions with PhysicalIndex rather than adding or subtracting one.
    /// </summary>
    internal SegmentList<RunStore.RunSpec> runSegments;

    /// <summary>
    /// Doubles for Number runs. A cell's value sits at items[cursor.Index], where the index is the
    /// segment's dataOffset plus the row's offset inside the segment.
    /// </summary>
    internal SharedStringStore<double, RunStore.RunItem> numberStore;

    /// <summary>
    /// Result slots for formula cells. Runs of kind Formula index into this store through their
    /// cursor position.
    /// </summary>
    internal SharedStringStore<Worksheet2.ResultSlot, RunStore.RunItem> resultSlotStore;

    /// <summary>
    /// Shared store of integers. Text runs (Text) keep indices into the sheet's shared string
    /// slots here, and logical/error runs (Boolean) keep packed codes that IsTrueOrFalse, IsNonZero and
    /// ToValueError decode.
    /// </summary>
    internal SharedStringStore<int, RunStore.RunItem> integerStore;

    /// <summary>
    /// Owner of the column. Shared strings, the calculation engine, the parent workbook and the
    /// workbook set are all reached through it.
    /// </summary>
    internal readonly WorksheetBase workbook;

    /// <summary>
    /// Set with an as-cast, so it is null when the owner is not a Worksheet2. ApplyUpdates and
    /// HasCalcChain read through it and so need a Worksheet2 owner.
    /// </summary>
    internal readonly Worksheet2 calculator;

    /// <summary>
    /// Set by Reset and passed with every filter match in ApplyUpdates.
    /// </summary>
    internal int version;

    private const int MinPriority = 0;

    /// <summary>
    /// TryMergeSegment stores this in state.LastOperatorIndex. After that, a block's priority must
    /// be greater than 255 to become the pending index.
    /// </summary>
    internal const int MaxValue = 255;

    private static readonly RunStore.RunSpec[] emptySegments;

    internal RunStore(WorksheetBase owner, int initialVersion)
    {
        this.workbook = owner;
        this.calculator = owner as Worksheet2;
        // Reset runs after the owner fields are set. It leaves empty value stores and one Error
        // segment, so FindSegmentIndex has a segment for any row from the start.
        this.Reset(initialVersion);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int SegmentCount()
    {
        return this.runSegments.Count;
    }

    /// <summary>
    /// Returns Error when the row lies past the end of the given segment, so callers can pass a
    /// segment that does not reach the row.
    /// </summary>
    internal RunStore.RunKind GetRunKind(int row, int segment)
    {
        // EndIndex is the segment's last row. A row past it belongs to a later segment, so the
        // kind stored here would not apply to it.
        if (row <= this.runSegments.Items[segment].EndIndex())
        {
            return this.runSegments.Items[segment].Kind;
        }
        return RunStore.RunKind.Error;
    }

    /// <summary>
    /// Maps the row to its slot in the shared index store by adding the row's offset inside the
    /// segment to the segment's base (dataOffset). For example, a segment starting at row 10 with base
    /// 40 maps row 13 to slot 43. The segment must be a text run for the stored value to be a
    /// string slot.
    /// </summary>
    internal string GetText(int row, int segment)
    {
        // The slot number read from integerStore indexes Rows(), the shared string slot array.
        // GetString then resolves that slot against the table returned by Sheet().
        return this.Rows()[this.integerStore.items[this.runSegments.Items[segment].dataOffset + row - this.runSegments.Items[segment].startIndex]].GetString(this.Sheet());
    }

    /// <summary>
    /// Logical/error runs (Boolean) are split by IsTrueOrFalse: codes it accepts give Thick and all
    /// others give Double. Kinds with no case of their own read their type from the formula slot.
    /// </summary>
    internal Worksheet2.FilterKind GetResultType(ref RunStore.RunCursor cursor)
    {
        // Number and Text map to fixed kinds without reading any store. Boolean reads its packed
        // code from integerStore at the cursor index.
        switch (cursor.Kind)
        {
            case RunStore.RunKind.Number:
                return Worksheet2.FilterKind.Thin;

            default:
                return this.resultSlotStore[cursor.Index].GetKindNow();

            case RunStore.RunKind.Text:
                return Worksheet2.FilterKind.Medium;

            case RunStore.RunKind.Boolean:
                if (!RunStore.IsTrueOrFalse(this.integerStore[cursor.Index]))
                {
                    return Worksheet2.FilterKind.Double;
                }
                return Worksheet2.FilterKind.Thick;
        }
    }

    internal SpreadsheetGear.ValueType GetValue(int row)
    {
        // FindSegmentIndex locates the run holding the row. The spec then reads the value itself,
        // since this store is passed to it along with the row.
        return this.runSegments.Items[this.FindSegmentIndex(row)].GetValueType(this, row);
    }

    private void Reset(int newVersion)
    {
        // The version is fixed here and handed to each filter.IsMatch call in ApplyUpdates.
        this.version = newVersion;
        // After these calls no segment refers to numbers, result slots or string indices. Every
        // row reads as Error until runs are inserted again.
        this.numberStore.Reset();
        this.resultSlotStore.Reset();
        this.integerStore.Reset();
        this.runSegments.SetBuffer(RunStore.defaultSegments);
    }

    /// <summary>
    /// Both segment arrays hold the same single Error run. The SetGrowthMode arguments 8, 1 and 4
    /// match the byte sizes of double, byte and int for each store's element type.
    /// </summary>
    static RunStore()
    {
        RunStore.defaultSegments = new RunStore.RunSpec[]
        {
            new RunStore.RunSpec(RunStore.RunKind.Error, 0)
        };
        RunStore.emptySegments = new RunStore.RunSpec[]
        {
            new RunStore.RunSpec(RunStore.RunKind.Error, 0)
        };
        SharedStringStore<double, RunStore.RunItem>.SetGrowthMode(8);
        SharedStringStore<byte, RunStore.RunItem>.SetGrowthMode(1);
        SharedStringStore<int, RunStore.RunItem>.SetGrowthMode(4);
    }

    internal int GetIndex(int row)
    {
        int segment = this.FindSegmentIndex(row);
        // Unlike GetText, this does not check the kind, so the slot means a double, a result slot
        // or an integer code depending on the segment's kind. For example, a segment starting at
        // row 0 with dataOffset 0 maps row 7 to slot 7.
        return this.runSegments.Items[segment].dataOffset + (row - this.runSegments.Items[segment].startIndex);
    }

    /// <summary>
    /// The segment found by FindSegmentIndex is also returned through segmentIndex. A caller can
    /// then pass it to GetRunKind or GetText, which take a segment index, without searching again.
    /// </summary>
    internal int GetIndexWithSheet(int row, out int segmentIndex)
    {
        int segment = this.FindSegmentIndex(row);
        segmentIndex = segment;
        return this.runSegments.Items[segment].dataOffset + row - this.runSegments.Items[segment].startIndex;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasCalcChain()
    {
        return this.calculator.HasWorkbook();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal RunStore.RunBounds[] Lookups()
    {
        // The RunBounds array is indexed by the node index each formula result slot returns from
        // GetNodeIndex. ScanRuns, TryMergeSegment and HasRunOfKind all fetch it this way.
        return this.workbook.workbookSet.GetStyleTables();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal Worksheet2.RefBounds[] Rows()
    {
        // Shared string slots. Text runs keep indices into this array in integerStore.
        return this.workbook.SharedStrings.GetSlots();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SharedStringTable Sheet()
    {
        // The table itself. Slot methods such as GetString, LoadInto, ApplyTo and WriteTo take it
        // along with the slot.
        return this.workbook.SharedStrings;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal CalcEngine Context()
    {
        return this.workbook.GetCalcEngine();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal Workbook2 Settings()
    {
        return this.workbook.parentWorkbook;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal WorkbookContext Tables()
    {
        return this.workbook.workbookSet;
    }

    /// <summary>
    /// Inside the list, ReserveGap opens one entry at position and shifts later entries up. At or
    /// past the end, ExtendTo grows the list so that position exists. For example, with three
    /// segments, position 1 opens a gap before the second entry, while position 3 extends the list
    /// to four entries. The spec is then written through the list's indexer, which takes the
    /// logical position.
    /// </summary>
    private void InsertSegment(int position, RunStore.RunSpec spec)
    {
        if (position < this.runSegments.Count)
        {
            this.runSegments.ReserveGap(position, 1);
        }
        else
        {
            this.runSegments.ExtendTo(position + 1);
        }
        this.runSegments[position] = spec;
    }

    /// <summary>
    /// Inserts the segment first and then lets the stored spec allocate count items in the given
    /// store. The position is re-resolved through PhysicalIndex because inserting may move the entry.
    /// </summary>
    private int InsertSegmentValue<T, U>(ref SharedStringStore<T, U> store, int position, RunStore.RunKind kind, int start, int count) where U : struct, ICountable
    {
        this.InsertSegment(position, new RunStore.RunSpec(kind, start));
        return this.runSegments.Items[this.runSegments.PhysicalIndex(position)].Allocate<T, U>(this, ref store, count);
    }

    /// <summary>
    /// Builds a spec from an explicit start, end and offset and inserts it. Unlike
    /// InsertSegmentValue, nothing is allocated in a store here.
    /// </summary>
    private void InsertRunRange<T, U>(ref SharedStringStore<T, U> store, int position, RunStore.RunKind kind, int start, int end, int offset) where U : struct, ICountable
    {
        this.InsertSegment(position, new RunStore.RunSpec(kind, start, end, offset));
    }

    internal bool IsFlagged(ref RunStore.RunFilter filter, int row)
    {
        // The segment's ReadCell gets this store, the row and the filter, so the answer depends on
        // the kind of run holding the row.
        return this.runSegments.Items[this.FindSegmentIndex(row)].ReadCell(this, row, ref filter);
    }

    /// <summary>
    /// Walks the rows in runs and sets or clears Hidden on each row according to the filter's
    /// verdict for the cell's kind. Rows that already carry Hidden are skipped unless includeHidden
    /// is set. SetRowFlags is called only when the flag actually changes, which avoids redundant row
    /// writes.
    /// </summary>
    internal void ApplyUpdates(int firstRow, int lastRow, bool includeHidden, Worksheet2.ArrayFormulaLoader.FilterColumn.AutoFilterCriteria filter)
    {
        RunStore.RunCursor cursor;
        Worksheet2 sheet = this.calculator;
        // Read once, so every row in this pass is matched against the same version.
        int currentVersion = this.version;
        // BeginBoundedRun sets the cursor on firstRow and returns how many rows of the current run
        // fall in the range. A count of zero ends the loop.
        int count = this.BeginBoundedRun(out cursor, firstRow, lastRow);
        while (count != 0)
        {
            int i = 0;
            while (i < count)
            {
                // The flags are read before the filter runs because they serve twice: for the skip
                // test just below and for deciding whether Hidden must change.
                Worksheet2.RowFlags flags = sheet.GetRowFlags(cursor.Position);
                if (includeHidden || (flags & Worksheet2.RowFlags.Hidden) == 0)
                {
                    bool visible;
                    RunStore.RunKind kind = cursor.Kind;
                    switch (kind)
                    {
                        // Kinds with no stored value, such as Error, are matched by position and
                        // version alone.
                        default:
                            visible = filter.IsMatch(cursor.Position, currentVersion);
                            break;
                        case RunStore.RunKind.Number:
                            // The double at the cursor index is passed, so the filter compares the
                            // number itself.
                            visible = filter.IsMatch(cursor.Position, currentVersion, this.numberStore.items[cursor.Index]);
                            break;
                        case RunStore.RunKind.Formula:
                            // The result slot applies the filter itself, with the workbook set as
                            // context, and returns the verdict.
                            visible = this.resultSlotStore.items[cursor.Index].AssignToTarget(this.Tables(), cursor.Position, filter);
                            break;
                        case RunStore.RunKind.Text:
                            // Loads the text into the shared scratch buffer scratchBuffer on the
                            // sheet's context, which the filter then reads. The buffer is
                            // overwritten for every text cell.
                            this.Rows()[this.integerStore.items[cursor.Index]].LoadInto(this.Sheet(), ref sheet.workbookSet.scratchBuffer);
                            visible = filter.IsMatch(cursor.Position, currentVersion, sheet.workbookSet.scratchBuffer);
                            break;
                        case RunStore.RunKind.Boolean:
                            {
                                // The code is split by IsTrueOrFalse. Logicals reach the filter as
                                // booleans through IsNonZero, and other codes as their ValueError.
                                int code = this.integerStore.items[cursor.Index];
                                if (RunStore.IsTrueOrFalse(code))
                                {
                                    visible = filter.IsMatch(cursor.Position, currentVersion, RunStore.IsNonZero(code));
                                }
                                else
                                {
                                    visible = filter.IsMatch(cursor.Position, currentVersion, RunStore.ToValueError(code));
                                }
                                break;
                            }
                    }
                    if (visible)
                    {
                        // Only a row that is hidden now is rewritten to show it.
                        if ((flags & Worksheet2.RowFlags.Hidden) != 0)
                        {
                            flags &= ~Worksheet2.RowFlags.Hidden;
                            sheet.SetRowFlags(cursor.Position, flags);
                        }
                    }
                    else if ((flags & Worksheet2.RowFlags.Hidden) == 0)
                    {
                        // A failed match hides the row only if it is visible now.
                        flags |= Worksheet2.RowFlags.Hidden;
                        sheet.SetRowFlags(cursor.Position, flags);
                    }
                }
                i++;
                // Next moves the cursor one row, keeping its Position and Index in step.
                cursor.Next();
            }
            // After the last run in range the cursor is past lastRow, and the loop stops without
            // asking AdvanceBoundedRun for another run.
            if (cursor.Position > lastRow)
            {
                break;
            }
            count = this.AdvanceBoundedRun(ref cursor, lastRow);
        }
    }

    /// <summary>
    /// Sums the lengths contributed by each run. Formula cells add their own IsEmptyStringValue count, text
    /// cells add their string slot's GetEmptyCount, and Error runs add one per row. Numbers and
    /// logical/error codes add nothing.
    /// </summary>
    internal int CountRuns(ref CalcEngine.EvalState state)
    {
        int total = 0;
        // GetRunLength2 starts at the state's first row, and CountRemaining moves on to the next
        // run. Each returns the row count of the current run within the range, and zero ends the
        // sum.
        for (int count = this.GetRunLength2(ref state); count != 0; count = this.CountRemaining(ref state))
        {
            switch (state.Cursor.Kind)
            {
                case RunStore.RunKind.Formula:
                    // ScanRuns evaluates pending formulas and returns the first cell that needs a
                    // per-cell check. Cells before it add nothing. When no cell is pending it
                    // returns count, and this loop does not run.
                    for (int i = this.ScanRuns(ref state, count, true); i < count; i++)
                    {
                        total += this.resultSlotStore.items[state.Cursor.Index + i].IsEmptyStringValue();
                    }
                    break;
                case RunStore.RunKind.Text:
                    for (int j = 0; j < count; j++)
                    {
                        total += this.Rows()[this.integerStore.items[state.Cursor.Index + j]].GetEmptyCount();
                    }
                    break;
                case RunStore.RunKind.Error:
                    total += count;
                    break;
            }
            // ScanRuns restores the cursor, so Position is still at the run's start here and moves
            // by the whole run.
            state.Cursor.Position += count;
            if (state.Cursor.Position > state.RowEnd)
            {
                break;
            }
        }
        return total;
    }

    /// <summary>
    /// Writes the single cell under the cursor into state. Text is written only when
    /// Iteration.CountsAllValues() holds, and Error writes nothing.
    /// </summary>
    internal void ApplyDirect(ref CalcEngine.EvalState state)
    {
        // GetKind resolves the kind at the cursor, so this works on a single cell without first
        // starting a run scan.
        switch (this.GetKind(ref state.Cursor))
        {
            case RunStore.RunKind.Number:
                {
                    state.WriteNumber(this.numberStore.items[state.Cursor.Index]);
                    return;
                }
            case RunStore.RunKind.Formula:
                {
                    this.resultSlotStore.items[state.Cursor.Index].WriteTo(ref state);
                    return;
                }
            case RunStore.RunKind.Text:
                {
                    if (state.Iteration.CountsAllValues())
                    {
                        // Under CountsAllValues the slot writes its value into state through
                        // RemoveFlag. Otherwise text writes nothing.
                        this.Rows()[this.integerStore.items[state.Cursor.Index]].RemoveFlag(ref state);
                        return;
                    }
                    return;
                }
            case RunStore.RunKind.Boolean:
                {
                    RunStore.ApplyNumber(ref state, this.integerStore.items[state.Cursor.Index]);
                    return;
                }
            default:
                {
                    return;
                }
        }
    }

    /// <summary>
    /// Decodes a packed logical/error code. A logical becomes 1.0 or empty when
    /// Iteration.CountsAllValues() holds, and otherwise a boolean. An error sets the error, and
    /// additionally writes empty in that same mode.
    /// </summary>
    internal static void ApplyNumber(ref CalcEngine.EvalState state, int code)
    {
        if (RunStore.IsTrueOrFalse(code))
        {
            // For example, a code that passes IsTrueOrFalse and IsNonZero writes 1.0 under
            // CountsAllValues and true otherwise. One that fails IsNonZero writes empty or false.
            bool value = RunStore.IsNonZero(code);
            if (state.Iteration.CountsAllValues())
            {
                if (value)
                {
                    state.WriteNumber(1.0);
                    return;
                }
                state.WriteEmpty();
                return;
            }
            else
            {
                state.WriteBool(value);
            }
            return;
        }
        // Codes rejected by IsTrueOrFalse are errors, and ToValueError turns the code into the
        // error set on state.
        state.set_Error(RunStore.ToValueError(code));
        if (state.Iteration.CountsAllValues())
        {
            state.WriteEmpty();
        }
    }

    /// <summary>
    /// Searches outward from position for a cell that FindMatchingCell accepts for kind. The
    /// forward pass starts at position + 1 and walks segments until one starts past upperBound. The
    /// backward pass starts at position - 1 and walks back while segments end at or after
    /// lowerBound. A match moves position to the found row, and a backward match also lowers
    /// upperBound to it. For example, position 10, lowerBound 0 and upperBound 20 test rows 11 to
    /// 20 first, then 9 down to 0.
    /// </summary>
    internal bool FindNextSegment(ref CalcEngine.EvalState state, ref int position, int lowerBound, ref int upperBound, FormulaNodes.ArgumentKind kind)
    {
        int row = position + 1;
        int segment = this.FindSegmentIndex(row);
        // The segment holding position + 1 is kept so the backward pass can start its walk from
        // it.
        int startSegment = segment;
        // The forward pass is skipped when position is already at or beyond upperBound.
        if (row <= upperBound)
        {
            while (this.runSegments.Items[segment].startIndex <= upperBound)
            {
                if (this.runSegments.Items[segment].FindMatchingCell(ref state, this, row, upperBound, kind, ref position, 1))
                {
                    return true;
                }
                // A NextIndex past the end of Items means no segment follows.
                if ((segment = this.runSegments.NextIndex(segment)) >= this.runSegments.Items.Length)
                {
                    break;
                }
            }
        }
        // The backward pass runs only when the forward one returned nothing.
        row = position - 1;
        if (row >= lowerBound)
        {
            // This outer walk only moves back until it reaches a segment starting at or before
            // row. The inner loop then does the search, and the break after it ends the pass.
            for (segment = startSegment; segment > 0; segment = this.runSegments.PreviousIndex(segment))
            {
                if (this.runSegments.Items[segment].startIndex <= row)
                {
                    while (this.runSegments.Items[segment].EndIndex() >= lowerBound)
                    {
                        if (this.runSegments.Items[segment].FindMatchingCell(ref state, this, row, lowerBound, kind, ref position, -1))
                        {
                            upperBound = position;
                            return true;
                        }
                        // The backward walk stops when PreviousIndex gives zero or less.
                        if ((segment = this.runSegments.PreviousIndex(segment)) <= 0)
                        {
                            break;
                        }
                    }
                    break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The result depends on the kind: the formula's own length, the text slot's length, 1 for
    /// Error, and 0 for numbers and logical/error codes.
    /// </summary>
    internal int GetRunLength(ref CalcEngine.EvalState state)
    {
        switch (this.GetKind(ref state.Cursor))
        {
            case RunStore.RunKind.Formula:
                // The formula's slot answers through IsEmptyStringFlag, which reads the state.
                return this.resultSlotStore.items[state.Cursor.Index].IsEmptyStringFlag(ref state);
            case RunStore.RunKind.Text:
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].GetEmptyCount();
            default:
                return 0;
            case RunStore.RunKind.Error:
                return 1;
        }
    }

    /// <summary>
    /// Walks count cells of a formula run from the cursor and returns the offset of the first cell
    /// that needs individual handling. Callers read the cells before it in bulk as stored results
    /// and handle the rest one by one. Each cell's block in Lookups() is checked. When method_5
    /// passes on an unlocked state, the cell is refreshed if evaluate is set, and otherwise
    /// scanning stops. In other cases the cursor jumps past the block. The cursor is put back at
    /// its start before returning.
    /// </summary>
    internal int ScanRuns(ref CalcEngine.EvalState state, int count, bool evaluate)
    {
        // count is what is returned when no cell qualifies, so the callers' per-cell loops
        // starting at this offset run zero times.
        int firstPending = count;
        int scanned = 0;
        while (true)
        {
            int index = this.resultSlotStore.items[state.Cursor.Index].GetNodeIndex();
            RunStore.RunBounds[] bounds = this.Lookups();
            int step;
            if (!state.IsLocked())
            {
                if (bounds[index].method_5(ref state))
                {
                    // Without evaluation, the first such cell is recorded and scanning stops,
                    // leaving that cell unevaluated for the caller.
                    if (!evaluate)
                    {
                        if (scanned < firstPending)
                        {
                            firstPending = scanned;
                        }
                        break;
                    }
                    // The slot is refreshed first. If it then reports IsStored, this cell becomes
                    // firstPending unless an earlier one already did.
                    this.resultSlotStore.items[state.Cursor.Index].RefreshState(ref state);
                    if (this.resultSlotStore.items[state.Cursor.Index].IsStored() && scanned < firstPending)
                    {
                        firstPending = scanned;
                    }
                    // This block was not skipped, so the scan moves one cell at a time here.
                    state.Cursor.Next();
                    scanned++;
                    if (scanned >= count)
                    {
                        break;
                    }
                    continue;
                }
                // When method_61 passes on the block, this cell is recorded as the first pending
                // one, unless an earlier cell already was.
                if (bounds[index].method_61() && scanned < firstPending)
                {
                    firstPending = scanned;
                }
                // Skips to the block's lastCalculatedRow row. For example, with the cursor at row 5 and lastCalculatedRow
                // at 9 the step is 5 rows, and scanned can then overshoot count.
                step = bounds[index].lastCalculatedRow - state.Cursor.Position + 1;
            }
            else
            {
                if (bounds[index].method_61() && scanned < firstPending)
                {
                    firstPending = scanned;
                }
                // While the state is locked, blocks are skipped up to lastRow instead of lastCalculatedRow.
                step = bounds[index].lastRow - state.Cursor.Position + 1;
            }
            state.Cursor.Advance(step);
            scanned += step;
            if (scanned >= count)
            {
                break;
            }
        }
        // The cursor moves back by all steps taken, including any overshoot past count. It returns
        // exactly to the run's first cell, so callers can index from state.Cursor.Index.
        state.Cursor.Retreat(scanned);
        // For example, with the cursor at row 5, count 4 and an unlocked state: row 5's block
        // fails method_5 and method_61 and has lastCalculatedRow 6, so the step is 2. Row 7's
        // block passes method_5 with evaluate false, so firstPending becomes 2, the loop stops
        // with scanned at 2, and the cursor retreats to row 5.
        return firstPending;
    }

    /// <summary>
    /// Writes every cell of the state's range into state, run by run. StartScan and AdvanceScan
    /// supply each run's row count within the range, and zero ends the loop.
    /// </summary>
    internal void ApplyValues(ref CalcEngine.EvalState state)
    {
        for (int count = this.StartScan(ref state); count != 0; count = this.AdvanceScan(ref state))
        {
            switch (state.Cursor.Kind)
            {
                default:
                    {
                        for (int j = 0; j < count; j++)
                        {
                            // The default branch decodes each integer code through ApplyNumber.
                            RunStore.ApplyNumber(ref state, this.integerStore.items[state.Cursor.Index + j]);
                        }
                        break;
                    }
                case RunStore.RunKind.Number:
                    {
                        // A Number run is handed over as one block of count doubles starting at
                        // the cursor index.
                        state.WriteArrayRange(this.numberStore.items, state.Cursor.Index, count);
                        break;
                    }
                case RunStore.RunKind.Formula:
                    {
                        // Cells before the first pending one are written in a single WriteValues
                        // call. Each later cell writes itself through WriteDirect.
                        int pending = this.ScanRuns(ref state, count, true);
                        if (pending != 0)
                        {
                            state.WriteValues(this.resultSlotStore.items, state.Cursor.Index, pending);
                        }
                        for (int k = pending; k < count; k++)
                        {
                            this.resultSlotStore.items[state.Cursor.Index + k].WriteDirect(ref state);
                        }
                        break;
                    }
                case RunStore.RunKind.Text:
                    {
                        // Text contributes only under CountsAllValues.
                        if (state.Iteration.CountsAllValues())
                        {
                            for (int l = 0; l < count; l++)
                            {
                                this.Rows()[this.integerStore.items[state.Cursor.Index + l]].RemoveFlag(ref state);
                            }
                        }
                        break;
                    }
            }
            // Position moves by the whole run, and the loop ends once it passes RowEnd.
            state.Cursor.Position += count;
            if (state.Cursor.Position > state.RowEnd)
            {
                break;
            }
        }
    }

    /// <summary>
    /// The segment holding the row produces the text through method_7, given this store, the row
    /// and the flag.
    /// </summary>
    internal void GetStyle(int row, bool flag, out CharBuffer text)
    {
        RunStore.RunSpec[] array = this.runSegments.Items;
        int segment = this.FindSegmentIndex(row);
        array[segment].method_7(this, row, flag, out text);
    }

    /// <summary>
    /// Uses the same segment lookup as GetStyle, delegating to method_8 with the state and the
    /// reference style.
    /// </summary>
    internal void FormatReference(ref CalcEngine.EvalState state, int row, ref CharBuffer text, SpreadsheetGear.ReferenceStyle style, bool flag)
    {
        RunStore.RunSpec[] array = this.runSegments.Items;
        int segment = this.FindSegmentIndex(row);
        array[segment].method_8(ref state, this, row, ref text, style, flag);
    }

    /// <summary>
    /// Feeds each cell of the range to function as a number. Stored doubles go straight to
    /// PutNumber. Integer codes and text are first loaded into writer and turned into a number by
    /// EvaluateNumber. Formula cells before the first pending one pass their NumberValue, and later
    /// ones call Emit with the writer and the function.
    /// </summary>
    internal void CopyTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, FormulaNodes.ArgumentCheckedFunctionBase function)
    {
        for (int count = this.StartScan(ref state); count != 0; count = this.AdvanceScan(ref state))
        {
            switch (state.Cursor.Kind)
            {
                default:
                    {
                        for (int j = 0; j < count; j++)
                        {
                            // method_10 loads the code into writer, which EvaluateNumber then
                            // reads.
                            writer.method_10(this.integerStore.items[state.Cursor.Index + j]);
                            function.PutNumber(ref state, function.EvaluateNumber(ref state, writer));
                        }
                        break;
                    }
                case RunStore.RunKind.Number:
                    {
                        for (int k = 0; k < count; k++)
                        {
                            function.PutNumber(ref state, this.numberStore.items[state.Cursor.Index + k]);
                        }
                        break;
                    }
                case RunStore.RunKind.Formula:
                    {
                        int pending = this.ScanRuns(ref state, count, true);
                        for (int l = 0; l < pending; l++)
                        {
                            function.PutNumber(ref state, this.resultSlotStore.items[state.Cursor.Index + l].NumberValue());
                        }
                        for (int m = pending; m < count; m++)
                        {
                            this.resultSlotStore.items[state.Cursor.Index + m].Emit(ref state, writer, function);
                        }
                        break;
                    }
                case RunStore.RunKind.Text:
                    {
                        for (int n = 0; n < count; n++)
                        {
                            // Sheet().GetSlots() is the same slot array that Rows() returns. The
                            // slot writes its text into writer before it is evaluated.
                            this.Sheet().GetSlots()[this.integerStore.items[state.Cursor.Index + n]].WriteTo(this.Sheet(), writer);
                            function.PutNumber(ref state, function.EvaluateNumber(ref state, writer));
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
    /// Feeds each cell of the range to aggregate under kind. Logical codes are counted and error
    /// codes recorded as their ValueError. Numbers are accumulated by reference, text runs add
    /// their row count in one call, and formula slots visit the aggregate themselves.
    /// </summary>
    internal void CopyValues(ref CalcEngine.EvalState state, FormulaNodes.AggregateFunction aggregate, FormulaNodes.AggregateFunction.AggregateKind kind)
    {
        for (int count = this.StartScan(ref state); count != 0; count = this.AdvanceScan(ref state))
        {
            switch (state.Cursor.Kind)
            {
                default:
                    {
                        for (int j = 0; j < count; j++)
                        {
                            int code = this.integerStore.items[state.Cursor.Index + j];
                            if (RunStore.IsTrueOrFalse(code))
                            {
                                aggregate.IncrementCount(ref state, kind);
                            }
                            else
                            {
                                aggregate.RecordError(ref state, kind, RunStore.ToValueError(code));
                            }
                        }
                        break;
                    }
                case RunStore.RunKind.Number:
                    {
                        for (int k = 0; k < count; k++)
                        {
                            aggregate.AccumulateAggregateValue(ref state, kind, ref this.numberStore.items[state.Cursor.Index + k]);
                        }
                        break;
                    }
                case RunStore.RunKind.Formula:
                    {
                        for (int l = 0; l < count; l++)
                        {
                            // Each Visit reads the slot at the current cursor index, and Next then
                            // moves to the following cell.
                            this.resultSlotStore.items[state.Cursor.Index].Visit(ref state, aggregate, kind);
                            state.Cursor.Next();
                        }
                        // The Next calls have already moved Position by the run's length. Zeroing
                        // count keeps the shared Position += count from moving it again. For
                        // example, a run of 3 formula cells moves Position by 3 through Next and
                        // by 0 afterwards.
                        count = 0;
                        break;
                    }
                case RunStore.RunKind.Text:
                    {
                        // Text values are not read; only how many there are reaches the aggregate.
                        aggregate.AddCount(ref state, kind, count);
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
    /// Walks the formula cells in the state's range and compares each cell's block (method_35) with
    /// state.FormulaSource(). Depending on the outcome it sets the current node, tracks a pending
    /// index by priority, or swaps node order. A nonzero mode returns true on the first such
    /// finding. With mode zero the scan runs to the end and returns the accumulated result, which
    /// starts from initial.
    /// </summary>
    internal bool TryMergeSegment(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node, FormulaNodes.EvalMode mode, bool initial)
    {
        BlockNode block;
        bool result = initial;
        // With a nonzero mode, initial being true or mode being OnDemand ends the call at once
        // with true, without scanning.
        if (mode != 0 && (result || mode == FormulaNodes.EvalMode.OnDemand))
        {
            return true;
        }
        RunStore.RunBounds[] bounds = this.Lookups();
        for (int count = this.StartSpanScan(ref state); count != 0; count = this.AdvanceScan(ref state))
        {
            // end is one past the run's last row in range, and the cursor is moved there at the
            // bottom of the outer loop.
            int end = state.Cursor.Position + count;
            if (state.Cursor.Kind == RunStore.RunKind.Formula)
            {
                while (true)
                {
                    int index = this.resultSlotStore.items[state.Cursor.Index].GetNodeIndex();
                    block = bounds[index].method_35();
                    int lastRow = bounds[index].lastRow;
                    int startRow = state.Cursor.Position;
                    // Jumps to the last row of the block, clamped to RowEnd. The Next call at
                    // the bottom of the loop then moves one row past it.
                    state.Cursor.Advance(System.Math.Min(lastRow, state.RowEnd) - startRow);
                    if (block != null)
                    {
                        // A block of lower Kind but higher GroupKind than the source becomes the
                        // current node.
                        if (block.Kind() < state.FormulaSource().Kind())
                        {
                            if (block.GroupKind() > state.FormulaSource().GroupKind())
                            {
                                state.SetCurrentNode(block, index);
                                if (mode != 0)
                                {
                                    return true;
                                }
                                result = true;
                            }
                        }
                        else if (block == state.FormulaSource())
                        {
                            // A cell from the source block itself only takes part while no current
                            // node is set.
                            if (state.CurrentNode == null)
                            {
                                // Among blocks passing method_65, the one with the highest byte_1
                                // priority is kept in PendingCount, and a tie with a different
                                // index clears it. For example, LastOperatorIndex 3 and priority 5
                                // record the index and raise LastOperatorIndex to 5. Another index
                                // with priority 5 then sets PendingCount to 0.
                                if (bounds[index].method_65())
                                {
                                    if (!result)
                                    {
                                        int priority = bounds[index].byte_1;
                                        if (priority > state.LastOperatorIndex)
                                        {
                                            state.PendingCount = index;
                                            state.LastOperatorIndex = priority;
                                        }
                                        else if (priority == state.LastOperatorIndex && state.PendingCount != 0 && state.PendingCount != index)
                                        {
                                            state.PendingCount = 0;
                                        }
                                    }
                                }
                                else if (!bounds[index].handledInPass)
                                {
                                    // method_13 on the evaluation cursor gives the index being
                                    // evaluated now, which is compared with this cell's index.
                                    int current = state.evalCursor.method_13();
                                    if (index != current)
                                    {
                                        // If the current entry has a nonzero byte_0 and this one
                                        // already has bool_0 set, the call returns true at once,
                                        // whatever the mode.
                                        if (bounds[current].byte_0 != 0 && bounds[index].bool_0)
                                        {
                                            return true;
                                        }
                                        result = true;
                                        bool swap = true;
                                        // The first time through, ResultIsArray is set and the
                                        // swap goes ahead.
                                        if (!state.ResultIsArray)
                                        {
                                            state.ResultIsArray = true;
                                        }
                                        else
                                        {
                                            // On later passes, the parent chain of current is
                                            // followed through method_28. Reaching ParentIndex
                                            // allows the swap, while reaching index first cancels
                                            // it. The loop ends only on one of these two values.
                                            int parent = current;
                                            while (true)
                                            {
                                                parent = bounds[parent].method_28();
                                                if (parent == state.ParentIndex)
                                                {
                                                    break;
                                                }
                                                if (parent == index)
                                                {
                                                    swap = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (swap)
                                        {
                                            // Swapping sets bool_0 on index, which the
                                            // early-return test above checks on later meetings.
                                            state.FormulaSource().SwapNodes(current, index);
                                            bounds[index].bool_0 = true;
                                        }
                                        if (mode != 0)
                                        {
                                            return true;
                                        }
                                    }
                                    else if (!result)
                                    {
                                        result = true;
                                        if (!state.get_IsIterating())
                                        {
                                            // When not iterating, the cell's node is checked for
                                            // reading rows above the block's first row. If it
                                            // does, AllowSpill is set and this cell no longer
                                            // counts toward the result. For example, a
                                            // row-relative reference whose RowWithOffset(10) gives
                                            // 9, in a block starting at row 10.
                                            int firstRow = bounds[index].firstRow;
                                            int endRow = bounds[index].lastRow;
                                            FormulaNodes.CellReference2 cellReference = node as FormulaNodes.CellReference2;
                                            if (cellReference != null)
                                            {
                                                if (cellReference.isRowRelative && cellReference.RowWithOffset(firstRow) < firstRow)
                                                {
                                                    state.AllowSpill = true;
                                                    result = false;
                                                }
                                            }
                                            else
                                            {
                                                // Nodes other than CellReference2 are treated as
                                                // RefNode and asked about the block's full row span.
                                                FormulaNodes.RefNode reference = (FormulaNodes.RefNode)node;
                                                if (reference != null && reference.ReadsRowsAbove(firstRow, endRow))
                                                {
                                                    state.AllowSpill = true;
                                                    result = false;
                                                }
                                            }
                                        }
                                        if (result && mode != 0)
                                        {
                                            return true;
                                        }
                                    }
                                }
                                else
                                {
                                    // With handledInPass set, a nonzero mode returns true.
                                    // Otherwise LastOperatorIndex is raised to MaxValue and
                                    // PendingCount cleared, so the priority test above records no
                                    // index unless a priority exceeds MaxValue.
                                    if (mode != 0)
                                    {
                                        return true;
                                    }
                                    state.LastOperatorIndex = RunStore.MaxValue;
                                    state.PendingCount = 0;
                                }
                            }
                        }
                        else
                        {
                            // A block that is neither of lower Kind nor the source block becomes
                            // the current node.
                            state.SetCurrentNode(block, index);
                            if (mode != 0)
                            {
                                return true;
                            }
                            result = true;
                        }
                    }
                    state.Cursor.Next();
                    // The loop leaves once the cursor reaches end, which the block jumps may
                    // overshoot.
                    if (state.Cursor.Position >= end)
                    {
                        break;
                    }
                }
            }
            // A run reaching past RowEnd was the last one in range.
            if (end > state.RowEnd)
            {
                break;
            }
            // Moves the cursor to end. Non-formula runs are skipped this way without being read,
            // and formula runs are realigned after their loop.
            state.Cursor.Advance(end - state.Cursor.Position);
        }
        return result;
    }

    /// <summary>
    /// With checkCells false, it reports true when any formula block reaching into the range
    /// extends past lastCalculatedRow, optionally ignoring slots flagged Primary or Tertiary. With checkCells
    /// true, only blocks whose method_37 passes are inspected, down to the cell level.
    /// </summary>
    internal bool HasRunOfKind(bool checkCells, int firstRow, int lastRow, bool skipFlagged)
    {
        RunStore.RunCursor cursor;
        // BeginRun starts at firstRow and returns the current run's row count within the range.
        int count = this.BeginRun(out cursor, firstRow, lastRow);
        while (count != 0)
        {
            if (cursor.Kind == RunStore.RunKind.Formula)
            {
                RunStore.RunBounds[] bounds = this.Lookups();
                if (!checkCells)
                {
                    int i = 0;
                    while (i < count)
                    {
                        int index = this.resultSlotStore.items[cursor.Index + i].GetNodeIndex();
                        // A block is only considered up to lastRow.
                        int end = System.Math.Min(lastRow, bounds[index].lastRow);
                        if (end > bounds[index].lastCalculatedRow)
                        {
                            if (skipFlagged && (this.resultSlotStore.items[cursor.Index + i].GetFlags2() & (Worksheet2.ResultSlot.CellFlags.Primary | Worksheet2.ResultSlot.CellFlags.Tertiary)) != 0)
                            {
                                // A flagged slot is passed over alone, so the next cell is checked
                                // on its own even when it shares the block.
                                i++;
                                continue;
                            }
                            return true;
                        }
                        else
                        {
                            // i jumps to the cell after end, skipping the block's remaining rows
                            // in range. For example, a run starting at row 10 with i 0 and end 14
                            // gives i = 5.
                            i += end - (cursor.Position + i) + 1;
                        }
                    }
                }
                else
                {
                    int j = 0;
                    while (j < count)
                    {
                        int index = this.resultSlotStore.items[cursor.Index + j].GetNodeIndex();
                        int end = System.Math.Min(lastRow, bounds[index].lastRow);
                        // Only blocks whose method_37 reports IsMultiCell are inspected. Others
                        // are skipped in the same way as the branch above.
                        if (bounds[index].method_37().IsMultiCell())
                        {
                            if (end > bounds[index].lastCalculatedRow)
                            {
                                return true;
                            }
                            // Each cell from j up to end is tested with IsMarkedDirty.
                            while (true)
                            {
                                if (this.resultSlotStore.items[cursor.Index + j].IsMarkedDirty())
                                {
                                    return true;
                                }
                                j++;
                                if (cursor.Position + j > end)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            j += end - (cursor.Position + j) + 1;
                        }
                    }
                }
            }
            cursor.Position += count;
            if (cursor.Position > lastRow)
            {
                // Passing lastRow ends the search with false.
                return false;
            }
            count = this.AdvanceRun(ref cursor, lastRow);
        }
        return false;
    }

    /// <summary>
    /// Copies the range as doubles into target starting at offset. Text and Error cells become
    /// zero through ClearArray. Logical/error codes become 0.0 and may set an error.
    /// </summary>
    internal void FillDoubles(ref CalcEngine.EvalState state, double[] target, int offset)
    {
        for (int count = this.GetRunLength2(ref state); count != 0; count = this.CountRemaining(ref state))
        {
            switch (state.Cursor.Kind)
            {
                case RunStore.RunKind.Number:
                    {
                        // Number runs are copied as a block of count doubles from the cursor index
                        // into target at offset.
                        ArrayUtil.CopyDoublesAt(this.numberStore.items, state.Cursor.Index, target, offset, count);
                        break;
                    }
                case RunStore.RunKind.Formula:
                    {
                        // Cells before the first pending one are copied in bulk by CopyNumbers.
                        // Later ones compute GetNumericValue with the state.
                        int pending = this.ScanRuns(ref state, count, true);
                        if (pending != 0)
                        {
                            Worksheet2.ResultSlot.CopyNumbers(this.resultSlotStore.items, state.Cursor.Index, target, offset, pending);
                        }
                        for (int j = pending; j < count; j++)
                        {
                            target[offset + j] = this.resultSlotStore.items[state.Cursor.Index + j].GetNumericValue(ref state);
                        }
                        break;
                    }
                default:
                    {
                        for (int k = 0; k < count; k++)
                        {
                            // The default branch takes logical/error codes, each through
                            // ReadCodeAsDouble.
                            RunStore.ReadCodeAsDouble(ref state, this.integerStore.items[state.Cursor.Index + k], ref target[offset + k]);
                        }
                        break;
                    }
                case RunStore.RunKind.Text:
                case RunStore.RunKind.Error:
                    {
                        state.ClearArray(target, offset, count);
                        break;
                    }
            }
            state.Cursor.Position += count;
            // offset moves with Position, so each row keeps its own element of target. For
            // example, offset 0 with runs of 3 and 2 rows fills elements 0 to 2, then 3 to 4.
            offset += count;
            if (state.Cursor.Position > state.RowEnd)
            {
                break;
            }
        }
    }

    /// <summary>
    /// The target is zeroed first, so every code reads as 0.0. A logical sets the Value error only
    /// when state.HasErrorState holds, and an error code sets its own error.
    /// </summary>
    private static void ReadCodeAsDouble(ref CalcEngine.EvalState state, int code, ref double value)
    {
        value = 0.0;
        if (RunStore.IsTrueOrFalse(code))
        {
            if (state.HasErrorState)
            {
                state.set_Error(SpreadsheetGear.ValueError.Value);
            }
        }
        else
        {
            state.set_Error(RunStore.ToValueError(code));
        }
    }

    /// <summary>
    /// Single-cell form of FillDoubles at the cursor. Formula cells use GetNumberOrZero instead of
    /// a pending scan.
    /// </summary>
    internal void FillSingleDouble(ref CalcEngine.EvalState state, double[] target, int offset)
    {
        switch (this.GetKind(ref state.Cursor))
        {
            case RunStore.RunKind.Number:
                {
                    target[offset] = this.numberStore.items[state.Cursor.Index];
                    return;
                }
            case RunStore.RunKind.Formula:
                {
                    target[offset] = this.resultSlotStore.items[state.Cursor.Index].GetNumberOrZero(ref state);
                    return;
                }
            default:
                {
                    RunStore.ReadCodeAsDouble(ref state, this.integerStore.items[state.Cursor.Index], ref target[offset]);
                    return;
                }
            case RunStore.RunKind.Text:
            case RunStore.RunKind.Error:
                {
                    state.ClearArray(target, offset, 1);
                    return;
                }
        }
    }

    /// <summary>
    /// Writes the range into values, one cell per row, starting at (row, column). The first cell of
    /// each run is located through values.GetIndex, and the run's cells are written at consecutive
    /// indices from there.
    /// </summary>
    internal void WriteValues(ref CalcEngine.EvalState state, FormulaNodes.ArrayResult values, int row, int column)
    {
        for (int count = this.GetRunLength2(ref state); count != 0; count = this.CountRemaining(ref state))
        {
            // Recomputed for each run because row advances by each run's count.
            int start = values.GetIndex(row, column);
            switch (state.Cursor.Kind)
            {
                default:
                    {
                        // Kinds without their own case, such as Error, fill count slots through
                        // state.FillSlots.
                        state.FillSlots(values, row, column, count);
                        break;
                    }
                case RunStore.RunKind.Number:
                    {
                        for (int j = 0; j < count; j++)
                        {
                            values.GetCell(start + j).SetNumber(this.numberStore.items[state.Cursor.Index + j]);
                        }
                        break;
                    }
                case RunStore.RunKind.Formula:
                    {
                        // Cells before the first pending one take their stored NumberValue. Later
                        // ones write themselves through WriteValueRaw.
                        int pending = this.ScanRuns(ref state, count, true);
                        for (int k = 0; k < pending; k++)
                        {
                            values.GetCell(start + k).SetNumber(this.resultSlotStore.items[state.Cursor.Index + k].NumberValue());
                        }
                        for (int l = pending; l < count; l++)
                        {
                            this.resultSlotStore.items[state.Cursor.Index + l].WriteValueRaw(ref state, values.GetCell(start + l));
                        }
                        break;
                    }
                case RunStore.RunKind.Text:
                    {
                        for (int m = 0; m < count; m++)
                        {
                            // The text slot applies itself to the target cell using the shared
                            // string table.
                            this.Rows()[this.integerStore.items[state.Cursor.Index + m]].ApplyTo(this.Sheet(), values.GetCell(start + m));
                        }
                        break;
                    }
                case RunStore.RunKind.Boolean:
                    {
                        for (int n = 0; n < count; n++)
                        {
                            // Boolean codes are passed raw to SetCode along with the state.
                            values.GetCell(start + n).SetCode(ref state, this.integerStore.items[state.Cursor.Index + n]);
                        }
                        break;
                    }
            }
            state.Cursor.Position += count;
            row += count;
            if (state.Cursor.Position > state.RowEnd)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Compares the value in writer with the cell under the cursor. The sign is negated for the
    /// plain kinds. found is false only for kinds with no value, such as Error.
    /// </summary>
    internal int ComputeDelta(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, out bool found)
    {
        found = true;
        switch (this.GetKind(ref state.Cursor))
        {
            default:
                found = false;
                return -writer.GetSignOfValue(ref state);
            case RunStore.RunKind.Number:
                return -writer.CompareDoubleRounded(ref state, ref this.numberStore.items[state.Cursor.Index]);
            case RunStore.RunKind.Formula:
                // The formula slot applies the comparer together with its own negation, so no sign
                // is flipped here.
                return this.resultSlotStore.items[state.Cursor.Index].ApplyComparerNegated(ref state, writer);
            case RunStore.RunKind.Text:
                // The text slot compares itself with writer through the shared string table,
                // without negation here.
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].CompareToCell(this.Sheet(), ref state, writer);
            case RunStore.RunKind.Boolean:
                return -writer.CompareErrorCode(ref state, this.integerStore.items[state.Cursor.Index]);
        }
    }

    /// <summary>
    /// Returns the row of the first text or formula cell matching text under the compare mode
    /// chosen by AnalyzePattern, or -1 if none matches. Formula runs are scanned without evaluation, so
    /// only cells from the first pending one onward are tested.
    /// </summary>
    internal int FindFirstMatch(ref CalcEngine.EvalState state, ref CharBuffer text)
    {
        CalculationSettings.CompareMode compareMode = 0;
        // AnalyzePattern takes text by reference and sets compareMode. The mode decides between a
        // key match and a pattern match below.
        CalculationSettings.AnalyzePattern(ref text, ref compareMode);
        for (int count = this.StartScan(ref state); count != 0; count = this.AdvanceScan(ref state))
        {
            switch (state.Cursor.Kind)
            {
                case RunStore.RunKind.Text:
                    {
                        SharedStringTable table = this.Sheet();
                        // Plain patterns use MatchesKey, and all others use MatchesRange with the
                        // compare mode.
                        if (CalculationSettings.IsPlainPattern(compareMode))
                        {
                            for (int i = 0; i < count; i++)
                            {
                                if (table.GetSlots()[this.integerStore.items[state.Cursor.Index + i]].MatchesKey(ref state, ref text, table))
                                {
                                    // The match is reported as a row: the run's start plus the
                                    // cell's offset.
                                    return state.Cursor.Position + i;
                                }
                            }
                            break;
                        }
                        for (int j = 0; j < count; j++)
                        {
                            if (table.GetSlots()[this.integerStore.items[state.Cursor.Index + j]].MatchesRange(table, ref state, ref text, compareMode))
                            {
                                return state.Cursor.Position + j;
                            }
                        }
                        break;
                    }
                case RunStore.RunKind.Formula:
                    {
                        for (int k = this.ScanRuns(ref state, count, false); k < count; k++)
                        {
                            if (this.resultSlotStore.items[state.Cursor.Index + k].MatchesCriteria(ref state, ref text, compareMode))
                            {
                                return state.Cursor.Position + k;
                            }
                        }
                        break;
                    }
            }
            // Number and Boolean runs fall through the switch untested and are passed over by
            // moving Position.
            state.Cursor.Position += count;
            if (state.Cursor.Position > state.RowEnd)
            {
                break;
            }
        }
        return -1;
    }
}
