/// <summary>
/// Represents a rectangle of cells by two CellPosition corners: the start corner gives the top row
/// and first column, the end corner the bottom row and last column. Containment, overlap, grow,
/// trim and shift operations all read and write those four edges through paired accessors. Most
/// operations assume start is not past end, so callers order edges with FromBounds, SortPairs or
/// NormalizeCorners, and IsValid reports when trimming has crossed them. The Selected bit on the
/// corners marks a multi-cell range and feeds IsDirty.
/// </summary>
internal struct CellRange
{
    /// <summary>Top-left corner (start).</summary>
    internal CellPosition startCell;

    /// <summary>Bottom-right corner (end).</summary>
    internal CellPosition endCell;

    /// <summary>
    /// Orders each pair before building, so FromBounds(5, 4, 2, 1) yields rows 2 to 5 and columns 1
    /// to 4; the four-argument constructor stores edges exactly as given.
    /// </summary>
    internal static CellRange FromBounds(int top, int firstColumn, int bottom, int lastColumn)
    {
        if (top > bottom) TextAndByteHelpers.SwapInts(ref top, ref bottom);

        if (firstColumn > lastColumn) TextAndByteHelpers.SwapInts(ref firstColumn, ref lastColumn);

        return new CellRange(top, firstColumn, bottom, lastColumn);
    }

    internal CellRange(int row, int column)
    {
        // Both corners get the same cell, and Selected stays clear because the range is a single
        // cell.
        this.startCell = (this.endCell = new CellPosition(row, column));
    }

    internal CellRange(int top, int firstColumn, int bottom, int lastColumn)
    {
        this.startCell = new CellPosition(top, firstColumn);
        this.endCell = new CellPosition(bottom, lastColumn);
        // Marks both corners Selected whenever the range spans more than one cell; IsDirty keeps
        // reporting that bit even if the range is later shrunk to one cell.
        if (bottom != top || lastColumn != firstColumn) this.Selected(true);
    }

    /// <summary>
    /// Widens the range to every column, after which IsFullRow is true.
    /// </summary>
    internal void ResetColumns()
    {
        this.startCell.Column(0);
        this.endCell.Column(SpreadsheetLimits.MaxColumnIndex);
    }

    internal void ResetRows()
    {
        this.startCell.Row(0);
        this.endCell.Row(SpreadsheetLimits.MaxRowIndex);
    }

    internal void SetColumns(int firstColumn, int lastColumn)
    {
        this.startCell.Column(firstColumn);
        this.endCell.Column(lastColumn);
    }

    internal void SetRows(int top, int bottom)
    {
        this.startCell.Row(top);
        this.endCell.Row(bottom);
    }

    internal int FirstColumn() => this.startCell.Column();

    internal void FirstColumn(int value) => this.startCell.Column(value);

    internal int LastColumn() => this.endCell.Column();

    internal void LastColumn(int value) => this.endCell.Column(value);

    /// <summary>
    /// Inclusive count: columns 3 to 7 give 7 - 3 + 1 = 5.
    /// </summary>
    internal int ColumnCount() => this.endCell.Column() - this.startCell.Column() + 1;

    /// <summary>
    /// One factor is widened to long before multiplying, so the product is formed in 64 bits and a
    /// large range does not overflow int.
    /// </summary>
    internal long CellCount() => this.RowCount() * (long)this.ColumnCount();

    /// <summary>
    /// True for any multi-cell range, and also for a single cell whose start corner still carries
    /// Selected, so a range that was once wide stays dirty until ClearSelectedIfSingleCell runs.
    /// </summary>
    internal bool IsDirty() => this.Top() != this.Bottom() || this.FirstColumn() != this.LastColumn() ||
                             this.startCell.Selected();

    internal void Selected(bool value)
    {
        this.startCell.Selected(value);
        this.endCell.Selected(value);
    }

    internal bool IsSingleCell() => this.startCell.Row() == this.endCell.Row() &
                                  this.startCell.Column() == this.endCell.Column();

    /// <summary>
    /// A range counts as full-column when it covers rows 0 to MaxRowIndex, whatever its columns;
    /// IsFullRow mirrors this for columns.
    /// </summary>
    internal bool IsFullColumn() => this.endCell.Row() == SpreadsheetLimits.MaxRowIndex && this.startCell.Row() == 0;

    internal bool IsFullRow() => this.endCell.Column() == SpreadsheetLimits.MaxColumnIndex && this.startCell.Column() == 0;

    internal int Top() => this.startCell.Row();

