/// <summary>
/// Drag tool with a fixed const_5 cursor whose CanHandle always returns false. A press begins the
/// drag, pointer moves and scroll steps of 5 or more update it, and release commits it and hands
/// control back to a parent tool if one is set.
/// </summary>
internal abstract class FillToolBase : ThresholdDragTool
{
    internal FillToolBase(SheetInputHandler handler, ShapeEditorBase editor) : base(handler, editor)
    {
    }

    internal override CursorKind GetDefaultResult(SlotLayout slot)
    {
        return CursorKind.const_5;
    }

    internal override bool CanHandle(SlotLayout slot)
    {
        return false;
    }

    internal override void TryGetChildTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetChildTool(slot, out nextTool);
        this.BeginDrag();
    }

    internal override void OnScroll(int step)
    {
        base.OnScroll(step);
        // Steps below 5 are ignored, and this path updates the fill without the lock that pointer
        // moves take.
        if (step >= 5)
        {
            this.GetShapeContainer().ScrollIntoView(this.GetVisibleRowCount(), this.GetVisibleColumnCount());

            this.UpdateFill();
        }
    }

    internal override void OnPointerMove(SlotLayout slot)
    {
        base.OnPointerMove(slot);

        this.GetShapeContainer().SetHover(this.GetVisibleRowCount(), this.GetVisibleColumnCount());

        this.UpdateFillLocked();
    }

    internal override void TryGetNextTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetNextTool(slot, out nextTool);
        this.CommitDrag();
        if (this.GetParentTool() != null)
        {
            nextTool = this.GetParentTool();
            // The link is cleared after hand-back so the same parent is not returned again on a
            // later release.
            this.SetParentTool(null);
        }
        slot.WriteEnabled(true);
    }

    private void UpdateFill()
    {
        // The same pair is sent twice: first column 3 and cell count 4 give UpdateDrag(3, 4, 3, 4,
        // Empty).
        this.UpdateDrag(this.GetFirstColumn(), this.GetCellCount(), this.GetFirstColumn(), this.GetCellCount(), LayoutRegion.Empty);
    }

    private void UpdateFillLocked()
    {
        this.AcquireLock();
        try
        {
            this.UpdateFill();
        }
        finally
        {
            this.ReleaseLock4();
        }
    }
}
