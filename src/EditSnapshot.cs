/*
 * A ShapeElement that pairs formatting runs with the EditSession it belongs to, plus a caret
 * offset, a bounds stamp and locked and restored flags. ResolveKind derives the element kind from
 * the session's current mode, so the session must be set before it is called. CopyFrom,
 * MergeRangeFrom and CreateNamed move state between snapshots through the base element's
 * formatting runs.
 */
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Formulas;

internal class EditSnapshot : ShapeElement
{
    private EditSession session;
    private bool isLocked;
    private bool isRestored;
    private int caretOffset;
    private IntRectangle stamp;
    [SpecialName]
    internal EditSession Session()
    {
        return session;
    }

    [SpecialName]
    internal void Session(EditSession value)
    {
        session = value;
    }

    [SpecialName]
    internal LineStyle3 SessionState()
    {
        return this.Session().GetMode();
    }

    [SpecialName]
    internal bool IsLocked()
    {
        return isLocked;
    }

    [SpecialName]
    internal void IsLocked(bool value)
    {
        isLocked = value;
    }

    [SpecialName]
    internal bool IsRestored()
    {
        return isRestored;
    }

    [SpecialName]
    internal void IsRestored(bool value)
    {
        isRestored = value;
    }

    [SpecialName]
    internal int CaretOffset()
    {
        return caretOffset;
    }

    [SpecialName]
    internal void CaretOffset(int value)
    {
        caretOffset = value;
    }

    [SpecialName]
    internal IntRectangle Stamp()
    {
        return stamp;
    }

    [SpecialName]
    internal void Stamp(IntRectangle value)
    {
        stamp = value;
    }

    [SpecialName]
    internal override ElementKind GetElementKind()
    {
        return ElementKind.const_5;
    }

    /// <summary>
    /// Dashed maps to const_20, Dotted to const_21 and every other mode to const_19, while
    /// GetElementKind stays fixed at const_5.
    /// </summary>
    [SpecialName]
    internal override ElementKind ResolveKind()
    {
        switch (this.SessionState())
        {
        case LineStyle3.Dashed:
            return ElementKind.const_20;
        case LineStyle3.Dotted:
            return ElementKind.const_21;
        default:
            return ElementKind.const_19;
        }
    }

    /// <summary>
    /// Copies the base element plus stamp, restored flag and caret offset; the session reference
    /// and isLocked keep this instance's values.
    /// </summary>
    internal void CopyFrom(EditSnapshot source)
    {
        base.CopyFrom(source);
        Stamp(source.Stamp());
        IsRestored(source.IsRestored());
        CaretOffset(source.CaretOffset());
    }

    /// <summary>
    /// Copies only the formatting runs; CanMergeWith below is true when both snapshots' runs match.
    /// </summary>
    internal void MergeRangeFrom(EditSnapshot other)
    {
        get_Formatting().CopyFrom(other.get_Formatting());
    }

    internal bool CanMergeWith(EditSnapshot other)
    {
        return get_Formatting().HasSameRunsAs(other.get_Formatting());
    }

    /// <summary>
    /// Builds a fresh, reset snapshot whose first character style copies this one's first style
    /// with its text replaced by name; no other runs and no session are carried over.
    /// </summary>
    internal EditSnapshot CreateNamed(string name, bool flag)
    {
        EditSnapshot snapshot = new EditSnapshot();
        snapshot.Reset();
        CellStyle.CharacterRuns sourceRuns = this.get_Formatting();
        CellStyle.CharacterRuns targetRuns = snapshot.get_Formatting();
        CellStyle sourceStyle = sourceRuns.First;
        CellStyle targetStyle = targetRuns.First;
        targetStyle.CopyFrom(sourceStyle);
        targetStyle.Text = name;
        return snapshot;
    }

    internal override void ResetBounds()
    {
        // Clearing the bounds also sets Stamp to IntRectangle.Empty.
        base.ResetBounds();
        Stamp(IntRectangle.Empty);
    }

    /// <summary>
    /// Setting the offset this way also marks the snapshot restored, unlike the plain CaretOffset
    /// setter.
    /// </summary>
    internal void SetCaretOffset(int offset)
    {
        CaretOffset(offset);
        IsRestored(true);
    }
}