    internal void Top(int value) => this.startCell.Row(value);

    internal int Bottom() => this.endCell.Row();

    internal void Bottom(int value) => this.endCell.Row(value);

    internal int RowCount() => this.endCell.Row() - this.startCell.Row() + 1;

    /// <summary>
    /// Whole-column ranges keep their rows and whole-row ranges keep their columns. Example: rows 0
    /// to MaxRowIndex, columns 2 to 3, shifted by (5, 1) becomes columns 3 to 4 with its rows
    /// unchanged. Offsets are not clamped to the sheet.
    /// </summary>
    internal void Shift(int rows, int columns)
    {
        if (this.IsFullColumn())
            rows = 0;

        if (this.IsFullRow())
            columns = 0;

        this.startCell.Offset(rows, columns);
        this.endCell.Offset(rows, columns);
    }

    /// <summary>
    /// Drops the Selected bits once the range has collapsed to one cell, which makes IsDirty false
    /// again.
    /// </summary>
    internal void ClearSelectedIfSingleCell()
    {
        if (this.Top() == this.Bottom() && this.FirstColumn() == this.LastColumn()) this.Selected(false);
    }

    /// <summary>
    /// Moves a point to the nearest cell of the range: with rows 2 to 5 and columns 1 to 4, the
    /// point (9, 0) becomes (5, 1).
    /// </summary>
    internal void ClampPoint(ref int row, ref int column)
    {
        if (row < this.Top())
            row = this.Top();
        else if (row > this.Bottom()) row = this.Bottom();

        if (column < this.FirstColumn())
            column = this.FirstColumn();
        else if (column > this.LastColumn()) column = this.LastColumn();
    }

    /// <summary>
    /// Tests whether this range lies inside the given bounds; IsInside tests the opposite
    /// direction.
    /// </summary>
    internal bool IsWithinBounds(int top, int firstColumn, int bottom, int lastColumn) => this.Top() >= top && this.Bottom() <= bottom &&
                                                                  this.FirstColumn() >= firstColumn && this.LastColumn() <= lastColumn;

    /// <summary>
    /// Each difference is nonnegative only when the cell is on the inner side of that edge, and
    /// OR-ing them sets the sign bit if any difference is negative. Example: rows 2 to 5 and
    /// columns 1 to 4 with cell (6, 3) gives 5 - 6 = -1, so the result is negative and the cell is
    /// outside.
    /// </summary>
    internal bool ContainsCell(int row, int column) => (row - this.Top() | this.Bottom() - row |
                                                column - this.FirstColumn() | this.LastColumn() - column) >= 0;

    internal bool IsInside(int top, int firstColumn, int bottom, int lastColumn) => top >= this.Top() && bottom <= this.Bottom() &&
                                                                  firstColumn >= this.FirstColumn() && lastColumn <= this.LastColumn();

    internal bool ContainsRange(CellRange other) => other.Top() >= this.Top() &&
                                             other.Bottom() <= this.Bottom() && other.FirstColumn() >= this.FirstColumn() &&
                                             other.LastColumn() <= this.LastColumn();

    internal bool ContainsColumn(int column) => this.FirstColumn() <= column && column <= this.LastColumn();

    internal bool ContainsColumnSpan(int firstColumn, int lastColumn) => this.FirstColumn() <= firstColumn && lastColumn <= this.LastColumn();

    internal bool ContainsRow(int row) => this.Top() <= row && row <= this.Bottom();

    internal bool ContainsRowSpan(int top, int bottom) => this.Top() <= top && bottom <= this.Bottom();

    /// <summary>
    /// Removes an area only where one edge can move. If the area spans all of this range's rows, it
    /// cuts columns from the left or right; otherwise, if it spans all columns, it cuts rows from
    /// the top or bottom. Example: columns 2 to 8 minus an area covering every row and columns 0 to
    /// 4 leaves columns 5 to 8. Returns false only when the area covers the whole range. An area
    /// that would split the range leaves it unchanged and still returns true.
    /// </summary>
    internal bool RemoveArea(int top, int firstColumn, int bottom, int lastColumn)
    {
        if (top <= this.Top() && this.Bottom() <= bottom)
        {
            if (firstColumn <= this.FirstColumn() && this.FirstColumn() <= lastColumn)
            {
                if (this.LastColumn() <= lastColumn) return false;

                this.FirstColumn(lastColumn + 1);
            }
            else if (firstColumn <= this.LastColumn() && this.LastColumn() <= lastColumn)
            {
                this.LastColumn(firstColumn - 1);
            }
        }
        else if (firstColumn <= this.FirstColumn() && lastColumn >= this.LastColumn())
        {
            if (top <= this.Top() && this.Top() <= bottom)
            {
                this.Top(bottom + 1);
            }
            else if (top <= this.Bottom() && this.Bottom() <= bottom)
            {
                this.Bottom(top - 1);
            }
        }

        return true;
    }

