using System;
using System.Text;

/// <summary>
/// A set of cells kept as disjoint rectangles, in the order they were added, as the cell
/// ranges of conditional formats and data validations, the selection to paint and the cells to
/// repaint. Its own members take the column before the row (x before y); the rectangles come
/// out as CellRange.
/// </summary>
internal sealed class RangeSet
{
    private readonly int maxColumn;

    private readonly int maxRow;

    // Each rectangle is four ints: left, top, right, bottom.
    private int[] rects = new int[16];

    private int count;

    internal RangeSet(int maxColumn, int maxRow)
    {
        this.maxColumn = maxColumn;
        this.maxRow = maxRow;
    }

    internal bool IsEmpty()
    {
        return count == 0;
    }

    /// <summary>
    /// The number of rectangles. With compact set, rectangles that together form one are first
    /// joined, so the count is as small as the set allows.
    /// </summary>
    internal int AreaCount(bool compact)
    {
        if (compact)
        {
            Compact();
        }
        return count;
    }

    internal int AreaCount()
    {
        return count;
    }

    internal void Clear()
    {
        count = 0;
    }

    private void Append(int left, int top, int right, int bottom)
    {
        if (count * 4 == rects.Length)
        {
            Array.Resize(ref rects, rects.Length * 2);
        }
        int i = count * 4;
        rects[i] = left;
        rects[i + 1] = top;
        rects[i + 2] = right;
        rects[i + 3] = bottom;
        count++;
    }

    private void RemoveAt(int index)
    {
        count--;
        Array.Copy(rects, (index + 1) * 4, rects, index * 4, (count - index) * 4);
    }

    /// <summary>
    /// Area index of a cell area: the first area, or the area array when there are several.
    /// </summary>
    private static CellRange AreaAt(Worksheet2.CellArea area, int index)
    {
        CellRange[] areas = area.GetAreaArray();
        return areas != null ? areas[index] : area.struct96_0;
    }

    private CellRange GetRange(int index)
    {
        int i = index * 4;
        return new CellRange(rects[i + 1], rects[i], rects[i + 3], rects[i + 2]);
    }

    /// <summary>
    /// Adds the rectangle; the parts already in the set are not added twice.
    /// </summary>
    internal void Add(int left, int top, int right, int bottom)
    {
        left = Math.Max(left, 0);
        top = Math.Max(top, 0);
        right = Math.Min(right, maxColumn);
        bottom = Math.Min(bottom, maxRow);
        if (left > right || top > bottom)
        {
            return;
        }
        RangeSet pieces = new RangeSet(maxColumn, maxRow);
        pieces.Append(left, top, right, bottom);
        for (int i = 0; i < count && pieces.count != 0; i++)
        {
            int j = i * 4;
            pieces.Subtract(rects[j], rects[j + 1], rects[j + 2], rects[j + 3]);
        }
        for (int i = 0; i < pieces.count; i++)
        {
            int j = i * 4;
            Append(pieces.rects[j], pieces.rects[j + 1], pieces.rects[j + 2], pieces.rects[j + 3]);
        }
    }

    internal void Add(CellRange range)
    {
        Add(range.FirstColumn(), range.Top(), range.LastColumn(), range.Bottom());
    }

    internal void Add(Worksheet2.CellArea area)
    {
        int areas = area.GetAreaCount();
        for (int i = 0; i < areas; i++)
        {
            Add(AreaAt(area, i));
        }
    }

    internal void Add(RangeSet other)
    {
        for (int i = 0; i < other.count; i++)
        {
            int j = i * 4;
            Add(other.rects[j], other.rects[j + 1], other.rects[j + 2], other.rects[j + 3]);
        }
    }

    /// <summary>
    /// Makes the set the single rectangle of range.
    /// </summary>
    internal void SetArea(CellRange range)
    {
        count = 0;
        Add(range);
    }

    /// <summary>
    /// Makes the set the areas of the range.
    /// </summary>
    internal void SetArea(Worksheet2.CellArea area)
    {
        count = 0;
        Add(area);
    }

    internal void CopyFrom(RangeSet other)
    {
        if (other == this)
        {
            return;
        }
        count = 0;
        if (rects.Length < other.count * 4)
        {
            rects = new int[other.rects.Length];
        }
        Array.Copy(other.rects, rects, other.count * 4);
        count = other.count;
    }

