using System;

/// <summary>
/// An ordered list of cell ranges, such as the areas of a selection or the cells to repaint.
/// </summary>
internal sealed class RangeIndex
{
    private CellRange[] ranges;

    private int count;

    internal RangeIndex(int capacity)
    {
        ranges = new CellRange[Math.Max(capacity, 1)];
    }

    /// <summary>
    /// Empties the list, keeping room for capacity ranges.
    /// </summary>
    internal void Clear(int capacity)
    {
        if (ranges.Length < capacity)
        {
            ranges = new CellRange[capacity];
        }
        count = 0;
    }

    internal void Add(CellRange range)
    {
        if (count == ranges.Length)
        {
            Array.Resize(ref ranges, ranges.Length * 2);
        }
        ranges[count++] = range;
    }

    internal void AddRange(int top, int firstColumn, int bottom, int lastColumn)
    {
        Add(new CellRange(top, firstColumn, bottom, lastColumn));
    }

    internal int Count()
    {
        return count;
    }

    internal CellRange GetItem(int index)
    {
        return ranges[index];
    }

    internal CellRange First()
    {
        return ranges[0];
    }

    /// <summary>
    /// The range added last, the current area of a selection.
    /// </summary>
    internal CellRange Last()
    {
        return ranges[count - 1];
    }

    internal bool ContainsCell(int row, int column)
    {
        for (int i = 0; i < count; i++)
        {
            if (ranges[i].ContainsCell(row, column))
            {
                return true;
            }
        }
        return false;
    }

    internal bool Contains(int column, int row)
    {
        return ContainsCell(row, column);
    }

    internal bool ContainsRow(int row)
    {
        for (int i = 0; i < count; i++)
        {
            if (ranges[i].ContainsRow(row))
            {
                return true;
            }
        }
        return false;
    }

    internal bool ContainsColumn(int column)
    {
        for (int i = 0; i < count; i++)
        {
            if (ranges[i].ContainsColumn(column))
            {
                return true;
            }
        }
        return false;
    }
}