    /// <summary>
    /// Applies a shift of the cells that start at top or firstColumn to this range. A nonzero
    /// rowShift takes the row branch; otherwise the column branch runs. Edges at or past the band's
    /// start move by the shift but are clamped so they never go before the row or column just ahead
    /// of the band. Returns false when the range lies wholly in the span that disappears.
    /// </summary>
    internal bool AdjustForCellShift(int top, int firstColumn, int bottom, int lastColumn, int rowShift, int columnShift)
    {
        int newTop = this.Top();
        int newFirstColumn = this.FirstColumn();
        int newBottom = this.Bottom();
        int newLastColumn = this.LastColumn();
        if (rowShift != 0)
        {
            // For a negative shift, rowLimit is the last row removed: top 5 and rowShift -3 give 5
            // + 3 - 1 = 7, so a range within rows 5 to 7 returns false, while rows 9 to 12 become
            // 6 to 9.
            int rowLimit = top - rowShift - 1;
            // Only ranges whose columns lie within firstColumn to lastColumn move; the bottom
            // parameter is not read in this branch, and other ranges keep their rows and still
            // return true.
            if (firstColumn <= newFirstColumn && lastColumn >= newLastColumn)
            {
                if (newTop >= top)
                {
                    if (newBottom <= rowLimit) return false;

                    newTop += rowShift;
                    if (newTop < top - 1) newTop = top - 1;
                }

                if (newBottom >= top)
                {
                    newBottom += rowShift;
                    if (newBottom < top - 1) newBottom = top - 1;
                }
            }
        }
        else
        {
            // Mirrors the row branch, but here the range must also lie within rows top to bottom
            // to be adjusted.
            int columnLimit = firstColumn - columnShift - 1;
            if (top <= newTop && bottom >= newBottom)
            {
                if (newFirstColumn >= firstColumn)
                {
                    if (newLastColumn <= columnLimit) return false;

                    newFirstColumn += columnShift;
                    if (newFirstColumn < firstColumn - 1) newFirstColumn = firstColumn - 1;
                }

                // As in the row branch, the last column moves once it lies at or past the moved
                // span's first column.
                if (newLastColumn >= firstColumn)
                {
                    newLastColumn += columnShift;
                    if (newLastColumn < firstColumn - 1) newLastColumn = firstColumn - 1;
                }
            }
        }

        this.SetBounds(newTop, newFirstColumn, newBottom, newLastColumn);
        return true;
    }

    internal bool MatchesBounds(int top, int firstColumn, int bottom, int lastColumn) =>
        this.Top() == top && this.Bottom() == bottom && this.FirstColumn() == firstColumn && this.LastColumn() == lastColumn;

    /// <summary>
    /// Compares corner coordinates only, so flag differences do not matter; IsSameRangeRef does the
    /// same through a ref parameter.
    /// </summary>
    internal bool IsSameRange(CellRange other) => this.startCell.IsSameAs(ref other.startCell) &&
                                             this.endCell.IsSameAs(ref other.endCell);

    internal bool IsSameRangeRef(ref CellRange other) => this.startCell.IsSameAs(ref other.startCell) &&
                                                 this.endCell.IsSameAs(ref other.endCell);

    /// <summary>
    /// Grows by one cell on each side, stopping at row 0, column 0 and the sheet maxima: rows 0 to
    /// 4 become 0 to 5.
    /// </summary>
    internal void ExpandByOne()
    {
        if (this.Top() > 0)
        {
            this.Top(this.Top() - 1);
        }

        if (this.Bottom() < SpreadsheetLimits.MaxRowIndex)
        {
            this.Bottom(this.Bottom() + 1);
        }

        if (this.FirstColumn() > 0)
        {
            this.FirstColumn(this.FirstColumn() - 1);
        }

        if (this.LastColumn() < SpreadsheetLimits.MaxColumnIndex)
        {
            this.LastColumn(this.LastColumn() + 1);
        }
    }

    internal int ComputeHash() => this.startCell.ComputeHash() * 31 + this.endCell.ComputeHash();

