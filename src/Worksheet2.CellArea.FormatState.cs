/*
 * Writes pending cell formats into a worksheet's layered format stores, walks the areas and cells
 * of a CellArea, and builds a combined view of the formatting across a range.
 * CellEnumerator.MoveNext is a state machine: for each area that Begin takes from areaWalker, it
 * flushes the pending font and cell into columnFormatMap, rowFormatMap with the workbook's
 * formatRanges, or columnCellFormats, depending on walkState, and then moves to the next span.
 * CellRangeEnumerator2 and CellRangeEnumerator step through the owner's areas, yielding single
 * cells, single rows or columns, or whole areas that can be split into row runs. FormatState reads
 * every cell of the range in Load and keeps the first cell's values, along with flags that are
 * cleared where later cells differ. CharacterSpan reads and splices a slice of a text cell's
 * shared string and moves its font runs to match.
 */
using System;
using System.Collections.Generic;

internal partial class Worksheet2
{
    internal partial class CellArea : System.Collections.IEnumerable, SpreadsheetGear.IPrintable, SpreadsheetGear.IRange, SpreadsheetGear.IHyperlinks
    {
        private partial struct CellEnumerator
        {
            /// <summary>
            /// Commits the pending font and cell for the span the enumerator is on, into the store
            /// chosen by walkState, and then moves to the next span and loads current for it. When
            /// an area runs out, Begin takes over and either starts the next area or sets current
            /// to null.
            /// </summary>
            internal void MoveNext()
            {
                Worksheet2 worksheet = owner.worksheet;
                if (format != null)
                {
                    // A pending font is put through the workbook style collection's Swap before it
                    // is set, and the cell is marked to apply its font. Clearing format makes sure
                    // it is applied only once, even if MoveNext runs again without a new font.
                    GetEditable().SetFont(worksheet.parentWorkbook.GetStyleCollection().Swap(format));
                    cell.SetApplyFont(true);
                    format = null;
                }
                if (cell != null)
                {
                    // What gets stored is whatever cells.Swap returns, which may be a
                    // different instance from the one edited above.
                    cell = cells.Swap(cell);
                }
                switch (walkState)
                {
                // Start is only reached for an area that is both IsFullRow and IsFullColumn. The
                // pending cell becomes columnFormatMap's default value, and the walk then moves to
                // Rows2 at the area's first column.
                default:
                {
                    if (cell != null)
                    {
                        worksheet.columnFormatMap.SetDefaultValue(cell);
                        cell = null;
                    }
                    walkState = CellWalkState.Rows2;
                    // current becomes the columnFormatMap entry of the column where Rows2 begins,
                    // so the caller can stage an edit for it.
                    current = owner.worksheet.columnFormatMap.method_1(column);
                    break;
                }
                case CellWalkState.Rows2:
                {
                    // A columnFormatMap run ends at NextBoundary(column) - 1, clipped to the area. Example:
                    // column 8, NextBoundary returning 30 and LastColumn 20 give num = min(29, 20) = 20.
                    int num = System.Math.Min(worksheet.columnFormatMap.NextBoundary(column) - 1, struct96_0.LastColumn());
                    // In range mode the first column of the area is written alone and the run stops
                    // one short of LastColumn, so both edges get their own step. Continuing with
                    // FirstColumn 5: 20 >= 20, so num = max(8, 19) = 19 and the next step starts
                    // at 20.
                    if (IsRangeMode() && num > column)
                    {
                        if (column <= struct96_0.FirstColumn())
                        {
                            num = column;
                        }
                        else if (num >= struct96_0.LastColumn())
                        {
                            num = System.Math.Max(column, struct96_0.LastColumn() - 1);
                        }
                    }
                    if (cell != null)
                    {
                        // Every column from column to num gets the same pending cell in
                        // columnFormatMap, which keeps a run shared instead of splitting it per
                        // column.
                        worksheet.columnFormatMap.SetRange(column, num, cell);
                        cell = null;
                    }
                    // column ends one past the written run; once it passes LastColumn the columns are
                    // done and column is rewound for the Columns2 or Cells2 pass.
                    column = num + 1;
                    if (column <= struct96_0.LastColumn())
                    {
                        // Loads the columnFormatMap entry of the next run's first column as
                        // current for the next step.
                        current = worksheet.columnFormatMap.method_1(column);
                        break;
                    }
                    column = struct96_0.FirstColumn();
                    // atEnd holds IsFullRow, so only areas spanning full rows go through the row
                    // pass. If LoadCurrent gives nothing to edit, the walk drops straight into
                    // Cells2.
                    if (atEnd)
                    {
                        walkState = CellWalkState.Columns2;
                        LoadCurrent();
                        if (current != null)
                        {
                            break;
                        }
                    }
                    walkState = CellWalkState.Cells2;
                    current = worksheet.GetCellAt(row, column);
                    break;
                }
                case CellWalkState.Columns2:
                {
                    // The row span runs up to one before rowFormatMap's next boundary. Example:
                    // row 3 with NextBoundary returning 10 gives num 9, before the range-mode clip
                    // below.
                    int num = worksheet.rowFormatMap.NextBoundary(row) - 1;
                    if (IsRangeMode() && num > row)
                    {
                        if (row <= struct96_0.Top())
                        {
                            num = row;
                        }
                        else if (num >= struct96_0.Bottom())
                        {
                            num = System.Math.Max(row, struct96_0.Bottom() - 1);
                        }
                    }
                    // With no pending cell the existing rowFormatMap entry is used, so the row
                    // span is still handed to the workbook-level store.
                    if (cell == null)
                    {
                        cell = worksheet.rowFormatMap.method_1(row);
                    }
                    if (cell != null)
                    {
                        // When worksheet.IsEntirelyOwnedBy(cell) is true, the span is not recorded
                        // in the workbook-level formatRanges, although cell is still cleared.
                        if (!worksheet.IsEntirelyOwnedBy(cell))
                        {
                            owner.worksheet.parentWorkbook.formatRanges.SetRange(row, num, cell);
                        }
                        cell = null;
                    }
                    // row moves one past the span. While it is still within Bottom, LoadCurrent
                    // prepares the next row span.
                    row = num + 1;
                    if (row <= struct96_0.Bottom())
                    {
                        LoadCurrent();
                        if (current != null)
                        {
                            break;
                        }
                    }
                    // When the rows are done or LoadCurrent gives nothing, row goes back to Top
                    // and the per-cell pass starts at the column the Rows2 pass left in place.
                    walkState = CellWalkState.Cells2;
                    row = struct96_0.Top();
                    current = worksheet.GetCellAt(row, column);
                    SkipToCell();
                    break;
                }
                case CellWalkState.Cells2:
                {
                    int first;
                    int last;
                    CellFormat2 inheritedCell;
                    CellFormat2 storedCell = null;
                    // The inherited format comes from the row store, then from the
                    // workbook-level store for IsFullRow areas, then from the column entry. Each
                    // source whose run ends sooner shortens num, so one span never crosses a
                    // change in any of them.
                    worksheet.rowFormatMap.TryGetRange(row, out first, out last, out inheritedCell);
                    // Example: row 4 with a rowFormatMap run ending at 12 and Bottom 8 gives num
                    // 8. A column-store run ending at 6 would then bring it down to 6.
                    int num = System.Math.Min(last, struct96_0.Bottom());
                    // Column-level storage exists only for columns below columnCellFormats.Length; beyond it
                    // storedCell stays null.
                    if (column < worksheet.columnCellFormats.Length)
                    {
                        worksheet.columnCellFormats[column].TryGetRange(row, out first, out last, out storedCell);
                        if (last < num)
                        {
                            num = last;
                        }
                    }
                    if (atEnd)
                    {
                        // For IsFullRow areas, the workbook-level formatRanges entry replaces the
                        // row-store entry as inheritedCell, because Columns2 has just written the
                        // row spans there.
                        owner.worksheet.parentWorkbook.formatRanges.TryGetRange(row, out first, out last, out inheritedCell);
                        if (last < num)
                        {
                            num = last;
                        }
                    }
                    if (inheritedCell == null)
                    {
                        // When neither row-level store has an entry, the column's own
                        // columnFormatMap entry is what the cell inherits.
                        inheritedCell = worksheet.columnFormatMap.method_1(column);
                    }
                    if (IsRangeMode() && num > row)
                    {
                        if (row <= struct96_0.Top())
                        {
                            num = row;
                        }
                        else if (num >= struct96_0.Bottom())
                        {
                            num = System.Math.Max(row, struct96_0.Bottom() - 1);
                        }
                    }
                    // A pending cell equal to the inherited one is not written. If the column store
                    // already holds an entry there, ApplyRange is applied to the span instead.
                    if (cell != null)
                    {
                        if (cell != inheritedCell)
                        {
                            // EnsureColumn makes sure column has an entry in columnCellFormats
                            // before SetRange indexes it, because the array can be shorter than
                            // the column number.
                            worksheet.EnsureColumn(column);
                            worksheet.columnCellFormats[column].SetRange(row, num, cell);
                            changed = true;
                        }
                        else if (storedCell != null)
                        {
                            // Here the pending cell matches what the cell would inherit, so
                            // nothing new is stored and ApplyRange is applied over the span of the
                            // existing column entry.
                            worksheet.columnCellFormats[column].ApplyRange(row, num);
                            changed = true;
                        }
                        cell = null;
                    }
                    else if (storedCell == inheritedCell)
                    {
                        // With no pending cell, a stored entry that is the same object as the
                        // inherited one also goes through ApplyRange. changed records that this column
                        // was touched, which blocks the skip below.
                        worksheet.columnCellFormats[column].ApplyRange(row, num);
                        changed = true;
                    }
                    // row moves one past the span just handled. While it is within Bottom, the
                    // next cell of the same column is loaded and SkipToCell runs before the caller
                    // sees it.
                    row = num + 1;
                    if (row <= struct96_0.Bottom())
                    {
                        current = worksheet.GetCellAt(row, column);
                        SkipToCell();
                        break;
                    }
                    // num2 is the next column; the pre-increment also moves column itself.
                    int num2 = ++column;
                    if (num2 <= struct96_0.LastColumn())
                    {
                        // If the finished column changed nothing, has no column store and shares its
                        // columnFormatMap entry with the next column, the walk jumps to NextBoundary(column),
                        // which Rows2 treats as one past the run. Example: column 10 and NextBoundary
                        // returning 50 skip columns 10 to 49, so the next column is 50.
                        if (!changed && column - 1 >= worksheet.columnCellFormats.Length && worksheet.columnFormatMap.method_1(column - 1) == worksheet.columnFormatMap.method_1(column))
                        {
                            num2 = worksheet.columnFormatMap.NextBoundary(column);
                            // In range mode no jump happens while column is within the first two columns
                            // of the area, and a jump is capped at LastColumn - 1, so the last two
                            // columns are still visited. Example: FirstColumn 0, LastColumn 100 and
                            // NextBoundary returning 120 give column 99.
                            if (IsRangeMode())
                            {
                                if (column <= struct96_0.FirstColumn() + 1)
                                {
                                    num2 = column;
                                }
                                else if (num2 >= struct96_0.LastColumn() - 1)
                                {
                                    num2 = System.Math.Max(column, struct96_0.LastColumn() - 1);
                                }
                            }
                            column = num2;
                        }
                        // Without range mode the jump can go past LastColumn, which ends the area
                        // the same way as finishing the last column.
                        if (num2 <= struct96_0.LastColumn())
                        {
                            // changed is reset for each new column, so the skip test above only
                            // reflects edits made in the column that just finished.
                            changed = false;
                            row = struct96_0.Top();
                            current = worksheet.GetCellAt(row, column);
                            SkipToCell();
                            break;
                        }
                    }
                    // This runs only after every column of an IsFullRow area is done, so the Cells2
                    // reads of the workbook-level store above happen before CopyRangeFrom and
                    // Clear run on it.
                    if (atEnd)
                    {
                        // The row spans collected in the workbook-level formatRanges for this area
                        // are copied back into rowFormatMap over Top to Bottom. The shared store
                        // is then emptied so the next area starts clean.
                        worksheet.rowFormatMap.CopyRangeFrom(ref worksheet.parentWorkbook.formatRanges, struct96_0.Top(), struct96_0.Bottom(), struct96_0.Top(), struct96_0.Bottom());
                        worksheet.parentWorkbook.formatRanges.Clear();
                    }
                    // The area is finished. Begin either loads the next area or sets current to
                    // null.
                    Begin();
                    break;
                }
                }
            }

