/// <summary>
/// Resize drag for a shape handle. CanHandle stores the handle region, and every later step reads
/// the handle position from it.
/// </summary>
internal abstract class PositionToolBase : ThresholdDragTool
{
    private LayoutRegion region;

    internal PositionToolBase(SheetInputHandler handler, ShapeEditorBase editor) : base(handler, editor)
    {
    }

    internal override CursorKind GetDefaultResult(SlotLayout slot)
    {
        switch (this.GetHandlePosition())
        {
            case HandlePosition.const_4: case HandlePosition.const_5: return CursorKind.const_9;
            case HandlePosition.const_3: case HandlePosition.const_6: return CursorKind.const_6;
            case HandlePosition.const_2: case HandlePosition.const_7: return CursorKind.const_7;
            case HandlePosition.const_1: case HandlePosition.const_8: return CursorKind.const_8;
        }
        return CursorKind.const_5;
    }

    internal override bool CanHandle(SlotLayout slot)
    {
        this.region = this.GetShapeItem().method_39(slot.ReadOffsetX(), slot.ReadOffsetY());
        // An empty region means no handle lies under the pointer.
        return !this.region.IsEmpty();
    }

    internal override void TryGetChildTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetChildTool(slot, out nextTool);
        // The drag starts only when method_37 is true.
        if (this.GetRangeInfo().method_37())
        {
            this.BeginDrag();
        }
    }

    internal override void OnScroll(int step)
    {
        base.OnScroll(step);
        // Scroll steps below 5 leave the position unchanged.
        if (step >= 5)
        {
            this.GetShapeContainer().imethod_2(this.GetVisibleRowCount(), this.GetVisibleColumnCount());

            this.UpdatePosition();
        }
    }

    internal override void OnPointerMove(SlotLayout slot)
    {
        base.OnPointerMove(slot);

        this.GetShapeContainer().imethod_1(this.GetVisibleRowCount(), this.GetVisibleColumnCount());

        // Pointer moves update under the lock, and ReleaseLock4 runs even if the update throws.
        this.UpdatePositionLocked();
    }

    internal override void TryGetNextTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetNextTool(slot, out nextTool);
        this.CommitDrag();
        slot.WriteEnabled(true);
    }

    [System.Runtime.CompilerServices.SpecialName]
    private HandlePosition GetHandlePosition()
    {
        return this.region.GetMode();
    }

    /// <summary>
    /// Corner handles move two edges and side handles move one. The column value goes to left or
    /// right, and the count goes to top or bottom. For example, const_1 moves left and top, and
    /// const_8 moves right and bottom. Any other position passes all zeros.
    /// </summary>
    private void UpdatePosition()
    {
        int leftDelta = 0;
        int topDelta = 0;
        int rightDelta = 0;
        int bottomDelta = 0;
        switch (this.GetHandlePosition())
        {
            case HandlePosition.const_1:
                leftDelta = this.GetFirstColumn();
                topDelta = this.GetCellCount();
                break;

            case HandlePosition.const_2:
                topDelta = this.GetCellCount();
                break;

            case HandlePosition.const_3:
                rightDelta = this.GetFirstColumn();
                topDelta = this.GetCellCount();
                break;

            case HandlePosition.const_4:
                leftDelta = this.GetFirstColumn();
                break;

            case HandlePosition.const_5:
                rightDelta = this.GetFirstColumn();
                break;

            case HandlePosition.const_6:
                leftDelta = this.GetFirstColumn();
                bottomDelta = this.GetCellCount();
                break;

            case HandlePosition.const_7:
                bottomDelta = this.GetCellCount();
                break;

            case HandlePosition.const_8:
                rightDelta = this.GetFirstColumn();
                bottomDelta = this.GetCellCount();
                break;
        }

        // The stored region is passed along so the drag applies to the handle picked in CanHandle.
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
            this.ReleaseLock4();
        }
    }
}
