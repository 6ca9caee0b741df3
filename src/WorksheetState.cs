/*
 * Holds four independent flag sets, Access, DirtyFlags, Sharing and ViewSyncMode, plus a
 * SheetModel created in the constructor. Each single-bit query tests one bit with a bitwise AND,
 * and the Add and Remove methods set or clear bits with OR and AND-NOT. HasAny queries test a
 * whole set for nonzero; HasAnyOptionOrHostFlag also asks the model for a pending mode when no
 * dirty flag is set. The LogState methods have empty bodies and carry Conditional("DEBUG"), so
 * calls to them are dropped from builds without DEBUG.
 */
using System.Diagnostics;

internal class WorksheetState
{
    /// <summary>
    /// The enum fields start at zero, so every flag query returns false until bits are added.
    /// </summary>
    private Access access;
    private DirtyFlags dirtyFlags;
    private Sharing sharing;
    private ViewSyncMode viewSyncMode;
    /// <summary>
    /// Assigned only in the constructor; ResetHost changes its mode in place.
    /// </summary>
    private SheetModel sheetModel;

    internal WorksheetState()
    {
        this.sheetModel = new SheetModel();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasMainFlagOne()
    {
        // Each query tests one bit, so other bits in the same set never affect its result.
        return (this.access & Access.Reader) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasMainFlagTwo()
    {
        return (this.access & Access.Writer) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasBehaviorFlagOne()
    {
        return (this.viewSyncMode & ViewSyncMode.flag_1) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasBehaviorFlagTwo()
    {
        return (this.viewSyncMode & ViewSyncMode.flag_2) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionFour()
    {
        return (this.dirtyFlags & DirtyFlags.flag_4) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionSeven()
    {
        return (this.dirtyFlags & DirtyFlags.flag_7) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionEight()
    {
        return (dirtyFlags & DirtyFlags.flag_8) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionNine()
    {
        return (dirtyFlags & DirtyFlags.flag_9) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionTen()
    {
        return (dirtyFlags & DirtyFlags.flag_10) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionEleven()
    {
        return (dirtyFlags & DirtyFlags.flag_11) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionTwo()
    {
        return (dirtyFlags & DirtyFlags.flag_2) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsHostReady()
    {
        // Reads the model's mode rather than a flag field.
        return sheetModel.IsModeA();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionFive()
    {
        return (dirtyFlags & DirtyFlags.flag_5) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionThree()
    {
        return (dirtyFlags & DirtyFlags.flag_3) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionSix()
    {
        return (dirtyFlags & DirtyFlags.flag_6) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOptionOne()
    {
        return (dirtyFlags & DirtyFlags.flag_1) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasModeOne()
    {
        return (sharing & Sharing.Read) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasModeTwo()
    {
        return (sharing & Sharing.Write) != 0;
    }

    /// <summary>
    /// True when the Writer access bit is set, and otherwise only when flag_1 is set among the
    /// dirty flags.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasMainFlagTwoOrOptionOne()
    {
        if (!this.HasMainFlagTwo())
        {
            return this.HasOptionOne();
        }
        return true;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasAnyBehaviorFlag()
    {
        // True if any bit in the set is on.
        return this.viewSyncMode != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasAnyOptionOrHostFlag()
    {
        // Example: with dirtyFlags at 0 the answer comes from the model's HasPendingMode; with any
        // dirty bit set it is true without asking the model.
        if (this.dirtyFlags == 0)
        {
            return this.sheetModel.HasPendingMode();
        }
        return true;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasAnyMode()
    {
        return this.sharing != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasAnyMainFlag()
    {
        return this.access != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SheetModel GetHost()
    {
        return this.sheetModel;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal DirtyFlags GetOptions()
    {
        return this.dirtyFlags;
    }

    /// <summary>
    /// Calls are compiled out unless DEBUG is defined, and even then the body does nothing.
    /// </summary>
    [Conditional("DEBUG")]
    internal void LogStateOne()
    {
    }

    [Conditional("DEBUG")]
    internal void LogStateTwo()
    {
    }

    [Conditional("DEBUG")]
    internal void LogStateThree()
    {
    }

    [Conditional("DEBUG")]
    internal void LogStateFour()
    {
    }

    internal void RemoveBehaviorFlags(ViewSyncMode A_0)
    {
        // Example: with flag_1 and flag_2 set, removing flag_1 leaves only flag_2; bits not in the
        // argument are untouched, and removing 0 changes nothing.
        this.viewSyncMode &= ~A_0;
    }

    internal void RemoveOptions(DirtyFlags A_0)
    {
        this.dirtyFlags &= ~A_0;
    }

    internal void RemoveModes(Sharing A_0)
    {
        this.sharing &= ~A_0;
    }

    internal void RemoveMainFlags(Access A_0)
    {
        this.access &= ~A_0;
    }

    internal void AddBehaviorFlags(ViewSyncMode A_0)
    {
        // OR makes adding a bit that is already set a no-op.
        this.viewSyncMode |= A_0;
    }

    internal void AddOptions(DirtyFlags A_0)
    {
        this.dirtyFlags |= A_0;
    }

    internal void AddModes(Sharing A_0)
    {
        this.sharing |= A_0;
    }

    internal void AddMainFlags(Access A_0)
    {
        this.access |= A_0;
    }

    internal void ResetHost()
    {
        // Changes only the model; all four flag sets keep their bits.
        this.sheetModel.SetModeA();
    }
}
