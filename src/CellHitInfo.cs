/*
 * Represents one pane of a worksheet window. It holds the pane's index into the window's Panes
 * collection, its viewport rectangle and a ready flag, and it owns a SheetRenderer, a SheetPainter
 * and a list of filler elements. Split and freeze queries combine the view's split state with the
 * pane index to place the pane on one side of each split. From that it derives the first and last
 * visible row and column and the scroll positions it reports through IGridView. Initialize must
 * run before ApplyEdit paints anything. The nested PaneElementList holds all panes, sends each
 * paint pass to every pane in order, and picks a pane for a point, a cell or a scroll axis.
 */
using System;
using System.Collections.Generic;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// Abstract base for a pane. Subclasses supply BuildFillResult, which backs
/// IGridView.CreateCustomShape, and BuildStrokeResult, which backs CreateFormControl. They may also
/// override IsScrollEnabled to stop filler painting.
/// </summary>
internal abstract class CellHitInfo :
    UIElement.ElementBase,
    IGridView
{
    /// <summary>
    /// The renderer and painter are built around this instance. The viewport, pane index and ready
    /// flag keep their defaults until Initialize runs.
    /// </summary>
    internal CellHitInfo(SheetContext context)
    {
        sheetContext                = context ;
        renderer                    = new SheetRenderer(this) ;
        painter                     = new SheetPainter(this) ;
        fillerElements              = new TabBarElement.TabBarElementList() ;
    }

    private SheetContext sheetContext ;
    private SheetRenderer renderer ;
    private SheetPainter painter ;
    private TabBarElement.TabBarElementList fillerElements ;
    /// <summary>
    /// Pixel rectangle of this pane, set by Initialize and used for point tests, clipping and
    /// filler sizes.
    /// </summary>
    private IntRectangle viewport ;
    /// <summary>
    /// Position of this pane in the window's Panes collection. With both splits present,
    /// IsColumnSplitActive treats 1 and 3 as the column-split side, and IsRowSplitActive treats 2
    /// and 3 as the row-split side.
    /// </summary>
    private int paneIndex ;
    /// <summary>
    /// Gates every paint branch of ApplyEdit; set by Initialize and changed for all panes through
    /// PaneElementList.SetAllReady.
    /// </summary>
    private bool ready ;

    internal abstract LockableControlShape BuildFillResult(ShapeBase.ShapeContainer container, IShape shape) ;
    internal abstract LockableControlShape BuildStrokeResult(ShapeBase.ShapeContainer container, IShape shape) ;

    #region Internal Properties, Methods, Functions and Fields

    internal IntRectangle GetViewport()
    {
      return viewport;
    }

    internal int GetViewportLeft()
    {
      return viewport.GetX();
    }

    internal int GetViewportTop()
    {
      return viewport.GetY();
    }

    /// <summary>
    /// Returns the viewport width, which PaintFillers uses as the width of the bottom strip.
    /// </summary>
    internal int GetViewportRight()
    {
      return viewport.GetWidth();
    }

    internal int GetViewportHeight()
    {
      return viewport.GetHeight();
    }

    internal int GetViewportBottomEdge()
    {
      return viewport.GetBottom();
    }

    /// <summary>
    /// Returns the viewport's right edge; PaintFillers and GetMaxRightEdge use it as the x limit of
    /// the pane.
    /// </summary>
    internal int GetViewportLastRow()
    {
      return viewport.GetRight();
    }

    internal RowCache GetPaneSheet()
    {
      return GetElementHost().GetCellWriter();
    }

    internal bool IsColumnScrollable()
    {
      return !HasColumnSplit() || IsColumnSplitActive();
    }

    internal bool IsRowScrollable()
    {
      return !HasRowSplit() || IsRowSplitActive();
    }

    internal bool IsSplitView()
    {
      return GetView().IsFrozen();
    }

    internal bool HasColumnSplit()
    {
      return GetView().IsFrozenColumns();
    }

    internal bool HasRowSplit()
    {
      return GetView().IsFrozenRows();
    }

    internal FormatStyle GetLayout()
    {
      return GetPaneState().GetShapeRenderer();
    }

    internal virtual bool IsScrollEnabled()
    {
      return true;
    }

    internal int GetColumnSplitPosition()
    {
      return GetView().LastVisibleColumn();
    }

    internal int GetRowSplitPosition()
    {
      return GetView().LastVisibleRow();
    }

    internal CellCalcState GetSurfaceInfo()
    {
      return GetPaneState().GetOptions();
    }

    internal bool IsColumnUnfrozen()
    {
      return !IsColumnSplitActive();
    }

    internal bool IsRowUnfrozen()
    {
      return !IsRowSplitActive();
    }

    /// <summary>
    /// Caps the scroll bounds' last column at the split position for a pane whose
    /// IsColumnSplitActive is false. For example, last column 200 and split position 4 give 4 for
    /// such a pane, while a pane on the split-active side keeps 200.
    /// </summary>
    internal int GetVisibleColumnEnd()
    {
      int columnEnd = GetScrollBounds().GetLastColumn();
      if ((HasColumnSplit() && IsColumnUnfrozen()) )
      {
        columnEnd = Math.Min(columnEnd, GetColumnSplitPosition());
      }
      return columnEnd;
    }

    /// <summary>
    /// Asks the view for the column after the last visible one. GetColumnPixelOffset asks for the
    /// column before the first visible one through PreviousColumn, and the row methods mirror both.
    /// </summary>
    internal int GetColumnOffset()
    {
      return GetView().NextColumn(GetVisibleColumnEnd());
    }

    /// <summary>
    /// Row counterpart of GetVisibleColumnEnd, capping at GetRowSplitPosition.
    /// </summary>
    internal int GetVisibleRowEnd()
    {
      int rowEnd = GetScrollBounds().GetLastRow();
      if ((HasRowSplit() && IsRowUnfrozen()) )
      {
        rowEnd = Math.Min(rowEnd, GetRowSplitPosition());
      }
      return rowEnd;
    }

    internal int GetRowOffset()
    {
      return GetView().NextRow(GetVisibleRowEnd());
    }

    /// <summary>
    /// First column this pane may show. It starts at the scroll bounds' first column. On the
    /// split-active side it is raised past the split position; on the other side it is raised to
    /// the pane's own ScrollColumn. For example, first column 0 and split position 4 give 5 on the
    /// active side.
    /// </summary>
    internal int GetHorizontalScrollMin()
    {
      int columnStart = GetScrollBounds().GetFirstColumn();
      if (HasColumnSplit())
      {
        if (IsColumnSplitActive())
        {
          columnStart = Math.Max(columnStart, GetColumnSplitPosition() + 1);
        }
        else
        {
          columnStart = Math.Max(columnStart, GetActivePane().ScrollColumn);
        }
      }
      return columnStart;
    }

    internal int GetColumnPixelOffset()
    {
      return GetView().PreviousColumn(GetHorizontalScrollMin());
    }

    /// <summary>
    /// Row counterpart of GetHorizontalScrollMin; IGridView.GetFirstRow reports this value.
    /// </summary>
    internal int GetVerticalScrollMin()
    {
      int rowStart = GetScrollBounds().GetFirstRow();
      if (HasRowSplit())
      {
        if (IsRowSplitActive())
        {
          rowStart = Math.Max(rowStart, GetRowSplitPosition() + 1);
        }
        else
        {
          rowStart = Math.Max(rowStart, GetActivePane().ScrollRow);
        }
      }
      return rowStart;
    }

    internal int GetRowPixelOffset()
    {
      return GetView().PreviousRow(GetVerticalScrollMin());
    }

    internal OutlineRenderer GetPaintSurface()
    {
      return GetPaneState().GetBorderRenderer();
    }

    internal bool IsReady()
    {
      return ready;
    }

    internal void SetReady(bool value)
    {
      ready = value;
    }

    /// <summary>
    /// Returns the IPane at this pane's own index, not the window's active pane. IsPaneActive
    /// compares it with ActivePane.
    /// </summary>
    internal IPane GetActivePane()
    {
      return GetWindowInfo().Panes[paneIndex];
    }

    internal int GetPaneIndex()
    {
      return paneIndex;
    }

    internal SheetRenderer GetPaneState()
    {
      return renderer;
    }

    internal GridLayout GetRangeView()
    {
      return GetPaneState().GetCellModel();
    }

    internal SheetPainter GetElementHost()
    {
      return painter;
    }

    internal ShapeBase.ShapeContainer GetHitTestContext()
    {
      return GetPaneState().GetLayoutRenderer();
    }

    /// <summary>
    /// Reports the view's column split state. IsColumnSplitActive combines it with the pane index.
    /// </summary>
    internal bool IsSelectionActive()
    {
      return GetView().HasColumnSplit();
    }

    internal bool IsColumnSplitActive()
    {
      return (IsSelectionActive() && (((GetPaneIndex() == 1) || (GetPaneIndex() == 3))));
    }

    internal bool CanSplitRows()
    {
      return GetView().HasRowSplit();
    }

    /// <summary>
    /// With a row split and no column split, pane 1 is on the split-active side. With both splits,
    /// panes 2 and 3 are, so pane 2 is row-active but not column-active.
    /// </summary>
    internal bool IsRowSplitActive()
    {
      if (CanSplitRows())
      {
        if (!IsSelectionActive())
        {
          return (GetPaneIndex() == 1);
        }
        return (GetPaneIndex() > 1);
      }
      return false;
    }

    internal IApplicationWindow GetWindowLock()
    {
      return GetView().GetHost();
    }

    internal ActiveSheetInfo GetScrollBounds()
    {
      return GetView().GetSheetInfo();
    }

    internal SheetContext GetView()
    {
      return sheetContext;
    }

    internal IWorksheetWindowInfo GetWindowInfo()
    {
      return GetView().ActiveWindowInfo();
    }

    /// <summary>
    /// Widens the range to the scroll bounds' full extent according to the flags from
    /// GetVisibilityFlags. cornerHit widens both rows and columns, rowsHit only rows, and
    /// columnsHit only columns; with no flag set the range is unchanged. row and column are passed
    /// as that method's x and y.
    /// </summary>
    internal void ApplyScrollBounds(ref CellRange range, int row, int column)
    {
      bool cornerHit;
      bool rowsHit;
      bool columnsHit;
      this.GetVisibilityFlags(
        row,
        column,
        out columnsHit,
        out rowsHit,
        out cornerHit);
      if (cornerHit | rowsHit)
      {
        range.Top(this.GetScrollBounds().GetFirstRow());
        range.Bottom(this.GetScrollBounds().GetLastRow());
      }
      if (cornerHit | columnsHit)
      {
        range.FirstColumn(this.GetScrollBounds().GetFirstColumn());
        range.LastColumn(this.GetScrollBounds().GetLastColumn());
      }
    }

    /// <summary>
    /// Refreshes the range view's rows only when the surface reports a secondary axis. It does so
    /// inside a metrics session that is closed even if UpdateRows throws. The range view is
    /// returned in both cases, refreshed or not.
    /// </summary>
    internal GridLayout FlushRange()
    {
      if (GetSurfaceInfo().HasSecondaryAxis())
      {
        ViewMetrics metrics = BeginRangeSession();
        try
        {
          GetRangeView().UpdateRows(metrics);
        }
        finally
        {
          EndRangeSession();
        }
      }
      return GetRangeView();
    }

    /// <summary>
    /// Same pattern with the full Update, gated by HasAxisKind. It takes no window lock itself;
    /// PaneElementList calls it while testing and selecting panes.
    /// </summary>
    internal GridLayout FlushRangeNoLock()
    {
      if (GetSurfaceInfo().HasAxisKind())
      {
        ViewMetrics metrics = BeginRangeSession();
        try
        {
          GetRangeView().Update(metrics);
        }
        finally
        {
          EndRangeSession();
        }
      }
      return GetRangeView();
    }

    /// <summary>
    /// Holds the window lock around FlushRangeNoLock and releases it in finally. HasAxisKind is
    /// checked first, so no lock is taken when nothing would be updated.
    /// </summary>
    internal GridLayout FlushRangeLocked()
    {
      if (GetSurfaceInfo().HasAxisKind())
      {
        GetWindowLock().GetLock();
        try
        {
          return FlushRangeNoLock();
        }
        finally
        {
          GetWindowLock().ReleaseLock();
        }
      }
      return GetRangeView();
    }

    /// <summary>
    /// Chooses the predicate by axis. With unfrozen set it asks whether this pane is off the
    /// split-active side; otherwise it asks whether the pane is on it. PaneElementList uses this to
    /// gather panes on one side of a split.
    /// </summary>
    internal bool NeedsScroll(bool unfrozen, bool rows)
    {
      if (unfrozen)
      {
        if (!rows)
        {
          return IsColumnUnfrozen();
        }
        return IsRowUnfrozen();
      }
      if (!rows)
      {
        return IsColumnSplitActive();
      }
      return IsRowSplitActive();
    }

    /// <summary>
    /// The CompleteFrom and DetachFrom calls bracket the preparation of the renderer, painter,
    /// hit-test container and its lister; the order in which each is registered follows the order
    /// of the calls.
    /// </summary>
    internal void PrepareRange(RenderContext context)
    {
      Attach(context);
      CompleteFrom(context, false);
      GetPaneState().RegisterItem(context);
      GetElementHost().Attach(context);
      GetHitTestContext().Attach(context);
      GetHitTestContext().GetLister().Attach(context);
      DetachFrom(context, false);
    }

    internal void EndUpdate()
    {
      GetPaneState().ResetRenderState();
    }

    /// <summary>
    /// Clears what RegisterItem added during PrepareRange; PaneElementList.ResetAllRanges calls it
    /// with a null context.
    /// </summary>
    internal void ResetRange(RenderContext context)
    {
      GetPaneState().ClearItem(context);
    }

    /// <summary>
    /// Each BeginRangeSession must be matched by EndRangeSession. The flush methods pair them with
    /// try/finally, and IGridView's BeginGraphics and EndGraphics forward to them.
    /// </summary>
    internal ViewMetrics BeginRangeSession()
    {
      return GetView().BeginMetrics();
    }

    internal void EndRangeSession()
    {
      GetView().EndMetrics();
    }

    /// <summary>
    /// Pixel point test. The point must lie inside the viewport and, when checkRange is set, no
    /// further right or down than the range view's edges. For example, with range right 300, a
    /// point at x 350 inside the viewport fails only when checkRange is true.
    /// </summary>
    internal bool IsCellVisible(int x, int y, bool checkRange)
    {
      bool visible = viewport.Contains(x, y);
      if (visible && checkRange)
      {
        visible = ((x <= GetRangeView().GetRight()) && (y <= GetRangeView().GetBottom()));
      }
      return visible;
    }

    /// <summary>
    /// Three layout hit tests at one point. The columnsHit output comes from HitTestRows and
    /// rowsHit from HitTestColumns, and ApplyScrollBounds reads them under those names.
    /// </summary>
    internal void GetVisibilityFlags(int x, int y, out bool columnsHit, out bool rowsHit, out bool cornerHit)
    {
      columnsHit = GetLayout().HitTestRows(x, y, false);
      rowsHit = GetLayout().HitTestColumns(x, y, false);
      cornerHit = GetLayout().HitTestBody(x, y);
    }

    /// <summary>
    /// Collects five hit tests from the border renderer at one point, each computed on its own.
    /// </summary>
    internal void GetPaneFlags(int x, int y, out bool columnButton, out bool rowButton, out bool columnHeader, out bool rowHeader, out bool inBounds)
    {
      columnButton = GetPaintSurface().HitsColumnButton(x, y);
      rowButton = GetPaintSurface().HitsRowButton(x, y);
      columnHeader = GetPaintSurface().HitsColumnHeader(x, y);
      rowHeader = GetPaintSurface().HitsRowHeader(x, y);
      inBounds = GetPaintSurface().HitsBounds(x, y);
    }

    /// <summary>
    /// Must run before ApplyEdit paints. It stores the pane index and viewport, passes the viewport
    /// and the four edge values to the renderer, and sets the ready flag last.
    /// </summary>
    internal void Initialize(int index, IntRectangle bounds, int left, int top, int right, int bottom)
    {
      paneIndex = index;
      viewport = bounds;
      GetPaneState().UpdateBounds(bounds, left, top, right, bottom);
      ready = true;
    }

    /// <summary>
    /// A single layout pane is always active. const_1 compares with the active selection's pane and
    /// const_2 with the cell selection's pane. Any other alignment, such as const_0 from
    /// CollectScrollPanes, compares this pane's IPane with the window's ActivePane by reference.
    /// </summary>
    internal bool IsPaneActive(ScrollAlignment alignment)
    {
      if (GetView().LayoutPanes().Count == 1)
      {
        return true;
      }
      switch (alignment)
      {
        case ScrollAlignment.const_1:
          return (GetView().ActiveSelection().GetPaneIndex() == GetPaneIndex());

        case ScrollAlignment.const_2:
          return (GetView().EnsureCellSelection().GetPaneIndex() == GetPaneIndex());
      }
      return (GetWindowInfo().ActivePane == GetActivePane());
    }

    /// <summary>
    /// Used by IsShapeAllowed: true for the cell selection's pane, or for every pane while the view
    /// is frozen.
    /// </summary>
    internal bool HasActivePaneFocus()
    {
      return (IsPaneActive(ScrollAlignment.const_2) || IsSplitView());
    }

    /// <summary>
    /// Tests each axis against its split: the split-active side shows only indices past the split,
    /// the other side only indices up to it. For a row split at 10, a row-active pane rejects row
    /// 10 and accepts 11, while the other pane accepts 10 and rejects 11. Without splits every cell
    /// passes.
    /// </summary>
    internal bool IsVisibleAt(int row, int column)
    {
      if (HasRowSplit())
      {
        if (IsRowSplitActive())
        {
          if (row <= GetRowSplitPosition())
          {
            return false;
          }
        }
        else if (row > GetRowSplitPosition())
        {
          return false;
        }
      }
      if (HasColumnSplit())
      {
        if (IsColumnSplitActive())
        {
          if (column <= GetColumnSplitPosition())
          {
            return false;
          }
        }
        else if (column > GetColumnSplitPosition())
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Clears the renderer's item inside the CompleteFrom/DetachFrom bracket before the base class
    /// removes the element.
    /// </summary>
    internal override void Remove(RenderContext context, SortOrder2 order)
    {
      CompleteFrom(context, false);
      ResetRange(context);
      DetachFrom(context, false);
      base.Remove(context, order);
    }

    /// <summary>
    /// Runs one paint pass: the PrepareRange bracket first, then a second bracket with true around
    /// the switch. Each pending kind paints one layer: renderer plus fillers, painter, hit-test
    /// container, or its lister. Painting happens only once Initialize has set ready; other kinds
    /// paint nothing.
    /// </summary>
    internal void ApplyEdit(PendingState state)
    {
      RenderContext context = state.PendingTarget();
      PrepareRange(context);
      CompleteFrom(context, true);
      switch (state.PendingKind())
      {
        case Track.Open:
          if (IsReady())
          {
            // Limits the clip to this viewport while the pane and its fillers paint, and
            // ClearRects drops it afterwards so later panes start clean.
            context.RemoveRect(GetViewport());
            GetPaneState().PaintItem(context);
            PaintFillers(context);
            context.ClearRects();
          }
          break;
        case Track.Closed:
          if (IsReady())
          {
            GetElementHost().Render(context);
          }
          break;
        case Track.Pending:
          if (IsReady())
          {
            GetHitTestContext().Render(context);
          }
          break;
        case Track.Ready:
          if (IsReady())
          {
            GetHitTestContext().GetLister().Render(context);
          }
          break;
      }
      DetachFrom(context, true);
    }

    /// <summary>
    /// Covers viewport area beyond the range view with fill elements of BorderKind.const_13. One
    /// strip lies to the right and spans the viewport height; the other lies below, starting at the
    /// viewport left and as wide as GetViewportRight. For example, range right 300 and viewport
    /// right 500 give a right strip at x 301, 199 wide. RemoveUIElements runs on every call,
    /// including when scrolling is disabled.
    /// </summary>
    private void PaintFillers(RenderContext context)
    {
      fillerElements.Reset(0);
      if (IsScrollEnabled())
      {
        int fillLeft  = GetRangeView().GetRight() + 1;
        int fillTop   = GetRangeView().GetBottom() + 1;
        int fillWidth  = this.GetViewportLastRow() - fillLeft;
        int fillHeight = this.GetViewportBottomEdge() - fillTop;
        if ((fillWidth > 0 || fillHeight > 0))
        {
          BorderStyle2 fill = context.GetFillForKind(BorderKind.const_13);
          if (fillWidth > 0)
          {
            fillerElements.AddElement(context, fill, fillLeft, this.GetViewportTop(), fillWidth, this.GetViewportHeight());
          }
          if (fillHeight > 0)
          {
            fillerElements.AddElement(context, fill, this.GetViewportLeft(), fillTop, this.GetViewportRight(), fillHeight);
          }
        }
      }
      fillerElements.RemoveUIElements(context, SortOrder2.Ascending);
    }

    private ShapeBase FindShapeElement(RenderContext context, IShape shape)
    {
      return this.PrepareShapeContainer(context).FindShape(shape);
    }

    /// <summary>
    /// Brings the hit-test container up to date before a shape lookup. It prepares the pane, then
    /// flushes the range view and draws the container inside a bracket, so FindShape sees shapes
    /// laid out for the current range.
    /// </summary>
    private ShapeBase.ShapeContainer PrepareShapeContainer(RenderContext context)
    {
      PrepareRange(context);
      CompleteFrom(context, false);
      FlushRangeNoLock();
      GetHitTestContext().Draw(context);
      DetachFrom(context, false);
      return GetHitTestContext();
    }

    bool IGridView.ShowFormulas()
    {
      return GetWindowInfo().DisplayFormulas;
    }

    bool IGridView.ShowZeros()
    {
      return GetWindowInfo().DisplayZeros;
    }

    int IGridView.GetFirstRow()
    {
      return GetVerticalScrollMin();
    }

    bool IGridView.ShowsComments()
    {
      return true;
    }

    SheetModel IGridView.GetSheetModel()
    {
      return GetView().DrawState();
    }

    ShapeLayout IGridView.GetLayout()
    {
      return GetView().ViewSettingsState();
    }

    ShapeLayoutInfo IGridView.GetShapeLayoutInfo()
    {
      return GetView().EnsureCellSelection();
    }

    IWorksheet IGridView.GetWorksheet()
    {
      return GetView().ActiveWorksheet();
    }

    IWorksheetWindowInfo IGridView.GetWindowInfo()
    {
      return GetView().ActiveWindowInfo();
    }

    int IGridView.GetZoom()
    {
      return GetWindowInfo().Zoom;
    }

    LockableControlShape IGridView.CreateCustomShape(ShapeBase.ShapeContainer container, IShape shape)
    {
      return this.BuildFillResult(container, shape);
    }

    LockableControlShape IGridView.CreateFormControl(ShapeBase.ShapeContainer container, IShape shape)
    {
      return this.BuildStrokeResult(container, shape);
    }

    /// <summary>
    /// Returns the pane's ScrollColumn unless it lies outside the scroll bounds, in which case
    /// GetHorizontalScrollMin is reported. For example, with bounds 0 to 50, a stored 80 is
    /// replaced.
    /// </summary>
    int IGridView.GetScrollColumn()
    {
      int scrollColumn = GetActivePane().ScrollColumn;
      if ((scrollColumn < GetScrollBounds().GetFirstColumn()) || (scrollColumn > GetScrollBounds().GetLastColumn()))
      {
        scrollColumn = GetHorizontalScrollMin();
      }
      return scrollColumn;
    }

    /// <summary>
    /// Among hidden-kind shapes, the validation drop-down shows only for the focused or split pane
    /// and the AutoFilter one always shows. Every other shape returns false.
    /// </summary>
    bool IGridView.IsShapeAllowed(IShape shape)
    {
      if (ShapeHelpers2.IsHiddenKind(shape))
      {
        switch (ShapeHelpers2.GetShapeKind(shape))
        {
          case ControlEnums.DropDownStyleKind.ValidationList:
            return HasActivePaneFocus();

          case ControlEnums.DropDownStyleKind.AutoFilter:
            return true;
        }
      }
      return false;
    }

    ViewMetrics IGridView.BeginGraphics()
    {
      return this.BeginRangeSession();
    }

    /// <summary>
    /// Gridlines are reported hidden below a Zoom of 40 even when DisplayGridlines is set. At 39
    /// showGridlines is false; at 40 it follows the setting.
    /// </summary>
    void IGridView.GetGridlineColor(out Color gridlineColor, out int gridlineColorIndex, out bool showGridlines)
    {
      IWorksheetWindowInfo info = GetWindowInfo();
      gridlineColor = info.GridlineColor;
      gridlineColorIndex = info.GridlineColorIndex;
      showGridlines = info.DisplayGridlines && (info.Zoom >= 40);
    }

    void IGridView.EndGraphics()
    {
      this.EndRangeSession();
    }

    /// <summary>
    /// Does nothing while the window reports IsScrollLocked. A split view on the fixed side scrolls the
    /// whole window; otherwise only this pane scrolls, and never before its minimum column. Each
    /// change is wrapped in the WindowInfoChanging, then WindowInfoChanged and
    /// ScrollPositionChanged events, and an unchanged column raises none.
    /// </summary>
    void IGridView.SetScrollColumn(int column)
    {
      if (!GetWindowLock().IsScrollLocked())
      {
        if (IsSplitView() && (!IsColumnSplitActive()))
        {
          // The window-wide write happens only when the view reports no column split; otherwise
          // this branch leaves the position as it is.
          if ((!IsSelectionActive() && (GetWindowInfo().ScrollColumn != column)))
          {
            GetWindowLock().RaiseEvent(EventKind.WindowInfoChanging);
            GetWindowInfo().ScrollColumn = column;
            GetWindowLock().RaiseEvent(EventKind.WindowInfoChanged);
            GetWindowLock().RaiseEvent(EventKind.ScrollPositionChanged);
          }
        }
        else if ((column >= GetHorizontalScrollMin()) && (GetActivePane().ScrollColumn != column))
        {
          GetWindowLock().RaiseEvent(EventKind.WindowInfoChanging);
          GetActivePane().ScrollColumn = column;
          GetWindowLock().RaiseEvent(EventKind.WindowInfoChanged);
          GetWindowLock().RaiseEvent(EventKind.ScrollPositionChanged);
        }
      }
    }

    /// <summary>
    /// Row counterpart of GetScrollColumn, falling back to GetVerticalScrollMin.
    /// </summary>
    int IGridView.GetScrollRow()
    {
      int scrollRow = GetActivePane().ScrollRow;
      if ((scrollRow < GetScrollBounds().GetFirstRow()) || (scrollRow > GetScrollBounds().GetLastRow()))
      {
        scrollRow = GetVerticalScrollMin();
      }
      return scrollRow;
    }

    /// <summary>
    /// Row counterpart of SetScrollColumn. In the window-wide branch the guard checks CanSplitRows, not
    /// the selection flag.
    /// </summary>
    void IGridView.SetScrollRow(int row)
    {
      if (!GetWindowLock().IsScrollLocked())
      {
        if (IsSplitView() && (!IsRowSplitActive()))
        {
          if ((!CanSplitRows() && (GetWindowInfo().ScrollRow != row)))
          {
            GetWindowLock().RaiseEvent(EventKind.WindowInfoChanging);
            GetWindowInfo().ScrollRow = row;
            GetWindowLock().RaiseEvent(EventKind.WindowInfoChanged);
            GetWindowLock().RaiseEvent(EventKind.ScrollPositionChanged);
          }
        }
        else if ((row >= GetVerticalScrollMin()) && (GetActivePane().ScrollRow != row))
        {
          GetWindowLock().RaiseEvent(EventKind.WindowInfoChanging);
          GetActivePane().ScrollRow = row;
          GetWindowLock().RaiseEvent(EventKind.WindowInfoChanged);
          GetWindowLock().RaiseEvent(EventKind.ScrollPositionChanged);
        }
      }
    }

    bool IGridView.IsRowUnfrozen()
    {
      return IsRowUnfrozen();
    }

    int IGridView.GetLastColumn()
    {
      return GetVisibleColumnEnd();
    }

    int IGridView.GetLastRow()
    {
      return GetVisibleRowEnd();
    }

    int IGridView.GetFirstColumn()
    {
      return GetHorizontalScrollMin();
    }

    #region PaneElementList

    /// <summary>
    /// List of a sheet's panes. Paint passes, pane lookups and scroll-pane collection walk it in
    /// index order, and new elements come from the sheet context's CreateEditor.
    /// </summary>
    internal class PaneElementList : UIElement.UIList<CellHitInfo>.SurfaceList
    {
        internal PaneElementList(SheetContext context)
        {
          this.sheetContext = context;
        }

        private SheetContext sheetContext ;

        /// <summary>
        /// Opens a render context from the controller's document, disposed by the using block. It
        /// searches the pane active for const_2 first, then every other pane in order until one
        /// finds the shape. The context locks the surface before the result is returned, which is
        /// null when no pane has the shape.
        /// </summary>
        internal ShapeBase FindElement(IShape shape)
        {
          using (RenderContext context = this.GetViewController().GetDocument())
          {
            context.BeginDraw(this.Surface);
            context.SetTag(this.Surface.GetTag());
            CellHitInfo activePane = this.FindPaneFor(ScrollAlignment.const_2);
            ShapeBase element = activePane.FindShapeElement(context, shape);
            if (element == null)
            {
              for (int i = 0; i < this.Count; i++)
              {
                CellHitInfo pane = this[i];
                if (pane != activePane)
                {
                  element = pane.FindShapeElement(context, shape);
                  if (element != null)
                  {
                    break;
                  }
                }
              }
            }
            context.Lock(this.Surface);
            return element;
          }
        }

        internal override UIElement CreateUIElement()
        {
            return this.sheetContext.CreateEditor();
        }

        internal void EndAllRanges()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].EndUpdate();
            }
        }

        internal void ResetAllRanges()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].ResetRange(null);
            }
        }

        /// <summary>
        /// Returns the first pane that IsPaneActive accepts for the alignment, or null when none
        /// does.
        /// </summary>
        internal CellHitInfo FindPaneFor(ScrollAlignment alignment)
        {
          int index;
          CellHitInfo item;

          for (index = 0; index < this.Count; index++)
            {
              item = this[index];
              if (item.IsPaneActive(alignment))
                {
                  return item;
                }
            }
            return null;
        }

        /// <summary>
        /// With flush set, each pane's range view is updated just before its test, so panes after
        /// the match stay unflushed. The first pane containing the point wins.
        /// </summary>
        internal CellHitInfo FindPaneAt(int x, int y, bool checkRange, bool flush)
        {
          int index;
          CellHitInfo     item;

          for (index = 0; index < this.Count; index++)
            {
             item = this[index];
              if (flush)
                {
                  item.FlushRangeNoLock();
                }
              if (item.IsCellVisible(x, y, checkRange))
                {
                  return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from the preferred pane and, if that pane cannot show the cell, takes the first
        /// other pane that can. When none can, the loop ends with pane holding the list's last
        /// element. Only the chosen pane is flushed.
        /// </summary>
        internal CellHitInfo SelectPane(int row, int column, ScrollAlignment alignment, bool flush)
        {
          CellHitInfo pane;
          CellHitInfo preferred = this.FindPaneFor(alignment);
          pane = preferred;
          if (!pane.IsVisibleAt(row, column))
          {
            for (int index = 0; index < this.Count; index++)
            {
              pane = this[index];
              if ((pane != preferred) && pane.IsVisibleAt(row, column))
              {
                break;
              }
            }
          }
          if (flush)
          {
            pane.FlushRangeNoLock();
          }
          return pane;
        }

        /// <summary>
        /// Largest right edge any pane draws to, each clipped to its own viewport. For example,
        /// range rights 300 and 900 in viewports ending at 400 and 800 give max(300, 800) = 800. An
        /// empty list gives 0.
        /// </summary>
        internal int GetMaxRightEdge()
        {
            int maxEdge = 0;
            for (int index = 0; index < this.Count; index++)
            {
                CellHitInfo pane = this[index];
                int edge = Math.Min(pane.GetRangeView().GetRight(), pane.GetViewportLastRow());
                maxEdge = Math.Max(maxEdge, edge);
            }
            return maxEdge;
        }

        /// <summary>
        /// Bottom counterpart of GetMaxRightEdge.
        /// </summary>
        internal int GetMaxBottomEdge()
        {
            int maxEdge = 0;
            for (int index = 0; index < this.Count; index++)
            {
                CellHitInfo pane = this[index];
                int edge = Math.Min(pane.GetRangeView().GetBottom(), pane.GetViewportBottomEdge());
                maxEdge = Math.Max(maxEdge, edge);
            }
            return maxEdge;
        }

        /// <summary>
        /// A lone pane is always collected. Otherwise only panes for which NeedsScroll holds are
        /// added, so the result may be empty.
        /// </summary>
        internal void CollectPanes(List<CellHitInfo> panes, bool unfrozen, bool rows)
        {
            panes.Clear();
            if (base.Count == 1)
            {
                panes.Add(this.First);
            }
            else
            {
                for (int i = 0; i < base.Count; i++)
                {
                    CellHitInfo item = this[i];
                    if (item.NeedsScroll(unfrozen, rows))
                    {
                        panes.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a reference pane: the window's ActivePane when the view is frozen, otherwise the
        /// cell selection's pane. It then collects the panes on that pane's side of the split for
        /// the axis. With one pane, unfrozen stays true and CollectPanes returns that pane.
        /// </summary>
        internal void CollectScrollPanes(List<CellHitInfo> panes, bool rows)
        {
            bool unfrozen = true;
            if (base.Count > 1)
            {
                bool splitView = this.sheetContext.IsFrozen() ;
                ScrollAlignment alignment = splitView ? ScrollAlignment.const_0 : ScrollAlignment.const_2;
                CellHitInfo pane = this.FindPaneFor(alignment);
                unfrozen = rows ? pane.IsRowUnfrozen() : pane.IsColumnUnfrozen();
            }
            this.CollectPanes(panes, unfrozen, rows);
        }

        /// <summary>
        /// Like CollectPanes but returns only the first match, falling back to the first pane when
        /// none matches.
        /// </summary>
        internal CellHitInfo FindFirstPane(bool unfrozen, bool rows)
        {
            for (int index = 0; index < this.Count; index++)
            {
                CellHitInfo item = this[index];
                if (item.NeedsScroll(unfrozen, rows))
                {
                    return item;
                }
            }
            return this.First;
        }

        /// <summary>
        /// Sets the surface and gives every pane the same pass in index order. For Track.Open it
        /// then removes UI elements in descending order, and finally resets the surface.
        /// </summary>
        internal void ApplyChange(PendingState state)
        {
            RenderContext context = state.PendingTarget();
            this.SetUIElementSurface(context, true);
            for (int i = 0; i < this.Count; i++)
            {
                this[i].ApplyEdit(state);
            }
            Track kind = state.PendingKind();
            if (kind == Track.Open)
            {
                this.RemoveUIElements(context, SortOrder2.Descending);
            }
            this.ResetUIElementSurface(context, true);
        }

        internal void SetAllReady(bool value)
        {
            for (int i = 0; i < base.Count; i++)
            {
                CellHitInfo item = this[i];
                item.SetReady(value);
            }
        }

        private ViewControllerBase GetViewController()
        {
            return this.sheetContext.GetController();
        }
    }

    #endregion PaneElementList

    #endregion Internal Properties, Methods, Functions and Fields

}