            /// <summary>
            /// Starts the next area from areaWalker. IsFullRow and IsFullColumn together start at
            /// Start, IsFullColumn alone at Rows2, IsFullRow alone at Columns2, neither at Cells2.
            /// row and column are set before any state reads them.
            /// </summary>
            private void Begin()
            {
                // TryMoveNext writes the next area into struct96_0. atEnd and shrinking then
                // decide which state the walk begins in.
                if (areaWalker.TryMoveNext(out struct96_0))
                {
                    atEnd = struct96_0.IsFullRow();
                    shrinking = struct96_0.IsFullColumn();
                    row = struct96_0.Top();
                    column = struct96_0.FirstColumn();
                    if (shrinking)
                    {
                        if (atEnd)
                        {
                            walkState = CellWalkState.Start;
                            // In the Start state, the item offered for editing is
                            // columnFormatMap's default value.
                            current = owner.worksheet.columnFormatMap.DefaultValue();
                        }
                        else
                        {
                            walkState = CellWalkState.Rows2;
                            current = owner.worksheet.columnFormatMap.method_1(column);
                        }
                    }
                    else
                    {
                        if (atEnd)
                        {
                            walkState = CellWalkState.Columns2;
                            LoadCurrent();
                            if (current != null)
                            {
                                return;
                            }
                        }
                        walkState = CellWalkState.Cells2;
                        current = owner.worksheet.GetCellAt(row, column);
                        SkipToCell();
                    }
                }
                else
                {
                    // With no area left, current is null, which is what the walk leaves behind
                    // once it is done.
                    current = null;
                }
            }