    /// <summary>
    /// Writes edges without reordering them, so passing a bottom above the top leaves an invalid
    /// range.
    /// </summary>
    internal void SetBounds(int top, int firstColumn, int bottom, int lastColumn)
    {
        this.Top(top);
        this.FirstColumn(firstColumn);
        this.Bottom(bottom);
        this.LastColumn(lastColumn);
    }

    /// <summary>
    /// Narrows rather than widens: each edge moves only inward, giving the intersection with other.
    /// Example: rows 2 to 8 against other rows 5 to 12 becomes 5 to 8. Returns false when the two
    /// did not overlap, because the edges then cross.
    /// </summary>
    internal bool ExpandToInclude(CellRange other)
    {
        if (other.Top() > this.Top())
            this.Top(other.Top());

        if (other.Bottom() < this.Bottom())
            this.Bottom(other.Bottom());

        if (other.FirstColumn() > this.FirstColumn())
            this.FirstColumn(other.FirstColumn());

        if (other.LastColumn() < this.LastColumn())
            this.LastColumn(other.LastColumn());

        return this.IsValid();
    }

    /// <summary>
    /// The same intersection applied to rows only; the IsValid result lets a caller drop a range
    /// that fell outside the span.
    /// </summary>
    internal bool TrimRows(int top, int bottom)
    {
        if (top > this.Top())
            this.Top(top);

        if (bottom < this.Bottom())
            this.Bottom(bottom);

        return this.IsValid();
    }

    internal bool TrimColumns(int firstColumn, int lastColumn)
    {
        if (firstColumn > this.FirstColumn())
            this.FirstColumn(firstColumn);

        if (lastColumn < this.LastColumn())
            this.LastColumn(lastColumn);

        return this.IsValid();
    }

    /// <summary>
    /// Caps the bottom row at 65535 and the last column at 255 without moving the start, so a range
    /// that starts beyond those caps turns invalid and false is returned.
    /// </summary>
    internal bool ClipToSheetLimits()
    {
        if (this.Bottom() > 65535)
            this.Bottom(0xFFFF);

        if (this.LastColumn() > 255)
            this.LastColumn(255);

        return this.IsValid();
    }

    /// <summary>
    /// All comparisons are inclusive, so ranges that only share an edge row or column still count
    /// as overlapping.
    /// </summary>
    internal bool Overlaps(int top, int firstColumn, int bottom, int lastColumn) => this.Top() <= bottom && this.Bottom() >= top &&
                                                                  this.FirstColumn() <= lastColumn && this.LastColumn() >= firstColumn;

    internal bool OverlapsRows(int top, int bottom) => this.Top() <= bottom && this.Bottom() >= top;

    internal bool OverlapsRange(CellRange other) => this.Top() <= other.Bottom() && this.Bottom() >= other.Top() &&
                                             this.FirstColumn() <= other.LastColumn() && this.LastColumn() >= other.FirstColumn();

    internal bool OverlapsRangeRef(ref CellRange other) => this.Top() <= other.Bottom() &&
                                                 this.Bottom() >= other.Top() &&
                                                 this.FirstColumn() <= other.LastColumn() && this.LastColumn() >= other.FirstColumn();

    internal bool IsValid() => this.Top() <= this.Bottom() && this.FirstColumn() <= this.LastColumn();

    internal bool FitsLegacySheet() => this.Bottom() <= 65535 && this.LastColumn() <= 255;

    internal bool StartsWithinLegacySheet() => this.Top() <= 65535 && this.FirstColumn() <= 255;

    /// <summary>
    /// Swaps reversed edges into order. Marked bits swap along with the rows and Pinned bits along
    /// with the columns, so each bit stays with its row or column: rows 7 to 3 become 3 to 7, and
    /// the mark that was on row 3 moves to the start corner.
    /// </summary>
    internal void NormalizeCorners()
    {
        if (this.Top() > this.Bottom())
        {
            var top = this.Top();
            this.Top(this.Bottom());
            this.Bottom(top);
            var marked = this.startCell.Marked();
            this.startCell.Marked(this.endCell.Marked());
            this.endCell.Marked(marked);
        }

        if (this.FirstColumn() > this.LastColumn())
        {
            var firstColumn = this.FirstColumn();
            this.FirstColumn(this.LastColumn());
            this.LastColumn(firstColumn);
            var pinned = this.startCell.Pinned();
            this.startCell.Pinned(this.endCell.Pinned());
            this.endCell.Pinned(pinned);
        }
    }

