/*
 * Drives selection changes inside a chart view. It holds the chart layout model handed over by
 * AttachModel or HitTest, shifts hit-test slots by stored offsets, and tracks whether a pointer or
 * keyboard action is in progress. Update starts an action, which disables the model. Sync ends the
 * action, re-enables the model and moves the chart's selection to the update target.
 */
using SpreadsheetGear;

internal abstract class ChartBuilderBase {
    private ICellView host;

    private ViewControllerBase context;

    private ChartLayoutController rangeInfo;

    private WorkbookCommandHandler indicatorFillHandler;

    private InteractionTool rangeFillHandler;

    private ActionKind actionKind;

    private ActionFlags actionFlags;

    private int fillX;

    private int filly;

    internal abstract WorkbookCommandHandler CreatePrimaryRenderer();

    internal abstract InteractionTool CreateHitTester(RendererMode mode);

    /// <summary>
    /// Both abstract factories run here, before any derived constructor body, so their overrides
    /// must not depend on derived-class fields.
    /// </summary>
    internal ChartBuilderBase(ViewControllerBase context, ICellView host)
    {
        this.context = context;
        this.host = host;
        this.indicatorFillHandler = this.CreatePrimaryRenderer();
        this.rangeFillHandler = this.CreateHitTester(RendererMode.Default);
        this.actionKind = ActionKind.None;
        this.actionFlags = ActionFlags.None;
    }

    internal ChartAdapter ModelSettings() {
        return this.Model().GetChartView();
    }

    internal ICellView Host() {
        return this.host;
    }

    /// <summary>
    /// Null until AttachModel or HitTest stores a model. ModelSettings, ModelMetrics and SetAction
    /// all call through it, so one of those two must run first.
    /// </summary>
    internal ChartLayoutController Model() {
        return this.rangeInfo;
    }

    internal CellEditController Layout() {
        return this.ContextSheet().GetNotifier();
    }

    internal bool HasModel()
    {
        return this.rangeInfo != null;
    }

    internal bool IsUpdating()
    {
        return this.actionKind != ActionKind.None;
    }

    internal KeyHandlerBase Palette() {
        return this.ContextEvents().GetDefaultKeyHandler();
    }

    internal SheetInputHandler Styles()
    {
        return this.ContextEvents().GetDefaultInputHandler();
    }

    internal ChartUpdateDescriptor ModelMetrics() {
        return this.Model().GetUpdateDescriptor();
    }

    internal ViewControllerBase Context() {
        return this.context;
    }

    internal WorkbookSetContext ContextSheet() {
        return Context().GetSortService();
    }

    internal IApplicationWindow ContextEvents()
    {
        return this.Context().GetHost();
    }

    internal WorkbookCommandHandler AttachModel(
      ChartLayoutController model)
    {
        this.rangeInfo = model;
        return this.indicatorFillHandler;
    }

    /// <summary>
    /// Stores the model and the offsets, which later Offset calls reuse, then asks the range tool
    /// about the shifted slot. A null result means the tool does not handle the slot.
    /// </summary>
    internal InteractionTool HitTest(
      ChartLayoutController rangeInfo,
      SlotLayout drawing,
      int offsetX,
      int offsetY)
    {
        this.rangeInfo = rangeInfo;
        this.fillX = offsetX;
        this.filly = offsetY;
        drawing = this.Offset(drawing);
        if (this.rangeFillHandler.CanHandle(drawing))
            return this.rangeFillHandler;
        return null;
    }

    internal bool Update(
      int x,
      int y,
      ActionKind kind,
      ActionFlags flags,
      Targets targets)
    {
        this.SetAction(kind, flags);
        bool flag;
        // Pointer actions try the host's shape selection and then a model hit at (x, y). Keyboard
        // actions use the non-short-circuit |, so both the host call and CommitTarget always run.
        // The host is invalidated only when something changed.
        if (kind != ActionKind.Keyboard)
        {
            flag = this.host.SelectChartShape();
            if (this.Model().Select(RecalcMode.Manual, ChartElementKind.None, x, y))
                flag = true;
        }
        else
            flag = this.host.Chart() | this.ModelMetrics().CommitTarget();
        if (flag)
            this.Host().Invalidate(targets);
        return flag;
    }

    internal bool Sync()
    {
        if (this.IsUpdating())
        {
            this.host.ChartInfo();
            this.SetAction(ActionKind.None, ActionFlags.None);
            // Once the action is cleared, the chart selection is moved to the update target only
            // when the two element kinds differ.
            ChartAdapter.SelectionState selectionState = this.ModelSettings().GetSelection();
            ChartElementKind current = selectionState.GetElementKind();
            ChartElementKind target = this.ModelMetrics().GetTargetKind();
            if (current != target)
                selectionState.Select(target);
            return true;
        }
        return false;
    }

    internal SlotLayout Offset(SlotLayout slot)
    {
        // Builds a new slot only when an offset is set. For example, stored offsets (-10, -20)
        // turn slot offsets (15, 30) into (5, 10).
        if (this.fillX != 0 || this.filly != 0)
            slot = new SlotLayout(slot.ReadKind(), slot.ReadFirstIndex(), slot.ReadOffsetX() + this.fillX, slot.ReadOffsetY() + this.filly, slot.ReadLastIndex());
        return slot;
    }

    private void AcquireLock()
    {
        this.ContextEvents().GetLock();
    }

    private void ReleaseLock()
    {
        this.ContextEvents().ReleaseLock();
    }

    private void SetAction(ActionKind state, ActionFlags flags)
    {
        this.actionKind = state;
        this.actionFlags = flags;
        // The model accepts input only while no action is active.
        this.Model().SetEnabled(this.actionKind == ActionKind.None);
    }

}
