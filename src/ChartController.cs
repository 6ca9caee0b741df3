/*
 * Presents a chart sheet as a view element that owns a chart layout model, a tab-bar element for
 * the background, and a builder that handles chart selection. PrepareLayout measures the viewport
 * once and sizes the layout to it. GetTool and Draw convert between view and chart coordinates
 * using the viewport origin. Each invalidation strips the relayout and selection-reload flags
 * again, so they never stay pending here.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System.Windows.Forms;

internal abstract class ChartController : ChartElementBase, IChartHost, ICellView {
    private ChartBuilderBase builder;
    private ChartLayoutController layout;
    private TabBarElement tabBar;
    private IntRectangle viewport;
    private InteractionTool hitTool;

    internal abstract ChartBuilderBase CreateBuilder();

    internal abstract InteractionTool CreateHitTesterForController();

    /// <summary>
    /// The layout is created before the abstract factories run, and those factories run before any
    /// derived constructor body.
    /// </summary>
    internal ChartController(ViewControllerBase controller)
      : base(controller)
    {
        this.layout = new ChartLayoutController(this);
        this.tabBar = new TabBarElement();
        this.builder = this.CreateBuilder();
        this.hitTool = this.CreateHitTesterForController();
    }

    internal IChart Chart2()
    {
        return this.ChartSheet().Chart;
    }

    internal ChartAdapter Settings()
    {
        return (ChartAdapter)this.Chart2();
    }

    internal ChartUpdateFlags ChartOptions()
    {
        return this.Model().GetUpdateState();
    }

    internal ChartLayoutController Model()
    {
        return this.layout;
    }

    internal IntRectangle Viewport()
    {
        return this.viewport;
    }

    internal IChartSheet ChartSheet()
    {
        return this.GetSheetInfo().GetChartSheet();
    }

    internal ChartSheetView ChartSheetModel()
    {
        return (ChartSheetView)this.ChartSheet();
    }

    internal override IWorksheetWindowInfo GetWindowInfo()
    {
        return this.ChartSheetModel().GetSheet().GetWindowInfo();
    }

    internal override bool HasPendingWork()
    {
        return this.ChartOptions().HasAnyFlag();
    }

    internal override string GetSelectionDescription()
    {
        return "";
    }

    internal override string GetNameBoxText()
    {
        // While the builder has an action in progress, the name box shows the pending target
        // element instead of the current selection.
        return ChartPositionHelper.GetElementName(this.builder.IsUpdating() ? this.builder.ModelMetrics().GetTargetKind() : this.Selection().GetElementKind());
    }

    internal ChartAdapter.SelectionState Selection() {
        return this.Settings().GetSelection();
    }

    /// <summary>
    /// The sheet-only flags are always dropped, but the viewport is only computed while empty;
    /// ResetViewport clears it so the next call measures again.
    /// </summary>
    internal override void PrepareLayout(PendingState state)
    {
        this.DropSheetFlags();
        if (!this.viewport.IsEmpty())
            return;
        int num1 = this.GetLeft();
        int num2 = this.GetTop();
        int num3 = this.GetRight();
        int num4 = this.GetBottom();
        this.viewport = IntRectangle.FromLTRB(num1, num2, num3, num4);
        this.layout.SetSize(this.viewport.GetWidth(), this.viewport.GetHeight());
    }

    internal override void ResetLayout()
    {
        this.layout.OnChanged();
    }

    internal override WorkbookCommandHandler GetCommandHandler()
    {
        return this.builder.AttachModel(this.Model());
    }

    internal override InteractionTool GetTool(
      SlotLayout slot)
    {
        // The builder is tried first with the negated viewport origin, so its tool works in
        // chart-local coordinates. The controller's own tool is the fallback, and null means
        // neither one handles the slot.
        InteractionTool tool = this.builder.HitTest(this.Model(), slot, -this.Viewport().GetX(), -this.Viewport().GetY());
        if (tool != null)
            return tool;
        if (this.hitTool.CanHandle(slot))
            return this.hitTool;
        return null;
    }

    internal override void Invalidate(DirtyFlags flags)
    {
        // The sheet-only flags are removed right after being added, so passing them here has no
        // lasting effect on those bits.
        this.GetRefreshState().AddOptions(flags);
        this.DropSheetFlags();
    }

    internal override void AttachSheet(
      ActiveSheetInfo sheetInfo,
      IntRectangle bounds)
    {
        base.AttachSheet(sheetInfo, bounds);
        // ApplyFlags uses only the BorderFlag.All argument. Resetting the viewport makes the next
        // PrepareLayout measure the new bounds.
        this.ApplyFlags(BorderFlags.NoneBorder, ViewFlags.NoneView, BorderFlag.All);
        this.ResetViewport();
    }

    internal override void ApplyFlags(
      BorderFlags borderFlags,
      ViewFlags viewFlags,
      BorderFlag flag)
    {
        // borderFlags and viewFlags are not read. A redraw is requested only when the chart update
        // state has any flag set after the given one is applied.
        this.ChartOptions().SetFlags(flag);
        if (!this.ChartOptions().HasAnyFlag())
            return;
        this.Invalidate(DirtyFlags.flag_7 | DirtyFlags.flag_8);
    }

    internal override void ResetState()
    {
        this.ResetViewport();
        this.Invalidate(DirtyFlags.flag_7 | DirtyFlags.flag_8);
    }

    internal override void RefreshDependents()
    {
        // Marks the chart for a rebuild and requests both redraw flags.
        this.ChartOptions().SetFlags(BorderFlag.Rebuild);
        this.Invalidate(DirtyFlags.flag_7 | DirtyFlags.flag_8);
    }

    internal override void UpdateEditState()
    {
        this.GetEditController().CanEnterEdit();
    }

    internal override void Deactivate()
    {
    }

    internal override void Draw(
      PendingState state)
    {
        RenderContext context = state.PendingTarget();
        int num1 = this.viewport.GetX();
        int num2 = this.viewport.GetY();
        // Open paints the background over the full element bounds, then shifts by the viewport
        // origin so the layout draws in chart-local space. Closed validates the selection in the
        // same shifted space. Each SetScale shift is undone by its negation, so the pairs must
        // stay balanced or later drawing lands offset.
        switch (state.PendingKind())
        {
            case Track.Open:
                BorderStyle2 plotArea = context.GetFillForKind(BorderKind.ChartBackground);
                this.tabBar.Place(this.GetLeft(), this.GetTop(), this.GetWidth(), this.GetHeight());
                this.tabBar.PaintWith(context, plotArea, null);
                context.SetScale(num1, num2, false);
                this.layout.Render(context);
                context.SetScale(-num1, -num2, false);
                break;
            case Track.Closed:
                context.SetScale(num1, num2, false);
                this.layout.ValidateSelection(context);
                context.SetScale(-num1, -num2, false);
                break;
        }
    }

    /// <summary>
    /// A chart view has no cell layout and no cell or shape selection to reload, so the relayout
    /// (flag_2) and the two selection-reload flags (flag_5, flag_6) are dropped again.
    /// </summary>
    private void DropSheetFlags()
    {
        this.GetRefreshState().RemoveOptions(DirtyFlags.flag_2 | DirtyFlags.flag_5 | DirtyFlags.flag_6);
    }

    private void ResetViewport()
    {
        this.viewport = IntRectangle.Empty;
    }

    IChart IChartHost.Chart()
    {
        return this.Chart2();
    }

    ChartAdapter.SelectionState IChartHost.ChartInfo()
    {
        return this.Selection();
    }

    /// <summary>
    /// Because this method and SelectChartShape both return false, the builder's Update reports a
    /// change only from a model hit or from CommitTarget.
    /// </summary>
    bool ICellView.Chart()
    {
        return false;
    }

    void ICellView.ChartInfo()
    {
    }

    bool ICellView.TryResolveTool(out InteractionTool result, InteractionTool current, bool force)
    {
        result = null;
        return false;
    }

    bool ICellView.SelectChartShape()
    {
        return false;
    }

    void ICellView.Invalidate(Targets targets)
    {
        // Refreshes the chart window, then passes the targets to the host together with flag_8.
        this.GetWorkbookSetContext().RefreshChartWindow();
        this.NotifyHost(targets, DirtyFlags.flag_8);
    }

}