            /// <summary>
            /// The walk states, listed in the order an area that is both IsFullRow and IsFullColumn
            /// goes through them. Other areas join the sequence later.
            /// </summary>
            internal enum CellWalkState
            {
                Start = 0,
                Rows2 = 1,
                Columns2 = 2,
                Cells2 = 3
            }
        }

        /// <summary>
        /// Yields one CellArea per item across all areas of source. For Primary it gives one
        /// single-column area per column, for Secondary one single-row area per row, and otherwise
        /// one single cell per position. In this class, row holds the column index, stepped from
        /// FirstColumn to LastColumn, and column holds the row index, stepped from Top to Bottom.
        /// </summary>
        private sealed class CellRangeEnumerator2 : System.Collections.IEnumerator
        {
            /// <summary>
            /// Column index of the current item, compared against FirstColumn and LastColumn.
            /// </summary>
            private int row;
            /// <summary>
            /// CellArea built for the current item, kept until the next MoveNext clears it.
            /// </summary>
            private CellArea current;
            private int areaIndex;
            private CellArea source;
            private CellRange struct96_0;
            /// <summary>
            /// Row index of the current item, compared against Top and Bottom.
            /// </summary>
            private int column;
            /// <summary>
            /// True only between a successful MoveNext and the next failing one. Current throws
            /// while it is false.
            /// </summary>
            private bool hasCurrent;

            public object Current
            {
                get
                {
                    // The CellArea is built the first time Current is read after a move and then
                    // returned again, so repeated reads give the same object.
                    if (hasCurrent)
                    {
                        if (current != null)
                        {
                            return current;
                        }
                        if (source.GetRangeFlags() == RangeKind.Primary)
                        {
                            // A Primary item covers Top to Bottom of the area in a single column,
                            // the one held in row.
                            return current = new CellArea(source.worksheet, new CellRange(struct96_0.Top(), row, struct96_0.Bottom(), row), RangeKind.Primary);
                        }
                        if (source.GetRangeFlags() == RangeKind.Secondary)
                        {
                            // A Secondary item covers FirstColumn to LastColumn in the single row
                            // held in column.
                            return current = new CellArea(source.worksheet, new CellRange(column, struct96_0.FirstColumn(), column, struct96_0.LastColumn()), RangeKind.Secondary);
                        }
                        return current = new CellArea(source.worksheet, column, row);
                    }
                    throw new System.InvalidOperationException();
                }
            }

            /// <summary>
            /// Clears the cached item and moves on. Within an area the default case goes left to
            /// right and then down. Example: rows 2–3 and columns 5–6 yield (2,5), (2,6), (3,5),
            /// (3,6). When an area is used up, the next one is loaded.
            /// </summary>
            public bool MoveNext()
            {
                current = null;
                RangeKind flag = source.GetRangeFlags();
                switch (flag)
                {
                    case RangeKind.Secondary:
                        if (column < struct96_0.Bottom())
                        {
                            column++;
                            hasCurrent = true;
                            return true;
                        }
                        break;
                    case RangeKind.Primary:
                    {
                        if (row < struct96_0.LastColumn())
                        {
                            row++;
                            hasCurrent = true;
                            return true;
                        }
                        break;
                    }
                    default:
                        if (row < struct96_0.LastColumn())
                        {
                            row++;
                            hasCurrent = true;
                            return true;
                        }
                        if (column < struct96_0.Bottom())
                        {
                            row = struct96_0.FirstColumn();
                            column++;
                            hasCurrent = true;
                            return true;
                        }
                        break;
                }
                // Moving into a new area puts both positions at its top-left corner, and that
                // corner is the first item returned from the area.
                if (areaIndex + 1 < source.GetAreaCount())
                {
                    this.struct96_0 = source.GetArea(++areaIndex);
                    column = struct96_0.Top();
                    row = struct96_0.FirstColumn();
                    hasCurrent = true;
                    return true;
                }
                // With no area left, hasCurrent turns false, so later reads of Current throw.
                hasCurrent = false;
                return false;
            }

