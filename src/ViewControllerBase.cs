/*
 * Keeps one of three views (shape, chart or sheet) active for a host window and turns host change
 * events into invalidation flags on that view. HandleHostEvent routes each event kind to a helper,
 * which usually checks option one on the shared WorksheetState and whether the event concerns the
 * current view's sheet or workbook before marking dirty, border, view and chart flags. Row changes
 * and calculation are not applied at once: they are recorded in pendingRows and refreshAllPending
 * and consumed by RefreshAll, which runs dependents, pending rows, the full refresh and host
 * rendering in that order before notifying the host. Views are built through the abstract
 * factories, rebuilt by ApplyPendingView after SuspendRefresh, and attached to a RenderContext
 * around each LoadContent pass.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

internal abstract class ViewControllerBase
{
    private IApplicationWindow window;
    /// <summary>
    /// Null until a view is chosen; GetCurrentView then falls back to sheetView.
    /// </summary>
    private ChartElementBase activeView;
    private ChartElementBase shapeView;
    private ChartElementBase chartView;
    private ChartElementBase sheetView;
    /// <summary>
    /// Set only by ApplyPendingView when the views are rebuilt; the next PrepareViews removes it
    /// from the render context and clears it.
    /// </summary>
    private ChartElementBase previousView;
    private WorksheetState state;
    private PendingState pendingState;
    /// <summary>
    /// Union of rows reported by RowsChanged since the last RefreshAll, with columns pinned at 0;
    /// it is meaningful only while hasPendingRows is true.
    /// </summary>
    private CellRange pendingRows;
    /// <summary>
    /// True after a selection change on the shown sheet with no shape selected; cleared by
    /// scrolling and by ResetSelection.
    /// </summary>
    private bool selectionSet;
    /// <summary>
    /// Set by Calculate events and by ApplyFullRefresh when a deferred refresh meets an update in
    /// progress; consumed on the next RefreshAll.
    /// </summary>
    private bool refreshAllPending;
    private bool hasPendingRows;
    /// <summary>
    /// Set by SuspendRefresh; makes the next ApplyPendingView release and rebuild all three views.
    /// </summary>
    private bool viewsInvalidated;
    /// <summary>
    /// Set by DeferRefresh; ApplyFullRefresh turns it into refreshAllPending only when IsUpdating
    /// is true at that moment.
    /// </summary>
    private bool refreshDeferred;

    internal abstract RenderContext GetDocument();

    internal abstract void SetDocument(RenderContext document);

    protected abstract ChartElementBase CreateChartView();

    protected abstract ChartElementBase CreateSheetView();

    protected abstract ChartElementBase CreateShapeView();

    internal ViewControllerBase(IApplicationWindow window)
    {
        this.window = window;
        // Runs the abstract factories from the base constructor, so derived overrides execute
        // before the derived constructor body and cannot rely on fields that body assigns.
        CreateViews();
        pendingState = new PendingState(this);
        // Seeds the shared refresh state that every invalidation helper consults before it touches
        // the view.
        state = new WorksheetState();
        state.AddMainFlags(Access.Owner);
        state.AddOptions(DirtyFlags.flag_13);
        state.AddModes(Sharing.ReadWrite);
        state.AddBehaviorFlags(ViewSyncMode.flag_3);
    }

    internal IntRectangle GetBounds()
    {
        // Like the position getters below, forwards to whichever view GetCurrentView returns at
        // call time, so results change when the active view is switched or rebuilt.
        return GetCurrentView().GetBounds();
    }

    internal int GetFirstRow()
    {
        return GetCurrentView().GetLeft();
    }

    internal int GetFirstColumn()
    {
        return GetCurrentView().GetTop();
    }

    internal int GetLastRow()
    {
        return GetCurrentView().GetWidth();
    }

    internal int GetLastColumn()
    {
        return GetCurrentView().GetHeight();
    }

    internal int GetScrollRow()
    {
        return GetCurrentView().GetBottom();
    }

    internal int GetScrollColumn()
    {
        return GetCurrentView().GetRight();
    }

    internal ViewMetrics GetRenderResult()
    {
        // Whatever BeginMetrics begins, EndMetrics in the finally block always closes, even when the
        // fallback below throws.
        ViewMetrics metrics = GetCurrentView().BeginMetrics();
        try
        {
            // Only a view that gives no metrics falls back to the displayed workbook's formula
            // cache; with no displayed workbook, the null is returned as it is.
            if (metrics == null)
            {
                IWorkbook workbook = GetHost().GetDisplayedWorkbook();
                if (workbook != null)
                {
                    // The cast requires the displayed workbook to be a Workbook2, because the
                    // cache is reached through its owningSet.
                    Workbook2 workbookImpl = (Workbook2)workbook;
                    metrics = workbookImpl.owningSet.GetFormulaCache(metrics, workbookImpl, false, 100);
                }
            }
            return metrics;
        }
        finally
        {
            GetCurrentView().EndMetrics();
        }
    }

    internal bool IsUpdating()
    {
        // True while the refresh state has any option or host flag set, or while the view still
        // has work queued; RefreshAll and ApplyFullRefresh both test it.
        return GetRefreshState().HasAnyOptionOrHostFlag() || GetCurrentView().HasPendingWork();
    }

    internal bool IsSelectionSet()
    {
        return selectionSet;
    }

    internal WorksheetState GetRefreshState()
    {
        return state;
    }

    internal ChartElementBase GetCurrentView()
    {
        // A null activeView, as before the first SelectActiveView or rebuild, means the sheet
        // view.
        if (activeView == null)
        {
            return sheetView;
        }
        return activeView;
    }

    internal WorkbookSetContext GetSortService()
    {
        return GetHost().GetWorkbookSetContext();
    }

    internal IApplicationWindow GetHost()
    {
        return window;
    }

    internal SheetContext GetActiveSheetView()
    {
        // Null when the current view is not a SheetContext, so callers must check the result, as
        // ResetSelection does.
        return GetCurrentView() as SheetContext;
    }

    internal void DeferRefresh()
    {
        refreshDeferred = true;
    }

    internal void ApplyPendingView()
    {
        // Rebuilds all three views but keeps the kind and bounds of the one that was current: a
        // chart view stays a chart view, a shape view stays a shape view, and anything else
        // becomes the sheet view.
        if (viewsInvalidated)
        {
            // Kept in previousView so that the next PrepareViews removes the old view from the
            // render context.
            previousView = GetCurrentView();
            // Bounds are read before ReleaseViews so the new view attaches at the old rectangle.
            IntRectangle bounds = GetBounds();
            // These comparisons use the old instances; once CreateViews runs, the references are
            // replaced.
            bool wasChart = previousView == chartView;
            bool wasShape = previousView == shapeView;
            ReleaseViews();
            CreateViews();
            activeView = wasChart ? chartView : (wasShape ? shapeView : sheetView);
            activeView.AttachSheet(GetHost().GetActiveSheetInfo(), bounds);
            viewsInvalidated = false;
        }
        // Runs whether or not a rebuild happened; it switches views only while option one is set.
        SelectActiveView();
    }

    internal void ResetSelection()
    {
        // Nothing happens unless a selection was recorded. Once one was, the flag is cleared even
        // when the current view is not a SheetContext and EnsureActiveVisible is skipped.
        if (IsSelectionSet())
        {
            if (GetActiveSheetView() != null)
            {
                GetActiveSheetView().EnsureActiveVisible(Targets.NoneTarget);
            }
            ClearSelectionSet();
        }
    }

    internal void FlushPendingChanges()
    {
        // The chart window refresh runs once per pending flag, because flag_4 is removed right
        // after it.
        if (GetRefreshState().HasOptionFour())
        {
            GetSortService().RefreshChartWindow();
            GetRefreshState().RemoveOptions(DirtyFlags.flag_4);
        }
    }

    internal void ClearSelectionSet()
    {
        selectionSet = false;
    }

    /// <summary>
    /// Resets layout on all three views but keeps the references; ApplyPendingView then replaces
    /// them by calling CreateViews.
    /// </summary>
    internal virtual void ReleaseViews()
    {
        chartView.ResetLayout();
        sheetView.ResetLayout();
        shapeView.ResetLayout();
    }

    internal bool ExecuteCommand(Command command, bool refresh)
    {
        // RefreshAll with cells and shapes runs only when the host reports that the command
        // executed and the caller asked for a refresh; the host's result is returned either way.
        bool executed = GetHost().Execute(command);
        if (executed && refresh)
        {
            RefreshAll(Targets.Cells | Targets.Shapes);
        }
        return executed;
    }

    internal void SuspendRefresh()
    {
        // Only marks the views as stale; the rebuild itself waits for ApplyPendingView.
        viewsInvalidated = true;
    }

    internal void NotifyHost(Targets targets)
    {
        // Invalidates the current view's whole bounds in the host, in the middle lane, for the
        // given targets.
        GetHost().InvalidateRegion(GetBounds(), Lane.Middle, targets);
    }

    internal void NotifyWithFlags(Targets targets, DirtyFlags flags)
    {
        // Flags go into the refresh state before the host is told, so they are already set when it
        // reacts.
        GetRefreshState().AddOptions(flags);
        NotifyHost(targets);
    }

    protected void LoadContent(RenderContext context, Track track)
    {
        // The order matters: views are attached to the context first, pendingState is set only for
        // the layout and draw calls, and it is cleared before the current view is detached.
        PrepareViews(context);
        pendingState.Set(context, track);
        GetCurrentView().PrepareLayout(pendingState);
        GetCurrentView().Draw(pendingState);
        pendingState.Clear();
        FinishViews(context);
    }

    /// <summary>
    /// Compares GetWidth and GetHeight against width and height; the view is resized and
    /// OnViewChanged runs only when one differs.
    /// </summary>
    internal void SetBounds(IntRectangle bounds)
    {
        ChartElementBase view = GetCurrentView();
        // Only the size is compared, so a rectangle with the same width and height at another
        // position leaves the view unchanged.
        if (view.GetWidth() != bounds.GetWidth() || view.GetHeight() != bounds.GetHeight())
        {
            view.SetBounds(bounds);
            OnViewChanged();
        }
    }

    protected void RefreshAll(Targets targets)
    {
        // The steps run in a fixed order: dependents refresh, queued rows, the deferred or
        // calculation refresh, then host rendering. The host is notified only if something is
        // still updating afterwards.
        UpdateView();
        ApplyPendingRows();
        ApplyFullRefresh();
        UpdateHostView();
        if (IsUpdating())
        {
            NotifyHost(targets);
        }
    }

    protected virtual void OnViewChanged()
    {
        // Derived classes may override this; the base only resets the current view's state after a
        // size change.
        GetCurrentView().ResetState();
    }

    protected void MarkFullRefresh()
    {
        GetRefreshState().AddOptions(DirtyFlags.flag_7);
    }

    internal void HandleHostEvent(object sender, HostEventArgs e)
    {
        // Most cases rely on the helper they call to check that the event concerns the current
        // view's sheet or workbook; the window-scoped selection cases instead compare the event's
        // window with this host.
        switch (e.GetKind())
        {
            // Shape and range selection cancels pass true, so flag_4 joins flag_5 and flag_6;
            // const_26 passes false and leaves flag_4 out.
            case EventKind.ShapeSelectionCanceled:
                if (GetHost() == e.GetWindow())
                {
                    InvalidateSelection(true);
                }
                return;
            case EventKind.const_25:
                if (GetHost() == e.GetWindow())
                {
                    MarkFullRefresh();
                }
                return;
            case EventKind.const_26:
                if (GetHost() == e.GetWindow())
                {
                    InvalidateSelection(false);
                }
                return;
            case EventKind.RangeSelectionCanceled:
                if (GetHost() == e.GetWindow())
                {
                    InvalidateSelection(true);
                }
                return;
            case EventKind.Calculate:
                // Calculation is not drawn here; RefreshAll consumes the flag later, in
                // ApplyFullRefresh.
                refreshAllPending = true;
                return;
            case EventKind.ChartChanged:
                // Each chart change maps to a set of chart flags, several kinds share one set, and
                // unlisted kinds are ignored.
                switch (e.GetChartChange())
                {
                    case CellEventKind.ChartColors:
                    case CellEventKind.ChartLines:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_1 | BorderFlag.flag_2 | BorderFlag.flag_8);
                        return;
                    case CellEventKind.const_4:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_5);
                        return;
                    case CellEventKind.const_8:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_11);
                        return;
                    case CellEventKind.const_9:
                    case CellEventKind.const_10:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_3);
                        return;
                    case CellEventKind.const_11:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_6);
                        return;
                    case CellEventKind.const_12:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_12);
                        return;
                    case CellEventKind.const_13:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_13);
                        return;
                    case CellEventKind.Format:
                    case CellEventKind.Marker:
                    case CellEventKind.ErrorBars:
                    case CellEventKind.const_14:
                    case CellEventKind.Trendline:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_8);
                        return;
                    case CellEventKind.ChartGroup:
                    case CellEventKind.SeriesData:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_8 | BorderFlag.flag_10);
                        return;
                    case CellEventKind.Series:
                        InvalidateChart(e.GetChart(), BorderFlag.flag_6 | BorderFlag.flag_8 | BorderFlag.flag_10);
                        return;
                }
                return;
            case EventKind.RangeChanged:
                switch (e.GetCalcRequest())
                {
                    // The five booleans are markSelection, markLayout, refreshAll, includeFormats
                    // and includeShapes. Values sets all of them, and Formats sets all but
                    // selection. Borders sets only includeFormats, so it invalidates cells with
                    // flag_3 alone and no follow-up flush.
                    case CalcRequest.Values:
                        InvalidateRange(e.GetRange(), true, true, true, true, true);
                        return;
                    case CalcRequest.Formats:
                        InvalidateRange(e.GetRange(), false, true, true, true, true);
                        return;
                    case CalcRequest.Borders:
                        InvalidateRange(e.GetRange(), false, false, false, true, false);
                        return;
                    case CalcRequest.Insert:
                    case CalcRequest.Delete:
                        // Insert, Delete and const_9 mark content, borders, cells and selection
                        // and run the edit-state refresh; Size drops the selection, and Merge also
                        // drops the refresh.
                        InvalidateSheet(e.GetRange().Worksheet, true, true, true, true, false, true, false);
                        return;
                    case CalcRequest.Size:
                        InvalidateSheet(e.GetRange().Worksheet, true, true, true, false, false, true, false);
                        return;
                    case CalcRequest.Merge:
                        InvalidateSheet(e.GetRange().Worksheet, true, true, true, false, false, false, false);
                        return;
                    case CalcRequest.const_9:
                        InvalidateSheet(e.GetRange().Worksheet, true, true, true, true, false, true, false);
                        return;
                    case CalcRequest.Visibility:
                        // Visibility is the only range change that also sets the ruler view flag.
                        InvalidateSheet(e.GetRange().Worksheet, true, true, true, false, false, true, true);
                        return;
                }
                return;
            case EventKind.const_4:
                RefreshAll(Targets.Cells);
                return;
            case EventKind.RowsChanged:
                {
                    // Row changes are only collected here; ApplyPendingRows invalidates the
                    // combined span on the next RefreshAll.
                    CellRange rows = e.GetCells();
                    AddPendingRows(e.GetWorksheet(), rows.Top(), rows.Bottom());
                    return;
                }
            case EventKind.ShapesChanged:
                switch (e.GetObjectChangeKind())
                {
                    case ObjectChangeKind.const_2:
                        // The four booleans select the zoom, headings, ruler and grid view flags
                        // for the shapes' sheet.
                        InvalidateShapes(e.GetShapes(), false, false, true, false);
                        return;
                    case ObjectChangeKind.const_1:
                    case ObjectChangeKind.const_3:
                        {
                            IWorksheetShapes shapes = e.GetShapes();
                            // Headings are marked once for the whole collection, and then each
                            // comment shape also invalidates the one cell its note points at,
                            // without selection, refresh or shape flags.
                            InvalidateShapes(shapes, false, true, false, false);
                            for (int i = 0; i < shapes.Count; i++)
                            {
                                DrawingTypes.ShapeImpl shape = shapes[i];
                                if (shape.Type == ShapeType.Comment)
                                {
                                    ShapeNote note = shape.Note;
                                    // The note's position accessors carry each other's names:
                                    // GetColumn reads the row and GetRow the column.
                                    int row = note.GetColumn();
                                    int column = note.GetRow();
                                    InvalidateCells(shapes.Worksheet, row, column, row, column, false, false, false);
                                }
                            }
                            return;
                        }
                    case ObjectChangeKind.const_5:
                        InvalidateShapes(e.GetShapes(), true, false, false, false);
                        return;
                    case ObjectChangeKind.const_7:
                        InvalidateShapes(e.GetShapes(), false, false, false, true);
                        return;
                    case ObjectChangeKind.const_8:
                        InvalidateSheetLayout(e.GetShapes().Worksheet);
                        return;
                    case ObjectChangeKind.const_0:
                    case ObjectChangeKind.const_9:
                        InvalidateShapes(e.GetShapes(), false, true, false, false);
                        return;
                }
                return;
            case EventKind.SheetChanged:
                switch (e.GetSheetChangeKind())
                {
                    // Tab color marks headings only, outline marks content, borders and cells, and
                    // view settings mark flag_4.
                    case SheetChangeKind.TabColor:
                        InvalidateSheetParts(e.GetSheet(), false, true, false, false);
                        return;
                    case SheetChangeKind.Outline:
                        InvalidateSheet(e.GetSheet(), true, true, true, false, false, false, false);
                        return;
                    case SheetChangeKind.ViewSettings:
                        InvalidateSheetLayout(e.GetSheet());
                        return;
                }
                return;
            case EventKind.CellsChanged:
                {
                    CellRange range = e.GetCells();
                    InvalidateCells(e.GetWorksheet(), range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), true, true, true);
                    return;
                }
            case EventKind.WorkbookChanged:
                switch (e.GetEditOperation())
                {
                    // Defined names mark only flag_4, options and palette repaint the whole
                    // workbook, and drawing objects set only the zoom view flag.
                    case EditOperation.DefinedNames:
                        InvalidateWorkbookLayout(e.GetWorkbook());
                        return;
                    case EditOperation.Options:
                    case EditOperation.Palette:
                        InvalidateWorkbook(e.GetWorkbook());
                        return;
                    case EditOperation.DrawingObjects:
                        InvalidateWorkbookParts(e.GetWorkbook(), true, false, false, false);
                        return;
                }
                return;
            case EventKind.WorkbookWindowChanged:
                {
                    WorkbookEventKind workbookEvent = e.GetWorkbookEventKind();
                    // Only scroll bar or tab changes matter here; other workbook window changes
                    // are ignored.
                    if (workbookEvent == WorkbookEventKind.ScrollBars || workbookEvent == WorkbookEventKind.Tabs)
                    {
                        InvalidateWorkbookContent(e.GetWorkbookWindowInfo().Workbook);
                    }
                    return;
                }
            case EventKind.WorksheetWindowChanged:
                switch (e.GetActivateKind())
                {
                    case ActivateKind.Zoom:
                        InvalidateSheet(e.GetWorksheetWindowInfo().Worksheet, true, true, true, false, false, false, true);
                        return;
                    case ActivateKind.Selection:
                        {
                            IWorksheetWindowInfo windowInfo = e.GetWorksheetWindowInfo();
                            IWorksheet worksheet = windowInfo.Worksheet;
                            // Selection changes on a sheet other than the one shown are ignored,
                            // and selectionSet keeps its old value.
                            if (GetCurrentView().GetSheet() != worksheet)
                            {
                                return;
                            }
                            // Records a selection only when no shape is selected; a shape
                            // selection sets the flag to false.
                            selectionSet = windowInfo.ShapeSelection == null;
                            InvalidateSheetSelection(worksheet, true);
                            // The new active cell's validation drop-down is placed.
                            GetCurrentView().FlushChanges();
                            return;
                        }
                    case ActivateKind.Activate:
                        // Activation marks flag_5 and flag_6 without flag_4.
                        InvalidateSheetSelection(e.GetWorksheetWindowInfo().Worksheet, false);
                        return;
                    case ActivateKind.Panes:
                        InvalidateSheet(e.GetWorksheetWindowInfo().Worksheet, true, true, true, false, true, false, false);
                        return;
                    case ActivateKind.Scroll:
                        // Scrolling forgets any recorded selection, so a later ResetSelection does
                        // nothing.
                        ClearSelectionSet();
                        InvalidateSheet(e.GetWorksheetWindowInfo().Worksheet, false, true, true, false, true, false, false);
                        return;
                    case ActivateKind.Layout:
                        InvalidateSheet(e.GetWorksheetWindowInfo().Worksheet, true, true, true, true, false, false, false);
                        return;
                    case ActivateKind.Gridlines:
                        // With every argument false, this still resets the host and applies the
                        // base values: flag_0, BorderFlags.Top, no view flags and chart flag_0.
                        InvalidateSheet(e.GetWorksheetWindowInfo().Worksheet, false, false, false, false, false, false, false);
                        return;
                }
                return;
        }
    }

    private void InvalidateRange(IRange range, bool markSelection, bool markLayout, bool refreshAll, bool includeFormats, bool includeShapes)
    {
        // Like every helper below except InvalidateSelection, InvalidateParts and
        // InvalidateChartParts, this does nothing while option one is set.
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetSheet() == range.Worksheet)
            {
                DirtyFlags flags;
                // Cell-level invalidation runs only while the host is not ready; the view-wide
                // flags below are set either way.
                if (!GetRefreshState().IsHostReady())
                {
                    // Each area of a multi-area range is handled on its own. An area at row 4
                    // spanning 3 rows and column 2 spanning 2 columns covers rows 4 to 6 and
                    // columns 2 to 3, inclusive.
                    for (int areaCount = range.AreaCount, i = 0; i < areaCount; i++)
                    {
                        IRange area = range.GetArea(i);
                        view.InvalidateCells(area.Row, area.Column, area.Row + area.RowCount - 1, area.Column + area.ColumnCount - 1, includeFormats, includeShapes);
                    }
                }
                // flag_3 is always set; selection adds flag_4 and layout adds flag_5.
                flags = DirtyFlags.flag_3;
                if (markSelection)
                {
                    flags |= DirtyFlags.flag_4;
                }
                if (markLayout)
                {
                    flags |= DirtyFlags.flag_5;
                }
                view.Invalidate(flags);
            }
            // This sits outside the sheet check, so it runs even when the range is on another
            // sheet.
            if (refreshAll)
            {
                // The sheet's pending buttons and input prompt are placed before the prompt shows.
                view.FlushChanges();
                view.UpdateEditState();
            }
        }
    }

    private void InvalidateCells(IWorksheet worksheet, int top, int left, int bottom, int right, bool markSelection, bool refreshAll, bool includeShapes)
    {
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetSheet() == worksheet)
            {
                if (!GetRefreshState().IsHostReady())
                {
                    // Formats are never included here, unlike in InvalidateRange.
                    view.InvalidateCells(top, left, bottom, right, false, includeShapes);
                }
                DirtyFlags flags = DirtyFlags.flag_3;
                if (markSelection)
                {
                    flags |= DirtyFlags.flag_4;
                }
                view.Invalidate(flags);
            }
            // As in InvalidateRange, the flush depends only on refreshAll, not on whether the
            // sheet matched.
            if (refreshAll)
            {
                // The sheet's pending buttons and input prompt are placed before the prompt shows.
                view.FlushChanges();
                view.UpdateEditState();
            }
        }
    }

    private void InvalidateSheet(ISheet sheet, bool markContent, bool markBorders, bool markCells, bool markSelection, bool markLayout, bool refreshAll, bool markRuler)
    {
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetSheet() == sheet)
            {
                // Starts from base values and adds to them. For the Zoom case (content, borders,
                // cells, ruler) the result is flags 0, 2 and 3, all four border sides, and
                // Headings with Ruler.
                DirtyFlags flags = DirtyFlags.flag_0;
                BorderFlags borders = BorderFlags.Top;
                ViewFlags viewFlags = ViewFlags.NoneView;
                BorderFlag chartFlags = BorderFlag.flag_0;
                if (markContent)
                {
                    flags |= DirtyFlags.flag_2;
                }
                if (markBorders)
                {
                    borders |= BorderFlags.Bottom | BorderFlags.Left | BorderFlags.Right;
                    viewFlags |= ViewFlags.Headings;
                }
                if (markCells)
                {
                    flags |= DirtyFlags.flag_3;
                }
                if (markSelection)
                {
                    flags |= DirtyFlags.flag_4;
                }
                if (markLayout)
                {
                    // Layout sets both flag_5 and flag_6, the same pair that InvalidateSelection
                    // always sets.
                    flags |= DirtyFlags.flag_5;
                    flags |= DirtyFlags.flag_6;
                }
                if (markRuler)
                {
                    viewFlags |= ViewFlags.Ruler;
                }
                // The host state is reset before the view is invalidated, as in
                // InvalidateWorkbook.
                GetRefreshState().ResetHost();
                view.Invalidate(flags);
                view.ApplyFlags(borders, viewFlags, chartFlags);
            }
            if (refreshAll)
            {
                // The sheet's pending buttons and input prompt are placed before the prompt shows.
                view.FlushChanges();
                view.UpdateEditState();
            }
        }
    }

    private void InvalidateWorkbook(IWorkbook workbook)
    {
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetWorkbook() == workbook)
            {
                GetRefreshState().ResetHost();
                view.Invalidate(DirtyFlags.flag_3);
                // A workbook-wide change marks every border side, the full view and chart flag_13.
                view.ApplyFlags(BorderFlags.All, ViewFlags.Full, BorderFlag.flag_13);
            }
        }
    }

    private void AddPendingRows(IWorksheet worksheet, int top, int bottom)
    {
        if (!GetRefreshState().HasOptionOne() && GetCurrentView().GetSheet() == worksheet)
        {
            // The first event starts the span, and later events widen it through GrowToIncludeArea
            // until ApplyPendingRows clears it.
            if (hasPendingRows)
            {
                pendingRows.GrowToIncludeArea(top, 0, bottom, 0);
                return;
            }
            hasPendingRows = true;
            pendingRows = new CellRange(top, 0, bottom, 0);
        }
    }

    private void InvalidateSheetSelection(ISheet sheet, bool markSelection)
    {
        if (!GetRefreshState().HasOptionOne() && GetCurrentView().GetSheet() == sheet)
        {
            InvalidateSelection(markSelection);
        }
    }

    /// <summary>
    /// Has no option-one or sheet check of its own; the window-scoped events call it directly after
    /// comparing windows.
    /// </summary>
    private void InvalidateSelection(bool markSelection)
    {
        DirtyFlags flags = DirtyFlags.flag_5 | DirtyFlags.flag_6;
        if (markSelection)
        {
            flags |= DirtyFlags.flag_4;
        }
        GetCurrentView().Invalidate(flags);
    }

    private void InvalidateShapes(IWorksheetShapes shapes, bool zoom, bool headings, bool ruler, bool grid)
    {
        if (!GetRefreshState().HasOptionOne() && GetCurrentView().GetSheet() == shapes.Worksheet)
        {
            InvalidateParts(zoom, headings, ruler, grid);
        }
    }

    private void InvalidateSheetParts(ISheet sheet, bool zoom, bool headings, bool ruler, bool grid)
    {
        if (!GetRefreshState().HasOptionOne() && GetCurrentView().GetSheet() == sheet)
        {
            InvalidateParts(zoom, headings, ruler, grid);
        }
    }

    private void InvalidateWorkbookParts(IWorkbook workbook, bool zoom, bool headings, bool ruler, bool grid)
    {
        if (!GetRefreshState().HasOptionOne() && GetCurrentView().GetWorkbook() == workbook)
        {
            InvalidateParts(zoom, headings, ruler, grid);
        }
    }

    /// <summary>
    /// Maps each boolean to its view flag and leaves border and chart flags at their empty values,
    /// so only view flags are applied.
    /// </summary>
    private void InvalidateParts(bool zoom, bool headings, bool ruler, bool grid)
    {
        ViewFlags viewFlags = ViewFlags.NoneView;
        if (zoom)
        {
            viewFlags |= ViewFlags.Zoom;
        }
        if (headings)
        {
            viewFlags |= ViewFlags.Headings;
        }
        if (ruler)
        {
            viewFlags |= ViewFlags.Ruler;
        }
        if (grid)
        {
            viewFlags |= ViewFlags.Grid;
        }
        GetCurrentView().ApplyFlags(BorderFlags.NoneBorder, viewFlags, BorderFlag.flag_0);
    }

    private void InvalidateChart(IChart chart, BorderFlag chartFlags)
    {
        // Compares the chart's own sheet with the view's sheet, so a chart on another sheet is
        // ignored.
        if (!GetRefreshState().HasOptionOne() && GetCurrentView().GetSheet() == chart.Sheet)
        {
            InvalidateChartParts(chartFlags);
        }
    }

    private void InvalidateChartParts(BorderFlag chartFlags)
    {
        GetCurrentView().ApplyFlags(BorderFlags.NoneBorder, ViewFlags.NoneView, chartFlags);
    }

    private void InvalidateWorkbookContent(IWorkbook workbook)
    {
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetWorkbook() == workbook)
            {
                // Scroll bar and tab changes mark only flag_3 for the whole workbook, with no
                // border or view flags.
                view.Invalidate(DirtyFlags.flag_3);
            }
        }
    }

    private void InvalidateSheetLayout(ISheet sheet)
    {
        // Sheet layout changes and workbook layout changes both mark only flag_4.
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetSheet() == sheet)
            {
                view.Invalidate(DirtyFlags.flag_4);
            }
        }
    }

    private void InvalidateWorkbookLayout(IWorkbook workbook)
    {
        if (!GetRefreshState().HasOptionOne())
        {
            ChartElementBase view = GetCurrentView();
            if (view.GetWorkbook() == workbook)
            {
                view.Invalidate(DirtyFlags.flag_4);
            }
        }
    }

    private void UpdateView()
    {
        if (!GetRefreshState().HasOptionOne())
        {
            // First step of RefreshAll; skipped while option one is set.
            GetCurrentView().RefreshDependents();
        }
    }

    private void ApplyFullRefresh()
    {
        // A deferred refresh becomes a pending one only if something is still updating now;
        // otherwise it is dropped, and either way the deferral ends.
        if (refreshDeferred)
        {
            if (IsUpdating())
            {
                refreshAllPending = true;
            }
            refreshDeferred = false;
        }
        if (refreshAllPending)
        {
            if (!GetRefreshState().HasOptionOne())
            {
                // FlushChanges runs only while the host is not ready; UpdateEditState runs
                // regardless.
                if (!GetRefreshState().IsHostReady())
                {
                    GetCurrentView().FlushChanges();
                }
                GetCurrentView().UpdateEditState();
            }
            // Cleared even when option one suppressed the work, so a calculation seen under option
            // one is not replayed later.
            refreshAllPending = false;
        }
    }

    private void UpdateHostView()
    {
        // Renders only when option one is clear, the host is not ready, and the host reports
        // secondary work pending.
        if (!GetRefreshState().HasOptionOne() && !GetRefreshState().IsHostReady() && GetRefreshState().GetHost().HasSecondaryPending())
        {
            GetCurrentView().RenderPending();
        }
    }

    private void ApplyPendingRows()
    {
        if (hasPendingRows)
        {
            if (!GetRefreshState().HasOptionOne())
            {
                bool rowsChanged;
                ChartElementBase view = GetCurrentView();
                // InvalidateRows reports whether any row in the span mattered; content flag two is
                // added only when the rows themselves changed.
                if (view.InvalidateRows(pendingRows.Top(), pendingRows.Bottom(), out rowsChanged))
                {
                    DirtyFlags flags = DirtyFlags.flag_3;
                    if (rowsChanged)
                    {
                        flags |= DirtyFlags.flag_2;
                    }
                    view.Invalidate(flags);
                    GetRefreshState().ResetHost();
                }
            }
            // The span and flag are cleared even under option one, so rows reported then are
            // dropped rather than kept for later.
            pendingRows.SetBounds(0, 0, 0, 0);
            hasPendingRows = false;
        }
    }

    /// <summary>
    /// Chooses the view only while option one is set: chart sheets use the chart view, worksheets
    /// with GetWorksheet use the shape view, and everything else uses the sheet view.
    /// </summary>
    private void SelectActiveView()
    {
        if (GetRefreshState().HasOptionOne())
        {
            ChartElementBase previous = GetCurrentView();
            // Bounds come from the old view before activeView changes, so the chosen view attaches
            // at the same rectangle.
            IntRectangle bounds = GetBounds();
            activeView = sheetView;
            ActiveSheetInfo sheetInfo = GetHost().GetActiveSheetInfo();
            if (sheetInfo != null)
            {
                switch (sheetInfo.GetSheet().Type)
                {
                    case SheetType.Chart:
                        activeView = chartView;
                        break;
                    case SheetType.Worksheet:
                        if (sheetInfo.GetWorksheet() != null)
                        {
                            activeView = shapeView;
                        }
                        break;
                }
            }
            // Attaches even when sheetInfo is null; in that case the sheet view is used.
            activeView.AttachSheet(sheetInfo, bounds);
            if (previous != activeView)
            {
                // Only a view that lost the active role has its layout reset.
                previous.ResetLayout();
            }
            GetRefreshState().RemoveOptions(DirtyFlags.flag_1);
        }
    }

    private void CreateViews()
    {
        // Also called by ApplyPendingView after ReleaseViews; each call replaces all three view
        // references.
        shapeView = CreateShapeView();
        chartView = CreateChartView();
        sheetView = CreateSheetView();
    }

    private void FinishViews(RenderContext context)
    {
        // Ends each LoadContent pass by detaching only the current view; the others were removed
        // in PrepareViews.
        GetCurrentView().DetachFrom(context, true);
    }

    private void PrepareViews(RenderContext context)
    {
        // After a rebuild, only the old view is removed, in Custom order; otherwise each view that
        // is not current is removed in Unsorted order.
        if (previousView != null)
        {
            previousView.Remove(context, SortOrder2.Custom);
            previousView = null;
        }
        else
        {
            ResetInactiveView(context, shapeView);
            ResetInactiveView(context, chartView);
            ResetInactiveView(context, sheetView);
        }
        GetCurrentView().Attach(context);
        GetCurrentView().CompleteFrom(context, true);
    }

    private void ResetInactiveView(RenderContext context, ChartElementBase view)
    {
        // The current view is left attached; only the others are removed.
        if (GetCurrentView() != view)
        {
            view.Remove(context, SortOrder2.Unsorted);
        }
    }
}