    /// <summary>
    /// Removes the cells of the rectangle, splitting the rectangles it cuts.
    /// </summary>
    internal void Subtract(int left, int top, int right, int bottom)
    {
        int n = count;
        for (int i = 0; i < n; )
        {
            int j = i * 4;
            int l = rects[j];
            int t = rects[j + 1];
            int r = rects[j + 2];
            int b = rects[j + 3];
            if (l > right || r < left || t > bottom || b < top)
            {
                i++;
                continue;
            }
            RemoveAt(i);
            n--;
            // The parts above and below keep the full width; the parts to the sides only span
            // the rows that overlap.
            if (t < top)
            {
                Append(l, t, r, top - 1);
            }
            if (b > bottom)
            {
                Append(l, bottom + 1, r, b);
            }
            int overlapTop = Math.Max(t, top);
            int overlapBottom = Math.Min(b, bottom);
            if (l < left)
            {
                Append(l, overlapTop, left - 1, overlapBottom);
            }
            if (r > right)
            {
                Append(right + 1, overlapTop, r, overlapBottom);
            }
        }
    }

    internal void Subtract(CellRange range)
    {
        Subtract(range.FirstColumn(), range.Top(), range.LastColumn(), range.Bottom());
    }

    internal void Subtract(Worksheet2.CellArea area)
    {
        int areas = area.GetAreaCount();
        for (int i = 0; i < areas; i++)
        {
            Subtract(AreaAt(area, i));
        }
    }

    internal void Subtract(RangeSet other)
    {
        if (other == this)
        {
            count = 0;
            return;
        }
        for (int i = 0; i < other.count && count != 0; i++)
        {
            int j = i * 4;
            Subtract(other.rects[j], other.rects[j + 1], other.rects[j + 2], other.rects[j + 3]);
        }
    }

    /// <summary>
    /// Keeps only the cells that other holds as well.
    /// </summary>
    internal void Intersect(RangeSet other)
    {
        if (other == this)
        {
            return;
        }
        int[] source = rects;
        int n = count;
        rects = new int[Math.Max(16, n * 4)];
        count = 0;
        for (int i = 0; i < n; i++)
        {
            int j = i * 4;
            for (int k = 0; k < other.count; k++)
            {
                int m = k * 4;
                int left = Math.Max(source[j], other.rects[m]);
                int top = Math.Max(source[j + 1], other.rects[m + 1]);
                int right = Math.Min(source[j + 2], other.rects[m + 2]);
                int bottom = Math.Min(source[j + 3], other.rects[m + 3]);
                if (left <= right && top <= bottom)
                {
                    Append(left, top, right, bottom);
                }
            }
        }
    }