            /// <summary>
            /// Sets both positions to the current area's last cell so that no branch of the switch
            /// can advance. The next MoveNext then falls through to loading area 0, since areaIndex
            /// is -1.
            /// </summary>
            public void Reset()
            {
                hasCurrent = false;
                areaIndex = -1;
                column = struct96_0.Bottom();
                row = struct96_0.LastColumn();
            }

            internal CellRangeEnumerator2(CellArea range)
            {
                source = range;
                // areaIndex starts at -1, so the first area loaded in MoveNext is area 0.
                areaIndex = -1;
            }
        }

        /// <summary>
        /// Steps through the areas of owner forward or backward. While wrapAround is on, each area
        /// is split into row runs found by the worksheet's TryFindNextRowRun searches, and each run
        /// is yielded as a range across the area's full column width. In this struct, rowIndex is
        /// the area index, and columnStart and columnEnd hold the row bounds of the last run.
        /// </summary>
        private struct CellRangeEnumerator
        {
            /// <summary>
            /// Set once in the constructor. It turns on splitting into row runs only while the
            /// worksheet has a recalc pending and the caller did not pass ignorePending.
            /// </summary>
            private bool wrapAround;
            private int rowIndex;
            private CellRange struct96_0;
            private int columnStart;
            private int columnEnd;
            private CellArea owner;
            /// <summary>
            /// When true, running off either end starts again from the beginning in the same
            /// direction, instead of failing.
            /// </summary>
            internal bool Looping;
            /// <summary>
            /// Set by StartFromEnd. It makes ResetPosition go back to the end, for backward walks.
            /// </summary>
            private bool started;
            /// <summary>
            /// Records that TryMoveNext has returned at least one area, which stops the whole-range
            /// fallback from firing more than once.
            /// </summary>
            private bool hasArea;

            [System.Runtime.CompilerServices.SpecialName]
            internal int RowIndex()
            {
                return rowIndex;
            }

            /// <summary>
            /// Sets rowIndex to GetAreaCount so the first TryMovePrevious yields the last area;
            /// started makes ResetPosition return here too.
            /// </summary>
            internal void StartFromEnd()
            {
                started = true;
                rowIndex = owner.GetAreaCount();
            }

            internal CellRangeEnumerator(CellArea range)
                : this(range, false)
            {
            }

            internal CellRangeEnumerator(CellArea range, bool ignorePending)
            {
                owner = range;
                wrapAround = range.worksheet.IsRecalcPending && !ignorePending;
                rowIndex = -1;
                struct96_0 = default(CellRange);
                columnEnd = (columnStart = 0);
                Looping = false;
                hasArea = (started = false);
            }

            private void ResetPosition()
            {
                // Puts the area index before the first area for forward walks, or past the last
                // area for backward ones, so a restart moves in the same direction as before.
                rowIndex = ((!started) ? (-1) : owner.GetAreaCount());
                struct96_0 = default(CellRange);
                columnEnd = (columnStart = 0);
            }

            private bool TryMergeForward(int start, int end, ref int first, ref int last)
            {
                return owner.worksheet.TryFindNextRowRunForward(start, end, ref first, ref last);
            }

            internal bool TryMoveNext(out CellRange area)
            {
                while (true)
                {
                    // While splitting, the search for the next run starts one row below the
                    // previous run and goes to the area's Bottom. A run that is found is returned
                    // as a range spanning FirstColumn to LastColumn.
                    if (wrapAround && columnEnd < struct96_0.Bottom())
                    {
                        if (TryMergeForward(columnEnd + 1, struct96_0.Bottom(), ref columnStart, ref columnEnd))
                        {
                            area = new CellRange(columnStart, struct96_0.FirstColumn(), columnEnd, struct96_0.LastColumn());
                            hasArea = true;
                            return true;
                        }
                        continue;
                    }
                    if (rowIndex + 1 >= owner.GetAreaCount())
                    {
                        break;
                    }
                    struct96_0 = owner.GetArea(++rowIndex);
                    if (!wrapAround)
                    {
                        area = struct96_0;
                        hasArea = true;
                        return true;
                    }
                    // Setting both bounds to Top - 1 makes the first forward search of the new
                    // area begin at its Top row.
                    columnEnd = (columnStart = struct96_0.Top() - 1);
                }
                // If the walk ends before any area was returned (for example, splitting found no
                // runs), owner's own struct96_0 is returned once as a whole. hasArea then blocks
                // this branch on later calls.
                if (!hasArea)
                {
                    struct96_0 = owner.struct96_0;
                    rowIndex = 0;
                    columnStart = struct96_0.Top();
                    columnEnd = struct96_0.Bottom();
                    hasArea = true;
                    area = struct96_0;
                    return true;
                }
                // Looping is turned off during the recursive call, so a second run off the end
                // returns false instead of recursing again. It is turned back on afterwards.
                if (Looping)
                {
                    ResetPosition();
                    Looping = false;
                    bool result = TryMoveNext(out area);
                    Looping = true;
                    return result;
                }
                area = default(CellRange);
                return false;
            }

            private bool TryMergeBackward(int start, int end, ref int first, ref int last)
            {
                return owner.worksheet.TryFindNextRowRun(start, end, ref first, ref last);
            }

            internal bool TryMovePrevious(out CellRange area)
            {
                while (true)
                {
                    // The backward search starts one row above the previous run and goes down to
                    // the area's Top, keeping the runs in descending order.
                    if (wrapAround && columnStart > struct96_0.Top())
                    {
                        if (TryMergeBackward(columnStart - 1, struct96_0.Top(), ref columnStart, ref columnEnd))
                        {
                            area = new CellRange(columnStart, struct96_0.FirstColumn(), columnEnd, struct96_0.LastColumn());
                            return true;
                        }
                        continue;
                    }
                    // The backward walk counts rowIndex down from the GetAreaCount set by
                    // StartFromEnd and stops at 0; there is no whole-range fallback here.
                    if (rowIndex == 0)
                    {
                        break;
                    }
                    struct96_0 = owner.GetArea(--rowIndex);
                    if (!wrapAround)
                    {
                        area = struct96_0;
                        return true;
                    }
                    // Setting both bounds to Bottom + 1 makes the first backward search of the new
                    // area begin at its Bottom row.
                    columnEnd = (columnStart = struct96_0.Bottom() + 1);
                }
                if (Looping)
                {
                    ResetPosition();
                    Looping = false;
                    bool result = TryMovePrevious(out area);
                    Looping = true;
                    return result;
                }
                area = default(CellRange);
                return false;
            }
        }