    internal static void SortPair(ref int first, ref int second)
    {
        if (first > second) TextAndByteHelpers.SwapInts(ref first, ref second);
    }

    internal static void SortPairs(ref int top, ref int firstColumn, ref int bottom, ref int lastColumn)
    {
        if (top > bottom) TextAndByteHelpers.SwapInts(ref top, ref bottom);

        if (firstColumn > lastColumn) TextAndByteHelpers.SwapInts(ref firstColumn, ref lastColumn);
    }

    /// <summary>
    /// Unlike AdjustForCellShift, moves only edges that lie inside the band top to bottom, or
    /// firstColumn to lastColumn, and clamps the far edge at the sheet maximum. Example: rows 4 to
    /// 6 with band rows 5 to 10 and rowShift 2 become rows 4 to 8. Returns false, with the range
    /// untouched, when the start edge is pushed past the end.
    /// </summary>
    internal bool TryShiftCells(int top, int firstColumn, int bottom, int lastColumn, int rowShift, int columnShift)
    {
        int newTop = this.Top();
        int newFirstColumn = this.FirstColumn();
        int newBottom = this.Bottom();
        int newLastColumn = this.LastColumn();
        if (rowShift != 0)
        {
            if (firstColumn <= newFirstColumn && lastColumn >= newLastColumn)
            {
                if (newTop >= top && newTop <= bottom) newTop += rowShift;

                if (newBottom >= top && newBottom <= bottom)
                {
                    newBottom += rowShift;
                    if (newBottom > SpreadsheetLimits.MaxRowIndex) newBottom = SpreadsheetLimits.MaxRowIndex;
                }

                if (newTop > newBottom) return false;
            }
        }
        else if (top <= newTop && bottom >= newBottom)
        {
            if (newFirstColumn >= firstColumn && newFirstColumn <= lastColumn) newFirstColumn += columnShift;

            if (newLastColumn >= firstColumn && newLastColumn <= lastColumn)
            {
                newLastColumn += columnShift;
                if (newLastColumn > SpreadsheetLimits.MaxColumnIndex) newLastColumn = SpreadsheetLimits.MaxColumnIndex;
            }

            if (newFirstColumn > newLastColumn) return false;
        }

        this.SetBounds(newTop, newFirstColumn, newBottom, newLastColumn);
        return true;
    }

    internal void ClearAllPinnedAndMarked()
    {
        this.startCell.ClearPinnedAndMarked();
        this.endCell.ClearPinnedAndMarked();
    }

    /// <summary>
    /// Widens to the bounding box of both ranges, so rows 2 to 4 and rows 6 to 9 give rows 2 to 9,
    /// including the gap between them.
    /// </summary>
    internal void GrowToInclude(CellRange other)
    {
        if (other.Top() < this.Top())
            this.Top(other.Top());

        if (other.Bottom() > this.Bottom())
            this.Bottom(other.Bottom());

        if (other.FirstColumn() < this.FirstColumn())
            this.FirstColumn(other.FirstColumn());

        if (other.LastColumn() > this.LastColumn())
            this.LastColumn(other.LastColumn());
    }

    /// <summary>
    /// A cell outside the range widens it just far enough to reach that cell.
    /// </summary>
    internal void GrowToIncludeCell(int row, int column)
    {
        if (row < this.Top())
            this.Top(row);

        if (row > this.Bottom())
            this.Bottom(row);

        if (column < this.FirstColumn())
            this.FirstColumn(column);

        if (column > this.LastColumn())
            this.LastColumn(column);
    }

    internal void GrowToIncludeArea(int top, int firstColumn, int bottom, int lastColumn)
    {
        if (top < this.Top())
            this.Top(top);

        if (bottom > this.Bottom())
            this.Bottom(bottom);

        if (firstColumn < this.FirstColumn())
            this.FirstColumn(firstColumn);

        if (lastColumn > this.LastColumn())
            this.LastColumn(lastColumn);
    }

    /// <summary>
    /// Works the other way round: it widens the caller's bounds to cover this range and leaves this
    /// range unchanged, so repeated calls across many ranges build up a bounding box.
    /// </summary>
    internal void ExpandBounds(ref int top, ref int firstColumn, ref int bottom, ref int lastColumn)
    {
        if (this.Top() < top)
            top = this.Top();

        if (this.Bottom() > bottom)
            bottom = this.Bottom();

        if (this.FirstColumn() < firstColumn)
            firstColumn = this.FirstColumn();

        if (this.LastColumn() > lastColumn)
            lastColumn = this.LastColumn();
    }
}
