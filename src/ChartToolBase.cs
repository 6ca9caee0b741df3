/// <summary>
/// Routes pointer input for a chart: it is always suspended, always shows the Move cursor and
/// accepts points inside its layout. A press first lets the view resolve a tool. Only when that
/// fails does it open the chart explorer for index 2, or forward the point to the source and retry
/// with itself as owner. Release marks the slot enabled when Sync returns true.
/// </summary>
internal abstract class ChartToolBase : ObjectTool
{
    internal ChartToolBase(SheetInputHandler handler, ChartBuilderBase builder) : base(handler, builder) { }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool IsSuspended()
    {
        return true;
    }

    internal override CursorKind GetDefaultResult(SlotLayout slot)
    {
        return CursorKind.Move;
    }

    internal override bool CanHandle(SlotLayout slot)
    {
        return this.GetLayout().Contains(slot.ReadOffsetX(), slot.ReadOffsetY());
    }

    internal override void TryGetChildTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetChildTool(slot, out nextTool);
        if (!this.IsSelectionActive() && !this.IsInEditMode())
        {
            return;
        }

        // The first attempt passes no owner and false; the retry after Update passes this tool and
        // true.
        if (!this.GetView().TryResolveTool(out nextTool, null, false))
        {
            if (slot.ReadFirstIndex() == 2)
            {
                if (this.IsSelectionActive() && this.GetLockManager().AllowChartExplorer)
                {
                    this.FindNamedRange("ChartExplorer");
                }
            }
            else
            {
                this.GetSource().Update(slot.ReadOffsetX(), slot.ReadOffsetY(), ActionKind.Mouse, ActionFlags.flag_0, Targets.Cells | Targets.Shapes);
                if (this.IsInEditMode())
                {
                    this.GetSource().Sync();
                }
                this.GetView().TryResolveTool(out nextTool, this, true);
            }
        }
    }

    internal override void TryGetNextTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetNextTool(slot, out nextTool);
        if (this.GetSource().Sync())
        {
            slot.WriteEnabled(true);
        }
    }
}