        private sealed partial class FormatState
        {
            /// <summary>
            /// Each accessor below returns a value taken from the first cell Load applies, and each
            /// Is…Defined accessor returns a flag that stays true only while every later cell has
            /// the same value. For example, GetAddIndent returns isBold and IsAddIndentDefined
            /// returns isItalic. The values keep the first cell's setting even after a flag is
            /// cleared.
            /// </summary>
            private bool isBold;
            private bool isItalic;
            private BorderCollection borders;
            private FontFormat font;
            private bool isUnderlined;
            private bool isLocked;
            /// <summary>
            /// False at the start of each Load. ApplyCell seeds all values on its first call and
            /// sets it to true.
            /// </summary>
            private bool isInitialized;
            private bool isHidden;
            private bool isShrunk;
            private bool isMerged;
            private bool isStyled;
            private SpreadsheetGear.HAlign horizontalAlignment;
            private bool isIndented;
            private byte indentLevel;
            private bool isRotated;
            private InteriorFormat interior;
            private bool hasFormula;
            private bool hasNumberFormat;
            /// <summary>
            /// The worksheet's LastModifiedStamp as of the last Load. It is compared in IsStale.
            /// </summary>
            private long version;
            /// <summary>
            /// A new object for each Load, written as a tag on every CellFormat2 that is applied. A
            /// format shared by many cells is therefore merged only once per load.
            /// </summary>
            private object stamp;
            private NumberFormat2 numberFormat;
            private bool hasCustomFormat;
            /// <summary>
            /// The number-format string, built lazily from numberFormat. Null means it must be
            /// built again.
            /// </summary>
            private string displayText;
            private int decimals;
            private bool isPrefixed;
            private char prefixCharacter;
            private bool hasPrefixCharacter;
            private readonly CellArea range;
            private bool wrapText;
            private bool hasWrapText;
            private ItemEta cellStyle;
            private bool hasCellStyle;
            private SpreadsheetGear.VAlign verticalAlignment;
            private bool hasVerticalAlignment;
            private bool isShrinkToFit;
            private bool hasShrinkToFit;

            internal FormatState(CellArea range)
            {
                this.range = range;
            }

