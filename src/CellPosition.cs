/*
 * Holds one cell coordinate as an int row and a short column, plus four boolean flags packed into
 * one byte and a separate Tag byte. Getters and setters come as same-named overload pairs. Each
 * flag setter changes only its own bit, going through the private Flags property.
 */
using System;

internal struct CellPosition
{
    private int row;

    private short column;

    private byte flags;

    internal byte Tag;

    internal CellPosition(int row, int column)
    {
        this.row = row;
        // The cast keeps only the low 16 bits, so a column above 32767 wraps to a negative value.
        this.column = (short)column;
        this.Tag = 0;
        this.flags = 0;
    }

    /// <summary>
    /// Example: row 2, column 3 gives 2 * 31 + 3 = 65; distinct cells can share a hash, such as (0,
    /// 31) and (1, 0).
    /// </summary>
    internal int ComputeHash() => (this.row * 31) + this.column;

    /// <summary>
    /// Compares coordinates only, ignoring flags and Tag, so two cells that differ only in
    /// selection count as the same.
    /// </summary>
    internal bool IsSameAs(ref CellPosition other) => this.row == other.row && this.column == other.column;

    internal bool Matches(int row, int column) => this.row == row && this.column == column;

    internal int Column() => this.column;

    internal void Column(int value) => this.column = (short)value;

    internal bool Pinned() => (this.Flags & CellFlags.Pinned) != 0;

    internal void Pinned(bool value)
    {
        if (value)
        {
            this.Flags |= CellFlags.Pinned;
        }
        else
        {
            this.Flags &= ~CellFlags.Pinned;
        }
    }

    internal bool Selected() => (this.Flags & CellFlags.Selected) != 0;

    internal void Selected(bool value)
    {
        if (value)
        {
            this.Flags |= CellFlags.Selected;
        }
        else
        {
            this.Flags &= ~CellFlags.Selected;
        }
    }

    internal bool Highlighted() => (this.Flags & CellFlags.Highlighted) != 0;

    internal void Highlighted(bool value)
    {
        if (value)
        {
            this.Flags |= CellFlags.Highlighted;
        }
        else
        {
            this.Flags &= ~CellFlags.Highlighted;
        }
    }

    internal bool Marked() => (this.Flags & CellFlags.Marked) != 0;

    internal void Marked(bool value)
    {
        if (value)
        {
            this.Flags |= CellFlags.Marked;
        }
        else
        {
            this.Flags &= ~CellFlags.Marked;
        }
    }

    internal int Row() => this.row;

    internal void Row(int value) => this.row = value;

    internal void Offset(int rows, int columns)
    {
        this.row += rows;
        this.column = (short)(this.column + columns);
    }

    internal void SetPosition(int row, int column)
    {
        this.row = row;
        this.column = (short)column;
    }

    /// <summary>
    /// Clears both bits in one write and leaves Selected and Highlighted as they were.
    /// </summary>
    internal void ClearPinnedAndMarked() => this.Flags &= ~(CellFlags.Pinned | CellFlags.Marked);

    private CellFlags Flags
    {
        get => (CellFlags)this.flags;
        set => this.flags = (byte)value;
    }

    [Flags]
    private enum CellFlags
    {
        Pinned = 0x1,
        Marked = 0x2,
        Selected = 0x4,
        Highlighted = 0x8,
    }
}
