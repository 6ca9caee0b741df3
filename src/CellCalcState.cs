/// <summary>
/// Holds two flag sets named for borders, one named for view options, and a kind and index for each
/// of the row and column axes; callers add or clear bits, and HasChanges reports whether anything
/// is set. The BorderFlags.Bottom bit is tied to both axes: adding it sets both kinds to Justify,
/// and clearing it sets both to General, with both indexes set to -1 either way. SetAxisKind sets
/// the kind and index for one axis, passing the index through the GridLayout's clamp first.
/// </summary>
internal class CellCalcState
{
    private BorderFlags primaryFlags;

    private ViewFlags secondaryFlags;

    private BorderFlag stateFlags;

    private AlignKind rowKind;

    private AlignKind columnKind;

    private int rowIndex;

    private int columnIndex;

    internal bool HasChanges()
    {
        // Short-circuits left to right, so the later checks run only while the earlier ones are
        // false; an axis counts as a change whenever its kind has a non-zero value.
        return this.HasPrimaryFlags() || this.HasAxisKind() || this.HasSecondaryFlags() || this.HasExtendedFlags();
    }

    internal bool HasExtendedFlags()
    {
        return this.stateFlags != 0;
    }

    internal bool HasPrimaryFlags()
    {
        return this.primaryFlags != 0;
    }

    internal bool HasSecondaryFlags()
    {
        return this.secondaryFlags != 0;
    }

    /// <summary>
    /// Each single-bit query below masks one BorderFlag value against stateFlags, so it is true
    /// whenever that bit is set, whatever the other bits are.
    /// </summary>
    internal bool HasFlagOne()
    {
        return (this.stateFlags & BorderFlag.flag_1) != 0;
    }

    internal bool HasFlagTwo()
    {
        return (this.stateFlags & BorderFlag.flag_2) != 0;
    }

    internal bool HasFlagThree()
    {
        return (this.stateFlags & BorderFlag.flag_3) != 0;
    }

    internal bool HasFlagEleven()
    {
        return (this.stateFlags & BorderFlag.flag_11) != 0;
    }

    internal bool HasFlagFour()
    {
        return (this.stateFlags & BorderFlag.flag_4) != 0;
    }

    internal bool HasFlagSix()
    {
        return (this.stateFlags & BorderFlag.flag_6) != 0;
    }

    internal bool HasFlagSeven()
    {
        return (this.stateFlags & BorderFlag.flag_7) != 0;
    }

    internal bool HasFlagEight()
    {
        return (this.stateFlags & BorderFlag.flag_8) != 0;
    }

    internal bool HasFlagNine()
    {
        return (this.stateFlags & BorderFlag.flag_9) != 0;
    }

    internal bool HasFlagTen()
    {
        return (this.stateFlags & BorderFlag.flag_10) != 0;
    }

    internal bool HasFlagFive()
    {
        return (this.stateFlags & BorderFlag.flag_5) != 0;
    }

    /// <summary>
    /// These three queries test the Left, Right and Top bits of primaryFlags; Bottom has no query
    /// of its own and is seen only through its effect on the axes.
    /// </summary>
    internal bool HasPrimaryFlagThree()
    {
        return (this.primaryFlags & BorderFlags.Left) != 0;
    }

    internal bool HasPrimaryFlagFour()
    {
        return (this.primaryFlags & BorderFlags.Right) != 0;
    }

    internal bool HasPrimaryFlagOne()
    {
        return (this.primaryFlags & BorderFlags.Top) != 0;
    }

    internal bool HasAxisKind()
    {
        return this.HasPrimaryAxis() || this.HasSecondaryAxis();
    }

    internal bool HasPrimaryAxis()
    {
        return this.rowKind != 0;
    }

    internal bool HasSecondaryAxis()
    {
        return this.columnKind != 0;
    }

    internal bool HasSecondaryFlagOne()
    {
        return (this.secondaryFlags & ViewFlags.Grid) != 0;
    }

    internal bool HasSecondaryFlagTwo()
    {
        return (this.secondaryFlags & ViewFlags.Ruler) != 0;
    }

    internal bool HasSecondaryFlagFour()
    {
        return (this.secondaryFlags & ViewFlags.Zoom) != 0;
    }

    internal bool HasSecondaryFlagThree()
    {
        return (this.secondaryFlags & ViewFlags.Headings) != 0;
    }

    /// <summary>
    /// After Bottom is added or cleared this reads -1 until SetRowIndex or SetAxisKind stores a new
    /// value.
    /// </summary>
    internal int GetRowIndex()
    {
        return this.rowIndex;
    }

    internal void SetRowIndex(int value)
    {
        this.rowIndex = value;
    }

    internal int GetColumnIndex()
    {
        return this.columnIndex;
    }

    internal void SetColumnIndex(int value)
    {
        this.columnIndex = value;
    }

    internal AlignKind GetRowKind()
    {
        return this.rowKind;
    }

    internal AlignKind GetColumnKind()
    {
        return this.columnKind;
    }

    internal ViewFlags GetSecondaryFlags()
    {
        return this.secondaryFlags;
    }

    internal BorderFlag GetStateFlags()
    {
        return this.stateFlags;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    internal void TraceState()
    {
    }

    internal void ClearStateFlags(BorderFlag flags)
    {
        // Clears only the given bits; bits not already set stay unset, and passing 0 changes
        // nothing.
        this.stateFlags &= ~flags;
    }

    internal void ClearPrimaryFlags(BorderFlags flags)
    {
        this.primaryFlags &= ~flags;
        // The axis reset runs whenever Bottom is in the argument, even if Bottom was not set
        // before the call.
        if ((flags & BorderFlags.Bottom) != 0)
        {
            this.ResetRowIndex();
            this.ResetColumnIndex();
        }
    }

    internal void ResetColumnIndex()
    {
        this.columnKind = AlignKind.General;
        this.columnIndex = -1;
    }

    internal void ResetRowIndex()
    {
        this.rowKind = AlignKind.General;
        this.rowIndex = -1;
    }

    internal void ClearSecondaryFlags(ViewFlags flags)
    {
        this.secondaryFlags &= ~flags;
    }

    internal void AddStateFlags(BorderFlag flags)
    {
        this.stateFlags |= flags;
    }

    internal void AddPrimaryFlags(BorderFlags flags)
    {
        this.primaryFlags |= flags;
        // Adding Bottom overwrites any kind and index stored by SetAxisKind, so a call to
        // SetAxisKind made before it is lost.
        if ((flags & BorderFlags.Bottom) != 0)
        {
            this.columnKind = AlignKind.Justify;
            this.rowKind = AlignKind.Justify;
            this.columnIndex = -1;
            this.rowIndex = -1;
        }
    }

    internal void AddSecondaryFlags(ViewFlags flags)
    {
        this.secondaryFlags |= flags;
    }

    internal void ApplyFlags(BorderFlags primary, ViewFlags secondary, BorderFlag state)
    {
        // Primary goes first, so its Bottom handling resets the axes; the secondary and state sets
        // never touch the axes.
        this.AddPrimaryFlags(primary);
        this.AddSecondaryFlags(secondary);
        this.AddStateFlags(state);
    }

    internal void SetAxisKind(GridLayout layout, AlignKind kind, bool isColumn, int index)
    {
        // Only the named axis changes; the other axis keeps its kind and index.
        if (isColumn)
        {
            this.columnKind = kind;
            // The caller's index is never stored as given; the layout's clamp decides the final
            // value.
            this.columnIndex = layout.ClampScrollRow(index);
            return;
        }
        this.rowKind = kind;
        this.rowIndex = layout.ClampScrollColumn(index);
    }
}