            /// <summary>
            /// Gives back the JustifyLastLine value of the first cell applied.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal bool GetAddIndent()
            {
                EnsureLoaded();
                return isBold;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsAddIndentDefined()
            {
                EnsureLoaded();
                return isItalic;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal SpreadsheetGear.IWorkbookSet WorkbookSet3()
            {
                return range.GetWorkbookData();
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal BorderCollection Borders2()
            {
                // Created on first use and bound to the range. Load does not reset or refill it.
                if (borders == null)
                {
                    borders = new BorderCollection(this.range);
                }
                return borders;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal SpreadsheetGear.IFont GetFont()
            {
                // Made on demand here or by the first ApplyCell, and shared by both. Load fills it
                // through LoadFrom and ReconcileWith.
                if (font == null)
                {
                    font = new FontFormat(range.worksheet.parentWorkbook, this);
                }
                return font;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool GetFormulaHidden()
            {
                EnsureLoaded();
                return isUnderlined;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsFormulaHiddenDefined()
            {
                EnsureLoaded();
                return isLocked;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool GetHasArray()
            {
                EnsureLoaded();
                return isHidden;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsHasArrayDefined()
            {
                EnsureLoaded();
                return isShrunk;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsMerged()
            {
                EnsureLoaded();
                return isMerged;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsHasFormulaDefined()
            {
                EnsureLoaded();
                return isStyled;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal SpreadsheetGear.HAlign GetHorizontalAlignment()
            {
                EnsureLoaded();
                return horizontalAlignment;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsHorizontalAlignmentDefined()
            {
                EnsureLoaded();
                return isIndented;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal int GetIndentLevel()
            {
                EnsureLoaded();
                return indentLevel;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsRotated()
            {
                EnsureLoaded();
                return isRotated;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal SpreadsheetGear.IInterior GetInterior()
            {
                if (interior == null)
                {
                    // Made on demand here or by the first ApplyCell, which seeds it from that cell
                    // and reconciles it with later ones.
                    interior = new InteriorFormat(range.worksheet.parentWorkbook, this);
                }
                return interior;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsStale()
            {
                // True when version equals the worksheet's current LastModifiedStamp. EnsureLoaded
                // calls Load only when this is false.
                return version == range.worksheet.LastModifiedStamp();
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool GetLocked()
            {
                EnsureLoaded();
                return hasFormula;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsLockedDefined()
            {
                EnsureLoaded();
                return hasNumberFormat;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal string GetNumberFormat()
            {
                EnsureLoaded();
                // displayText is cleared whenever a Load seeds from its first cell, so it is
                // rebuilt from that load's numberFormat. It is built in the worksheet's shared
                // workbookSet buffer and kept as a string.
                if (displayText == null)
                {
                    WorkbookContext context = range.worksheet.workbookSet;
                    context.scratchBuffer.method_16(0);
                    numberFormat.AppendSections(ref context.scratchBuffer, false);
                    displayText = context.scratchBuffer.ToString();
                }
                return displayText;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal NumberFormat2 GetNumberFormatObject()
            {
                EnsureLoaded();
                return numberFormat;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsNumberFormatDefined()
            {
                EnsureLoaded();
                return hasCustomFormat;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal int GetOrientation()
            {
                EnsureLoaded();
                return decimals;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsOrientationDefined()
            {
                EnsureLoaded();
                return isPrefixed;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal char GetPrefixCharacter()
            {
                EnsureLoaded();
                return prefixCharacter;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsPrefixCharacterDefined()
            {
                EnsureLoaded();
                return hasPrefixCharacter;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal CellArea Range3()
            {
                return range;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool GetShrinkToFit()
            {
                EnsureLoaded();
                return wrapText;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsShrinkToFitDefined()
            {
                EnsureLoaded();
                return hasWrapText;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal ItemEta GetStyle()
            {
                EnsureLoaded();
                return cellStyle;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsStyleDefined()
            {
                EnsureLoaded();
                return hasCellStyle;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal SpreadsheetGear.VAlign GetVerticalAlignment()
            {
                EnsureLoaded();
                return verticalAlignment;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsVerticalAlignmentDefined()
            {
                EnsureLoaded();
                return hasVerticalAlignment;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool GetWrapText()
            {
                EnsureLoaded();
                return isShrinkToFit;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal bool IsWrapTextDefined()
            {
                EnsureLoaded();
                return hasShrinkToFit;
            }

            /// <summary>
            /// Every value accessor calls this first, so the combined state is rebuilt only after
            /// the worksheet's LastModifiedStamp moves away from version.
            /// </summary>
            internal void EnsureLoaded()
            {
                if (!IsStale())
                {
                    Load();
                }
            }

            /// <summary>
            /// Merges one cell format into the state. The first cell seeds each value and sets each
            /// flag to true. A later cell clears the flag of any value it differs on. Example: a
            /// first cell with indent 2 and a later one with indent 0 leave indentLevel at 2 and
            /// isRotated false.
            /// </summary>
            private void ApplyCell(CellFormat2 cell, RunStore.RunKind kind)
            {
                // A format already tagged with this load's stamp was merged earlier. Merging it
                // again would change nothing, so it is skipped.
                if (cell.Tag() == stamp)
                {
                    return;
                }
                cell.SetTag(stamp);
                Workbook2 workbook = range.worksheet.parentWorkbook;
                char c = '\0';
                // An apostrophe counts as the prefix character only when the format has
                // QuotePrefixFlag and the cell actually holds text. Otherwise '\0' is used for
                // comparison.
                if (cell.QuotePrefixFlag() && kind == RunStore.RunKind.Text)
                {
                    c = '\'';
                }
                if (isInitialized)
                {
                    if (isBold != cell.JustifyLastLine())
                    {
                        isItalic = false;
                    }
                    if (isUnderlined != cell.Hidden())
                    {
                        isLocked = false;
                    }
                    if (horizontalAlignment != cell.HorizontalAlignment())
                    {
                        isIndented = false;
                    }
                    if (indentLevel != cell.Indent())
                    {
                        isRotated = false;
                    }
                    if (hasFormula != cell.Locked())
                    {
                        hasNumberFormat = false;
                    }
                    if (numberFormat != cell.NumberFormat())
                    {
                        hasCustomFormat = false;
                    }
                    if (decimals != cell.TextRotation())
                    {
                        isPrefixed = false;
                    }
                    if (prefixCharacter != c)
                    {
                        hasPrefixCharacter = false;
                    }
                    if (wrapText != cell.ShrinkToFit())
                    {
                        hasWrapText = false;
                    }
                    if (cellStyle != cell.GetKey())
                    {
                        hasCellStyle = false;
                    }
                    if (verticalAlignment != cell.VerticalAlignment())
                    {
                        hasVerticalAlignment = false;
                    }
                    if (isShrinkToFit != cell.WrapText())
                    {
                        hasShrinkToFit = false;
                    }
                    // font and interior were created by the call that seeded the state, so later
                    // cells reconcile with them in place.
                    font.ReconcileWith(cell.Font());
                    interior.ReconcileWith(cell);
                    return;
                }
                isBold = cell.JustifyLastLine();
                isItalic = true;
                isUnderlined = cell.Hidden();
                isLocked = true;
                horizontalAlignment = cell.HorizontalAlignment();
                isIndented = true;
                // The indent is stored narrowed to a byte, and the comparison above is made
                // against that stored byte.
                indentLevel = (byte)cell.Indent();
                isRotated = true;
                hasFormula = cell.Locked();
                hasNumberFormat = true;
                numberFormat = cell.NumberFormat();
                // Clearing displayText makes GetNumberFormat rebuild the string from the
                // numberFormat just seeded.
                displayText = null;
                hasCustomFormat = true;
                decimals = cell.TextRotation();
                isPrefixed = true;
                prefixCharacter = c;
                hasPrefixCharacter = true;
                wrapText = cell.ShrinkToFit();
                hasWrapText = true;
                cellStyle = cell.GetKey();
                hasCellStyle = true;
                verticalAlignment = cell.VerticalAlignment();
                hasVerticalAlignment = true;
                isShrinkToFit = cell.WrapText();
                hasShrinkToFit = true;
                if (font == null)
                {
                    font = new FontFormat(workbook, this);
                }
                font.LoadFrom(cell.Font());
                if (interior == null)
                {
                    interior = new InteriorFormat(workbook, this);
                }
                interior.LoadFrom(cell);
                isInitialized = true;
            }

            /// <summary>
            /// Rebuilds the combined state by visiting the cells of every area, column by column
            /// and top to bottom. Each cell's format is merged through ApplyCell. The run store
            /// kind at each position also tracks formula status and text font runs. Rows and
            /// columns past the stored data are skipped in jumps instead of one at a time.
            /// </summary>
            private void Load()
            {
                Worksheet2 worksheet = range.worksheet;
                worksheet.BeginAccess();
                // A new stamp makes every tag left by the previous load stale, so each format is
                // merged again.
                stamp = new object();
                worksheet.parentWorkbook.method_70();
                // isInitialized is cleared so the first ApplyCell seeds the state again. The
                // formula flags isStyled and isShrunk start out true and can only be cleared.
                isInitialized = false;
                isStyled = true;
                isShrunk = true;
                int areaCount = range.GetAreaCount();
                CellRange area;
                RunStore[] stores = worksheet.columnStores;
                RunStore store = null;
                // The highest column that has either a run store or column cell format storage.
                // Example: 10 run stores and 4 column entries give 9.
                int lastStoredColumn = System.Math.Max(stores.Length, worksheet.columnCellFormats.Length) - 1;
                bool reachedEnd = false;
                RunStore.RunCursor cursor = default(RunStore.RunCursor);
                for (int i = 0; i < areaCount; i++)
                {
                    // Area 0 comes from range.struct96_0 and the rest from GetAreaArray.
                    area = ((i == 0) ? range.struct96_0 : range.GetAreaArray()[i]);
                    int column = area.FirstColumn();
                    int lastRow;
                    while (true)
                    {
                        lastRow = -1;
                        // Columns with no run store keep lastRow at -1, so every row in them is
                        // treated as past the stored data.
                        if (column < stores.Length)
                        {
                            store = stores[column];
                            lastRow = store.Length() - 1;
                            if (lastRow > area.Bottom())
                            {
                                lastRow = area.Bottom();
                            }
                        }
                        int row = area.Top();
                        while (row <= area.Bottom())
                        {
                            CellFormat2 cell = worksheet.GetCellAt(row, column);
                            CharBuffer.TextRun[] runs = null;
                            RunStore.RunKind kind = RunStore.RunKind.Error;
                            if (row <= lastRow)
                            {
                                // The cursor is placed at row in this column's store, and kind is
                                // the kind of value stored there.
                                RunStore.RunKind currentKind = (kind = cursor.WithPosition(store, row).GetKind(ref cursor));
                                switch (currentKind)
                                {
                                    case RunStore.RunKind.Formula:
                                    {
                                        FormulaNodes.FormulaNode node = store.resultSlotStore.items[cursor.Index].GetNode(worksheet.GetWorkbookSet());
                                        // isMerged records whether the first cell was a formula,
                                        // and isHidden records whether its node IsReference. A
                                        // later cell that disagrees clears isStyled or isShrunk.
                                        if (isInitialized)
                                        {
                                            if (node.IsReference() != isHidden)
                                            {
                                                isShrunk = false;
                                            }
                                            if (!isMerged)
                                            {
                                                isStyled = false;
                                            }
                                        }
                                        else
                                        {
                                            isHidden = node.IsReference();
                                            isMerged = true;
                                        }
                                        break;
                                    }
                                    case RunStore.RunKind.Text:
                                    {
                                        SharedStringTable strings = worksheet.SharedStrings;
                                        int num6 = store.integerStore[cursor.Index];
                                        // For a text cell, the shared string's runs are collected
                                        // so their fonts can be merged after the cell format.
                                        runs = strings.GetSlots()[num6].GetRuns(strings, num6);
                                        break;
                                    }
                                    case RunStore.RunKind.Error:
                                        // An Error kind, like a row beyond lastRow, marks that the
                                        // scan has reached past the stored values.
                                        reachedEnd = true;
                                        break;
                                }
                            }
                            else
                            {
                                reachedEnd = true;
                            }
                            // A non-formula cell counts as a non-reference, non-formula value. It
                            // clears isShrunk or isStyled if the first cell was a reference or a
                            // formula.
                            if (kind != RunStore.RunKind.Formula)
                            {
                                if (isInitialized)
                                {
                                    if (isHidden)
                                    {
                                        isShrunk = false;
                                    }
                                    if (isMerged)
                                    {
                                        isStyled = false;
                                    }
                                }
                                else
                                {
                                    isMerged = false;
                                    isHidden = false;
                                }
                            }
                            // The state before ApplyCell decides how the runs are merged. Runs of
                            // the very first cell at position 0 or below reload the font it just
                            // seeded from. All other runs are reconciled with it.
                            bool wasInitialized = isInitialized;
                            ApplyCell(cell, kind);
                            if (runs != null)
                            {
                                for (int j = 0; j < runs.Length; j++)
                                {
                                    if (!wasInitialized && runs[j].Position() <= 0)
                                    {
                                        font.LoadFrom(runs[j].Font());
                                    }
                                    else
                                    {
                                        font.ReconcileWith(runs[j].Font());
                                    }
                                }
                            }
                            // After the stored data, row is handed by reference to
                            // worksheet.FindNearestBoundary, which sets where the scan of this
                            // column continues instead of stepping by one.
                            if (row >= lastRow && reachedEnd)
                            {
                                worksheet.FindNearestBoundary(ref row, column);
                            }
                            else
                            {
                                row++;
                            }
                        }
                        if (column != area.LastColumn())
                        {
                            // Past the last stored column, columns are skipped to one past the end
                            // of their columnFormatMap run; if that passes LastColumn the area is
                            // finished.
                            if (column > lastStoredColumn && reachedEnd)
                            {
                                worksheet.columnFormatMap.TryGetRange(column, out int _, out var last, out var _);
                                if ((column = last + 1) > area.LastColumn())
                                {
                                    break;
                                }
                                continue;
                            }
                            column++;
                            continue;
                        }
                        break;
                    }
                    // version is updated after each area, so after the loop it holds the stamp
                    // seen at the end of the load.
                    version = worksheet.LastModifiedStamp();
                }
            }

            internal sealed partial class CharacterSpan : SpreadsheetGear.ICharacters
            {
                /// <summary>
                /// CharacterSpan covers up to length characters from start in a text cell's shared
                /// string. fontFormat is bound to this span, not to the whole cell.
                /// </summary>
                private readonly CellArea range;
                private readonly FontFormat fontFormat;
                private readonly int start;
                private readonly int length;
                /// <summary>
                /// The version this span last saw.
                /// </summary>
                private long lastVersion;

                public SpreadsheetGear.IWorkbookSet WorkbookSet
                {
                    get
                    {
                        return range.GetWorkbookData();
                    }
                }

                public int Count
                {
                    get
                    {
                        // Invalidate runs first on every read and write of the span.
                        Invalidate();
                        if (!IsLocked())
                        {
                            // A negative FontIndex means the cell is not a text cell, and the
                            // count is 0.
                            int num = FontIndex();
                            if (num >= 0)
                            {
                                int num2 = range.worksheet.SharedStrings.GetSlots()[num].GetLength();
                                if (start < num2)
                                {
                                    // The span is cut off at the end of the string. Example: a
                                    // string of 10 characters with start 7 and length 5 gives 3,
                                    // and start 10 or more gives 0.
                                    return System.Math.Min(length, num2 - start);
                                }
                            }
                        }
                        return 0;
                    }
                }

                public SpreadsheetGear.IFont Font
                {
                    get
                    {
                        return fontFormat;
                    }
                }

                public string Text
                {
                    get
                    {
                        Invalidate();
                        if (!IsLocked())
                        {
                            int num = FontIndex();
                            if (num < 0)
                            {
                                // Unlike Count, reading Text from a cell that is not a text cell
                                // throws instead of returning a default.
                                throw new System.InvalidOperationException("Cell must be a text cell.");
                            }
                            // The text lands in the workbook's shared scratchBuffer buffer, so the
                            // substring is taken before anything else reuses it.
                            range.worksheet.SharedStrings.GetSlots()[num].LoadInto(range.worksheet.SharedStrings, ref range.GetWorkbookData().scratchBuffer);
                            // num2, from method_15 of the loaded buffer, bounds the substring the
                            // same way the string length bounds Count.
                            int num2 = range.GetWorkbookData().scratchBuffer.method_15();
                            if (start < num2)
                            {
                                return range.GetWorkbookData().scratchBuffer.SubstringAt(start, System.Math.Min(length, num2 - start));
                            }
                        }
                        return "";
                    }
                    set
                    {
                        Invalidate();
                        // ValidateEdit is called before anything is changed. A null value is then
                        // treated as an empty string.
                        range.ValidateEdit(false, false, false, true);
                        if (value == null)
                        {
                            value = "";
                        }
                        int num = FontIndex();
                        if (num < 0)
                        {
                            throw new System.InvalidOperationException();
                        }
                        CharBuffer text = CharBuffer.Empty;
                        SharedStringTable strings = range.worksheet.SharedStrings;
                        strings.GetSlots()[num].LoadInto(strings, ref text);
                        CharBuffer.TextRun[] array = strings.GetSlots()[num].GetRuns(strings, num);
                        // start is clamped to the text length, and the removed length is capped at
                        // what follows it. Example: text "abcdefgh", start 2, length 3 and value
                        // "XY" give num2 2, num3 3 and num4 2.
                        int num2 = System.Math.Min(start, text.Length());
                        int num3 = System.Math.Min(length, text.Length() - num2);
                        int num4 = value.Length;
                        // The resulting length, 8 - 3 + 2 = 7 in the example, is checked before
                        // the buffer is built.
                        SpreadsheetLimits.ValidateCellTextLength(text.Length() - num3 + num4);
                        WorkbookContext context = range.worksheet.workbookSet;
                        // The new text is assembled as the prefix before num2, then value, then
                        // the suffix after num2 + num3. The example becomes "abXYfgh".
                        context.scratchBuffer.method_54(ref text, 0, num2);
                        context.scratchBuffer.method_35(value);
                        context.scratchBuffer.method_34(ref text, num2 + num3, text.Length() - (num2 + num3));
                        int num5 = 0;
                        if (array != null)
                        {
                            num5 = array.Length;
                            // Run positions only move when the inserted and removed lengths
                            // differ. Otherwise the runs are kept as they are.
                            if (num4 != num3)
                            {
                                for (int i = 0; i < array.Length; i++)
                                {
                                    if (array[i].Position() >= num2)
                                    {
                                        CharBuffer.TextRun[] array2 = new CharBuffer.TextRun[array.Length];
                                        // Runs that start before num2 are copied unchanged into
                                        // the new array.
                                        ArrayUtil.CopyElements(array, array2, i);
                                        int num6 = i;
                                        for (; i < array.Length; i++)
                                        {
                                            CharBuffer.TextRun run = array[i];
                                            if (run.Position() >= num2 + num3)
                                            {
                                                // Runs after the replaced text shift by num4 - num3.
                                                // In the example, a run at 6 moves to 5.
                                                int num7 = run.Position() - (num3 - num4);
                                                if (num7 != 0)
                                                {
                                                    array2[num6++] = new CharBuffer.TextRun(num7, run.Font());
                                                }
                                                else
                                                {
                                                    // A run that would start at position 0 is not kept
                                                    // as a run. If its font differs from the cell's, it
                                                    // is set as the cell format's font, and MoveNext
                                                    // commits it.
                                                    CellEnumerator cursor = new CellEnumerator(OwnerRange(), false);
                                                    if (cursor.Current().Font() != run.Font())
                                                    {
                                                        cursor.GetEditable().SetFont(run.Font());
                                                        cursor.GetCell().SetApplyFont(true);
                                                        cursor.MoveNext();
                                                    }
                                                }
                                            }
                                            else if (run.Position() < num2 + num4)
                                            {
                                                // Runs that began inside the replaced text are kept
                                                // only if their position still falls within the
                                                // inserted value.
                                                array2[num6++] = new CharBuffer.TextRun(run.Position(), run.Font());
                                            }
                                        }
                                        array = array2;
                                        num5 = num6;
                                        break;
                                    }
                                }
                            }
                        }
                        // Only the first num5 entries of array are stored as runs, which drops the
                        // entries left empty by the copy above.
                        StoreRuns(ref context.scratchBuffer, array, num5);
                        // CommitChange with CalcRequest.Values finishes the edit of the range.
                        range.CommitChange(CalcRequest.Values);
                    }
                }

                /// <summary>
                /// Replaces the span's characters with an empty string.
                /// </summary>
                public void Delete()
                {
                    Text = "";
                }

                /// <summary>
                /// Replaces the span's characters with text, the same as setting Text.
                /// </summary>
                public void Insert(string text)
                {
                    Text = text;
                }

                internal CharacterSpan(CellArea range, int start, int length)
                {
                    this.range = range;
                    this.start = start;
                    this.length = length;
                    // fontFormat is created once per span and tied to this span, so font edits
                    // made through it apply to these characters.
                    fontFormat = new FontFormat(range.worksheet.parentWorkbook, this);
                }
            }
        }
    }
}
