/// <summary>
/// Resize-handle tool: CanHandle stores the layout region under the pointer, and that region's mode
/// decides both the cursor and which edges a drag moves. A press begins the drag only when editing
/// is allowed. Pointer moves update it under a lock, scroll steps of 5 or more scroll the view and
/// update it without one, and release commits it. The stored region is also passed to every drag
/// update.
/// </summary>
internal abstract class PositionToolBase : ThresholdDragTool
{
    /// <summary>
    /// Set by each CanHandle call; empty when no region lies under the pointer.
    /// </summary>
    private LayoutRegion region;

    internal PositionToolBase(SheetInputHandler handler, ShapeEditorBase editor) : base(handler, editor)
    {
    }

    internal override CursorKind GetDefaultResult(SlotLayout slot)
    {
        // Opposite handles share a cursor: TopRight and BottomLeft lie on one diagonal and both
        // give ResizeNESW. Any mode outside the eight handles gives const_5.
        switch (this.GetHandlePosition())
        {
            case HandlePosition.MiddleLeft: case HandlePosition.MiddleRight: return CursorKind.ResizeWE;
            case HandlePosition.TopRight: case HandlePosition.BottomLeft: return CursorKind.ResizeNESW;
            case HandlePosition.TopCenter: case HandlePosition.BottomCenter: return CursorKind.ResizeNS;
            case HandlePosition.TopLeft: case HandlePosition.BottomRight: return CursorKind.ResizeNWSE;
        }
        return CursorKind.const_5;
    }

    internal override bool CanHandle(SlotLayout slot)
    {
        this.region = this.GetShapeItem().GetCellAt(slot.ReadOffsetX(), slot.ReadOffsetY());
        return !this.region.IsEmpty();
    }

    internal override void TryGetChildTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetChildTool(slot, out nextTool);
        // The drag starts only when CanEnterEdit is true.
        if (this.GetRangeInfo().CanEnterEdit())
        {
            this.BeginDrag();
        }
    }

    internal override void OnScroll(int step)
    {
        base.OnScroll(step);
        // Steps below 5 change nothing here.
        if (step >= 5)
        {
            this.GetShapeContainer().ScrollIntoView(this.GetVisibleRowCount(), this.GetVisibleColumnCount());

            this.UpdatePosition();
        }
    }

    internal override void OnPointerMove(SlotLayout slot)
    {
        base.OnPointerMove(slot);

        this.GetShapeContainer().SetHover(this.GetVisibleRowCount(), this.GetVisibleColumnCount());

        this.UpdatePositionLocked();
    }

    internal override void TryGetNextTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetNextTool(slot, out nextTool);
        this.CommitDrag();
        // Release never replaces nextTool with a parent; it only commits the drag and marks the
        // slot enabled.
        slot.WriteEnabled(true);
    }

    [System.Runtime.CompilerServices.SpecialName]
    private HandlePosition GetHandlePosition()
    {
        return this.region.GetMode();
    }

    /// <summary>
    /// Corner handles move two edges and side handles move one. The column value goes to left or
    /// right, and the count goes to top or bottom. For example, TopLeft moves left and top, and
    /// BottomRight moves right and bottom. Any other position passes all zeros.
    /// </summary>
    private void UpdatePosition()
    {
        // All four deltas start at zero, so edges the handle does not touch are passed as zero.
        int leftDelta = 0;
        int topDelta = 0;
        int rightDelta = 0;
        int bottomDelta = 0;
        switch (this.GetHandlePosition())
        {
            case HandlePosition.TopLeft:
                leftDelta = this.GetFirstColumn();
                topDelta = this.GetCellCount();
                break;

            case HandlePosition.TopCenter:
                topDelta = this.GetCellCount();
                break;

            case HandlePosition.TopRight:
                rightDelta = this.GetFirstColumn();
                topDelta = this.GetCellCount();
                break;

            case HandlePosition.MiddleLeft:
                leftDelta = this.GetFirstColumn();
                break;

            case HandlePosition.MiddleRight:
                rightDelta = this.GetFirstColumn();
                break;

            case HandlePosition.BottomLeft:
                leftDelta = this.GetFirstColumn();
                bottomDelta = this.GetCellCount();
                break;

            case HandlePosition.BottomCenter:
                bottomDelta = this.GetCellCount();
                break;

            case HandlePosition.BottomRight:
                // With first column 3 and cell count 2, BottomRight sends UpdateDrag(0, 0, 3, 2,
                // region).
                rightDelta = this.GetFirstColumn();
                bottomDelta = this.GetCellCount();
                break;
        }

        this.UpdateDrag(leftDelta, topDelta, rightDelta, bottomDelta, this.region);
    }

    private void UpdatePositionLocked()
    {
        this.AcquireLock();
        try
        {
            this.UpdatePosition();
        }
        finally
        {
            // Released in finally so the lock is freed even when UpdatePosition throws.
            this.ReleaseLock4();
        }
    }
}