    internal bool Contains(int column, int row)
    {
        for (int i = 0; i < count; i++)
        {
            int j = i * 4;
            if (column >= rects[j] && column <= rects[j + 2] && row >= rects[j + 1] && row <= rects[j + 3])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when every cell of the rectangle is in the set.
    /// </summary>
    internal bool Contains(int left, int top, int right, int bottom)
    {
        RangeSet rest = new RangeSet(maxColumn, maxRow);
        rest.Append(left, top, right, bottom);
        rest.Subtract(this);
        return rest.count == 0;
    }

    internal bool Contains(CellRange range)
    {
        return Contains(range.FirstColumn(), range.Top(), range.LastColumn(), range.Bottom());
    }

    internal bool Contains(Worksheet2.CellArea area)
    {
        int areas = area.GetAreaCount();
        for (int i = 0; i < areas; i++)
        {
            if (!Contains(AreaAt(area, i)))
            {
                return false;
            }
        }
        return true;
    }

    internal bool Contains(RangeSet other)
    {
        RangeSet rest = new RangeSet(maxColumn, maxRow);
        rest.CopyFrom(other);
        rest.Subtract(this);
        return rest.count == 0;
    }

    /// <summary>
    /// True when every cell of the set lies in the areas of area.
    /// </summary>
    internal bool IsWithin(Worksheet2.CellArea area)
    {
        RangeSet rest = new RangeSet(maxColumn, maxRow);
        rest.CopyFrom(this);
        rest.Subtract(area);
        return rest.count == 0;
    }

    internal bool Intersects(int left, int top, int right, int bottom)
    {
        for (int i = 0; i < count; i++)
        {
            int j = i * 4;
            if (rects[j] <= right && rects[j + 2] >= left && rects[j + 1] <= bottom && rects[j + 3] >= top)
            {
                return true;
            }
        }
        return false;
    }

    internal bool Intersects(CellRange range)
    {
        return Intersects(range.FirstColumn(), range.Top(), range.LastColumn(), range.Bottom());
    }

    internal bool Intersects(Worksheet2.CellArea area)
    {
        int areas = area.GetAreaCount();
        for (int i = 0; i < areas; i++)
        {
            if (Intersects(AreaAt(area, i)))
            {
                return true;
            }
        }
        return false;
    }

    internal bool Intersects(RangeSet other)
    {
        for (int i = 0; i < other.count; i++)
        {
            int j = i * 4;
            if (Intersects(other.rects[j], other.rects[j + 1], other.rects[j + 2], other.rects[j + 3]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Joins rectangles that share a whole side until no two can be joined.
    /// </summary>
    private void Compact()
    {
        bool joined = true;
        while (joined)
        {
            joined = false;
            for (int i = 0; i < count && !joined; i++)
            {
                int a = i * 4;
                for (int k = i + 1; k < count; k++)
                {
                    int b = k * 4;
                    bool sameColumns = rects[a] == rects[b] && rects[a + 2] == rects[b + 2];
                    bool sameRows = rects[a + 1] == rects[b + 1] && rects[a + 3] == rects[b + 3];
                    if (sameColumns && (rects[a + 3] + 1 == rects[b + 1] || rects[b + 3] + 1 == rects[a + 1]))
                    {
                        rects[a + 1] = Math.Min(rects[a + 1], rects[b + 1]);
                        rects[a + 3] = Math.Max(rects[a + 3], rects[b + 3]);
                    }
                    else if (sameRows && (rects[a + 2] + 1 == rects[b] || rects[b + 2] + 1 == rects[a]))
                    {
                        rects[a] = Math.Min(rects[a], rects[b]);
                        rects[a + 2] = Math.Max(rects[a + 2], rects[b + 2]);
                    }
                    else
                    {
                        continue;
                    }
                    RemoveAt(k);
                    joined = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The set after the cells from top to bottom and from left to right move by rowOffset and
    /// columnOffset, as when cells are inserted or deleted; cells moved off the sheet are lost.
    /// </summary>
    internal RangeSet Offset(int top, int left, int bottom, int right, int rowOffset, int columnOffset)
    {
        RangeSet moved = new RangeSet(maxColumn, maxRow);
        moved.CopyFrom(this);
        moved.Intersect(Single(left, top, right, bottom));
        RangeSet result = new RangeSet(maxColumn, maxRow);
        result.CopyFrom(this);
        result.Subtract(left, top, right, bottom);
        result.AddTranslated(moved, rowOffset, columnOffset);
        return result;
    }

    /// <summary>
    /// The set after the cells from top to bottom and from left to right are moved by rowOffset
    /// and columnOffset onto the cells there, which they replace.
    /// </summary>
    internal RangeSet Move(int top, int left, int bottom, int right, int rowOffset, int columnOffset)
    {
        RangeSet moved = new RangeSet(maxColumn, maxRow);
        moved.CopyFrom(this);
        moved.Intersect(Single(left, top, right, bottom));
        RangeSet result = new RangeSet(maxColumn, maxRow);
        result.CopyFrom(this);
        result.Subtract(left, top, right, bottom);
        result.Subtract(left + columnOffset, top + rowOffset, right + columnOffset, bottom + rowOffset);
        result.AddTranslated(moved, rowOffset, columnOffset);
        return result;
    }

    private RangeSet Single(int left, int top, int right, int bottom)
    {
        RangeSet set = new RangeSet(maxColumn, maxRow);
        set.Add(left, top, right, bottom);
        return set;
    }

    private void AddTranslated(RangeSet source, int rowOffset, int columnOffset)
    {
        for (int i = 0; i < source.count; i++)
        {
            int j = i * 4;
            Add(source.rects[j] + columnOffset, source.rects[j + 1] + rowOffset, source.rects[j + 2] + columnOffset, source.rects[j + 3] + rowOffset);
        }
    }

    /// <summary>
    /// Adds the cells of source that lie in the source rectangle, copied to the target
    /// rectangle as a paste does: a target that is a whole multiple of the source size gets a
    /// copy for each repeat. Nothing is added beyond maxColumn and maxRow.
    /// </summary>
    internal void CopyArea(RangeSet source, int sourceLeft, int sourceTop, int sourceRight, int sourceBottom, int targetLeft, int targetTop, int targetRight, int targetBottom, int limitColumn, int limitRow)
    {
        RangeSet part = new RangeSet(maxColumn, maxRow);
        part.CopyFrom(source);
        part.Intersect(Single(sourceLeft, sourceTop, sourceRight, sourceBottom));
        if (part.count == 0)
        {
            return;
        }
        int width = sourceRight - sourceLeft + 1;
        int height = sourceBottom - sourceTop + 1;
        int targetWidth = targetRight - targetLeft + 1;
        int targetHeight = targetBottom - targetTop + 1;
        int across = targetWidth >= width && targetWidth % width == 0 ? targetWidth / width : 1;
        int down = targetHeight >= height && targetHeight % height == 0 ? targetHeight / height : 1;
        for (int x = 0; x < across; x++)
        {
            for (int y = 0; y < down; y++)
            {
                int columnOffset = targetLeft - sourceLeft + x * width;
                int rowOffset = targetTop - sourceTop + y * height;
                for (int i = 0; i < part.count; i++)
                {
                    int j = i * 4;
                    Add(part.rects[j] + columnOffset, part.rects[j + 1] + rowOffset, Math.Min(part.rects[j + 2] + columnOffset, limitColumn), Math.Min(part.rects[j + 3] + rowOffset, limitRow));
                }
            }
        }
    }

    /// <summary>
    /// Adds the ranges of an sqref text: A1 references or A1:B2 ranges parted by spaces. The
    /// top-left cell of the first range is returned as the anchor that formulas are relative
    /// to. The text reads the same in the extended form.
    /// </summary>
    internal void Parse(WorkbookContext context, CalculationSettings settings, string text, ref int anchorRow, ref int anchorColumn, bool extended)
    {
        bool first = true;
        string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i];
            int colon = part.IndexOf(':');
            int top, left, bottom, right;
            if (!ParseCell(part, 0, colon < 0 ? part.Length : colon, out top, out left))
            {
                continue;
            }
            bottom = top;
            right = left;
            if (colon >= 0 && !ParseCell(part, colon + 1, part.Length, out bottom, out right))
            {
                continue;
            }
            if (first)
            {
                anchorRow = Math.Min(top, bottom);
                anchorColumn = Math.Min(left, right);
                first = false;
            }
            Add(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom));
        }
    }

    /// <summary>
    /// Reads an A1 cell, with optional '$' markers, from start up to end; a missing row or
    /// column stands for the whole column or row.
    /// </summary>
    private bool ParseCell(string text, int start, int end, out int row, out int column)
    {
        row = -1;
        column = -1;
        int i = start;
        if (i < end && text[i] == '$')
        {
            i++;
        }
        int letters = 0;
        int value = 0;
        while (i < end && CalculationSettings.ColumnLetterIndex(text[i]) >= 0)
        {
            value = value * 26 + CalculationSettings.ColumnLetterIndex(text[i]) + 1;
            letters++;
            i++;
        }
        if (letters != 0)
        {
            column = value - 1;
        }
        if (i < end && text[i] == '$')
        {
            i++;
        }
        int digits = 0;
        value = 0;
        while (i < end && CalculationSettings.IsDigit(text[i]) && value <= maxRow + 1)
        {
            value = value * 10 + (text[i] - '0');
            digits++;
            i++;
        }
        if (digits != 0)
        {
            row = value - 1;
        }
        if (i != end || (letters == 0 && digits == 0) || column > maxColumn || row > maxRow || (digits != 0 && row < 0))
        {
            return false;
        }
        if (column < 0)
        {
            column = start == 0 ? 0 : maxColumn;
        }
        if (row < 0)
        {
            row = start == 0 ? 0 : maxRow;
        }
        return true;
    }

    /// <summary>
    /// Writes the set as sqref text into the attribute the writer has open, and returns the
    /// top-left cell of the first rectangle as the anchor.
    /// </summary>
    internal void WriteSqref(ElementWriter2 writer, out int anchorRow, out int anchorColumn)
    {
        anchorRow = 0;
        anchorColumn = 0;
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            int j = i * 4;
            if (i == 0)
            {
                anchorColumn = rects[j];
                anchorRow = rects[j + 1];
            }
            else
            {
                text.Append(' ');
            }
            AppendCell(text, rects[j], rects[j + 1]);
            if (rects[j] != rects[j + 2] || rects[j + 1] != rects[j + 3])
            {
                text.Append(':');
                AppendCell(text, rects[j + 2], rects[j + 3]);
            }
        }
        writer.Writer().WriteString(text.ToString());
    }

    private static void AppendCell(StringBuilder text, int column, int row)
    {
        int start = text.Length;
        for (int value = column + 1; value > 0; value = (value - 1) / 26)
        {
            text.Insert(start, (char)('A' + (value - 1) % 26));
        }
        text.Append(row + 1);
    }

    /// <summary>
    /// Walks the rectangles of a set in order.
    /// </summary>
    internal struct RangeEnumerator
    {
        private readonly RangeSet set;

        private int index;

        internal RangeEnumerator(RangeSet set)
        {
            this.set = set;
            index = -1;
        }

        internal bool MoveNext()
        {
            return ++index < set.count;
        }

        internal void GetCurrent(out CellRange range)
        {
            range = set.GetRange(index);
        }

        internal void Reset()
        {
            index = -1;
        }
    }
}
