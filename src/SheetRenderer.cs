/*
 * Drives drawing of one worksheet view. It owns a RenderState plus the fill, row, border, heading,
 * outline and shape renderers, and hands the RenderState to each of them. Paint and visibility
 * requests bind a RenderContext, run PrepareItem, draw or test, then clear the item state.
 * PrepareItem registers the context with the renderers, updates the grid layout, resolves the
 * sheet model's dirty marks into rectangles and, when the options ask for it, rebuilds cell fills
 * and borders with background calculation suspended. UpdateBounds splits the client area into
 * outline, heading and cell regions, and the interface members route shape queries to the host
 * view and options.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Shapes;

internal class SheetRenderer : IShapeLayout, IShapeSelector {
  private IGridView view;
  private RenderState renderState;
  /// <summary>
  /// Rectangle that DrawGridFrame paints in the grid-line style; RegisterItem also begins each
  /// context's drawing with it.
  /// </summary>
  private TabBarElement frame;
  private FormatStyle formatStyle;
  private OutlineRenderer outlineRenderer;
  private BorderRenderer borderRenderer;
  private SurfaceSegment.SegmentAppender fillBatch;
  private RowRenderer.RowCollection rows;
  private ShapeBase.ShapeContainer shapeContainer;
  private PivotItemList gridRenderer;
  private ShapeLayer shapeLayer;
  private GridLayout gridLayout;
  /// <summary>
  /// The whole area passed to UpdateBounds; the non-display paint path clips headings and the
  /// outline to it.
  /// </summary>
  private IntRectangle clientBounds;
  /// <summary>
  /// The cell area left after outline and heading space are removed.
  /// </summary>
  private IntRectangle bounds;

  internal SheetRenderer(IGridView gridView) {
    this.view = gridView;
    this.renderState = new RenderState(this);
    this.frame = new TabBarElement();
    this.formatStyle = new FormatStyle(this);
    this.outlineRenderer = new OutlineRenderer(this);
    this.borderRenderer = new BorderRenderer(this);
    this.fillBatch = new SurfaceSegment.SegmentAppender();
    this.rows = new RowRenderer.RowCollection(this);
    this.shapeContainer = new ShapeBase.ShapeContainer(this);
    this.gridRenderer = new PivotItemList(this);
    this.shapeLayer = new ShapeLayer(this);
    this.gridLayout = new GridLayout(this);
  }

  internal SurfaceSegment.SegmentAppender GetFillRenderer()
  {
    return this.fillBatch;
  }

  internal BorderRenderer GetCommentRenderer()
  {
    return this.borderRenderer;
  }

  internal FormatStyle GetShapeRenderer()
  {
    return this.formatStyle;
  }

  internal CellCalcState GetOptions()
  {
    return this.renderState.GetOptions();
  }

  internal PivotItemList GetGridRenderer()
  {
    return this.gridRenderer;
  }

  internal OutlineRenderer GetBorderRenderer()
  {
    return this.outlineRenderer;
  }

  internal RenderState GetRenderState()
  {
    return this.renderState;
  }

  internal SheetModel GetSheetModel()
  {
    return this.GetHostView().GetSheetModel();
  }

  internal IntRectangle GetBounds()
  {
    return this.bounds;
  }

  internal int GetBoundsLeft()
  {
    return this.bounds.GetX();
  }

  internal int GetBoundsTop()
  {
    return this.bounds.GetY();
  }

  /// <summary>
  /// Returns the stored width; GetBoundsBottom likewise returns the height, and DrawGridFrame uses
  /// both as sizes.
  /// </summary>
  internal int GetBoundsRight()
  {
    return this.bounds.GetWidth();
  }

  internal void SetBoundsRight(int value)
  {
    this.bounds.SetWidth(value);
  }

  internal int GetBoundsBottom()
  {
    return this.bounds.GetHeight();
  }

  internal void SetBoundsBottom(int value)
  {
    this.bounds.SetHeight(value);
  }

  internal int GetBoundsWidth()
  {
    return this.bounds.GetBottom();
  }

  internal int GetBoundsHeight()
  {
    return this.bounds.GetRight();
  }

  internal IGridView GetHostView()
  {
    return this.view;
  }

  internal GridLayout GetCellModel()
  {
    return this.gridLayout;
  }

  internal RowRenderer.RowCollection GetImageRenderer()
  {
    return this.rows;
  }

  internal ShapeBase.ShapeContainer GetLayoutRenderer()
  {
    return this.shapeContainer;
  }

  internal IWorkbookSet GetWorkbookSet()
  {
    return this.GetWorksheet().WorkbookSet;
  }

  internal IWorksheet GetWorksheet()
  {
    return this.GetHostView().GetWorksheet();
  }

  internal Worksheet2 GetSheetAsInfo()
  {
    return (Worksheet2)this.GetWorksheet();
  }

  internal bool TryRenderItem(RenderContext context)
  {
    // Background calculation stays suspended while cells render and is restored in finally, even
    // if rendering throws.
    Calculation calculation = this.BeginCalculationSuspend();
    try {
      this.renderState.BindItem(context);
      bool result = this.GetImageRenderer().RenderCells(this.renderState);
      this.renderState.ClearItemState();
      return result;
    }
    finally {
      this.RestoreCalculation(calculation);
    }
  }

  internal bool RenderSelection()
  {
    // With no item bound, cellState is None and PrepareLayout sets the vertical scroll budget to
    // zero.
    this.renderState.BindItem(null);
    this.renderState.PrepareLayout(false);
    bool result = this.GetImageRenderer().CollectScrollShapes(this.renderState);
    this.renderState.ClearItemState();
    return result;
  }

  internal void RegisterItem(RenderContext context)
  {
    // The frame is begun first, then each renderer attaches; PrepareItem repeats this on every
    // pass.
    context.BeginDraw(this.frame);
    this.fillBatch.AddUIElement(context);
    this.shapeLayer.Attach(context);
    this.rows.AddUIElement(context);
    this.gridRenderer.Attach(context);
    this.borderRenderer.Attach(context);
    this.formatStyle.Attach(context);
    this.outlineRenderer.Attach(context);
  }

  internal void ResetRenderState()
  {
    this.GetRenderState().ResetState();
  }

  internal void ClearItem(RenderContext context)
  {
    // Reset drops the bound sheet as well as the item references.
    this.GetRenderState().Reset();
    this.GetLayoutRenderer().ClearItems(context, true);
  }

  internal bool IsItemVisible(RenderContext context)
  {
    // Runs the full PrepareItem, so a visibility check also resolves dirty marks and may rebuild
    // fills.
    this.renderState.BindItem(context);
    this.PrepareItem(this.renderState);
    bool result = this.GetImageRenderer().RenderWindow(this.renderState);
    this.renderState.ClearItemState();
    return result;
  }

  internal void UpdateBounds(IntRectangle area, int headerWidth, int headerHeight, int outlineWidth, int outlineHeight)
  {
    // For example, area 0,0,800,600 with headers 40x20 and outline 10x12 puts the headings at
    // 10,12, and the cells at 50,32 with size 750 by 568.
    this.clientBounds = area;
    int left = this.clientBounds.GetX();
    int top = this.clientBounds.GetY();
    int width = this.clientBounds.GetWidth();
    int height = this.clientBounds.GetHeight();
    int frameLeft = left + outlineWidth;
    int frameTop = top + outlineHeight;
    int cellLeft = frameLeft + headerWidth;
    int cellTop = frameTop + headerHeight;
    int cellWidth = width - headerWidth - outlineWidth;
    int cellHeight = height - headerHeight - outlineHeight;
    this.bounds.SetX(cellLeft);
    this.bounds.SetY(cellTop);
    this.bounds.SetWidth(cellWidth);
    this.bounds.SetHeight(cellHeight);
    this.formatStyle.SetBounds(frameLeft, frameTop, headerWidth, headerHeight);
    this.outlineRenderer.SetBounds(left, top, outlineWidth, outlineHeight);
    this.shapeContainer.SetBounds(cellLeft, cellTop, cellWidth, cellHeight);
  }

  internal void PaintItem(RenderContext context)
  {
    this.renderState.BindItem(context);
    this.PaintLayers(this.renderState);
    this.renderState.ClearItemState();
  }

  internal void RefreshItem(RenderContext context)
  {
    this.shapeContainer.Render(context);
  }

  private void PrepareItem(RenderState state) {
    RenderContext context = state.GetItem();
    this.RegisterItem(context);
    // The layout is updated before the model is resolved, since RebuildChangedRanges maps primary
    // rectangles through this layout and reads the primaryRects that SyncFromRender fills.
    this.gridLayout.Update(context.Metrics());
    this.GetSheetModel().SyncFromRender(state);
    this.GetSheetModel().RebuildChangedRanges(state);
    if (this.GetOptions().HasPrimaryFlagOne()) {
      Calculation calculation = this.BeginCalculationSuspend();
      this.RenderCellFills(state);
      this.borderRenderer.BuildBorderGrid(state);
      state.GetSheet().ClearFormatCache();
      this.RestoreCalculation(calculation);
      this.GetOptions().ClearPrimaryFlags(BorderFlags.Top);
    }
    this.outlineRenderer.RenderOutline(context);
    this.formatStyle.UpdateLayout(context);
    this.shapeContainer.Draw(context);
  }

  private void RenderCellFills(RenderState state)
  {
    RenderContext context = state.GetItem();
    this.fillBatch.Reset(0);
    this.rows.Begin(state);
    // Passing true clears print suppression, which cells with an active background color set again
    // below.
    state.PrepareLayout(true);
    Worksheet2 sheet = state.GetSheet();
    IRange range = state.GetRange();
    GridParts.Track rowTrack = this.gridLayout.GetRowTrack();
    GridParts.Track columnTrack = this.gridLayout.GetColumnTrack();
    RowFlags mergeHelper = this.gridLayout.GetChange();
    bool flag = mergeHelper.IsChanged();
    CellRange mergeArea;
    mergeArea = new CellRange();
    // When the layout reports a change, cells inside its changed range are left out of the row
    // renderers.
    mergeHelper.GetChangedRange(ref mergeArea, true, false);
    RangeIndex curIsActiveCell = this.GetSheetModel().GetPrimaryRects();
    int num_rows = rowTrack.GetCount();
    int num_cols = columnTrack.GetCount();
    // num4 is the running top pixel of the current row; num7 is the running left pixel within that
    // row.
    int num4 = this.gridLayout.GetTop();
    int row = 0;
    while (row < num_rows) {
      GridParts rowPart = rowTrack.GetPart(row);
      int num6 = rowPart.GetIndex();
      int num7 = this.gridLayout.GetLeft();
      int h = rowPart.GetSize();
      RowRenderer rowRenderer = this.rows[row];
      rowRenderer.BeginRow(state, num6, num4, h);
      int col = 0;
      while (col < num_cols) {
        GridParts columnPart = columnTrack.GetPart(col);
        int num12 = columnPart.GetIndex();
        int w = columnPart.GetSize();
        IRange cell = range[num6, num12];
        IRange range3 = state.ApplyCellRange(cell);
        // A different object means the cell lies in a merge, so formatting and fill come from the
        // merge's top-left cell while the rectangle stays this grid cell's.
        if (!object.ReferenceEquals(cell, range3)) { // There's a merge
          cell = range[range3.Row, range3.Column];
        }
        IntRectangle cellRect = new IntRectangle(num7, num4, w, h);
        // Only cells in the model's primary rectangles get content drawn; the fills below are
        // computed for every visible cell.
        if (curIsActiveCell.ContainsCell(num6, num12)) {
          if (!flag || !mergeArea.ContainsCell(num6, num12)) {
            rowRenderer.AddCell(state, cell, range3, num12, ref cellRect);
          }
        }
        IInterior interior = cell.Interior;
        Pattern pattern = interior.Pattern;
        Color cellColor = ColorPalette.GetInteriorColor(interior);
        Color secondaryColor = ColorPalette.GetPatternColor(interior);
        bool bkgrdColorIsActive = false;
        // The sheet may rewrite the pattern and both colors; a raised flag marks the pass as
        // print-suppressed, which RestoreCalculation reads.
        sheet.SetCellPattern(cell.Row, cell.Column, ref pattern, ref cellColor, ref secondaryColor, ref bkgrdColorIsActive);
        if (bkgrdColorIsActive) {
          state.SetPrintSuppressed(true);
        }
        // A zero pattern draws nothing. Otherwise the rectangle grows one pixel right and down, so
        // 64 by 20 becomes 65 by 21.
        if (pattern != 0) {
          int num14 = cellRect.GetWidth() + 1;
          cellRect.SetWidth(num14);
          num14 = cellRect.GetHeight() + 1;
          cellRect.SetHeight(num14);
          if (pattern == Pattern.Solid) {
            if (!cellColor.IsEmptyOrTransparent) {
              this.fillBatch.AppendSolid(cellColor, ref cellRect);
            }
          }
          else {
            FillKind pattern2 = ColorPalette.ToPatternCode(pattern);
            // Gray75 swaps the two colors before the fill is appended.
            if (pattern == Pattern.Gray75) {
              Color color = cellColor;

              cellColor = secondaryColor;
              secondaryColor = color;
            }
            // A patterned fill is drawn when the cell color is visible, or while printing when
            // only the secondary color is.
            if (!cellColor.IsEmptyOrTransparent || ((state.GetCellState() == DrawStatus.Printing) && !secondaryColor.IsEmptyOrTransparent)) {
              this.fillBatch.AppendFill(pattern2, secondaryColor, cellColor, ref cellRect);
            }
          }
        }
        num7 += w;
        col++;
      }
      rowRenderer.EndRow(state);
      num4 += h;
      row++;
    }
    // Clears the layout change, so the merge exclusion applies to one rebuild only.
    mergeHelper.Reset();
    this.rows.End(state);
    this.fillBatch.Finish(context);
  }

  private void PaintLayers(RenderState state) {
    RenderContext context = state.GetItem();
    this.PrepareItem(state);
    // Display contexts repaint every layer, clipped to the grid's client bounds.
    if (context.IsDisplay()) {
      context.AddRect(this.gridLayout.GetClientBounds());
      this.fillBatch.Paint(context);
      this.rows.Paint(state);
      this.gridRenderer.ReleaseItems(state);
      context.ClearRects();
      this.formatStyle.Render(context);
      this.borderRenderer.Paint(context);
      this.RefreshItem(context);
    }
    else {
      bool shouldInvalidateVisible = this.GetSheetModel().HasPendingWork();
      bool gridHeadingResizeInvalid = this.gridLayout.GetRowTrack().IsChanged() || this.gridLayout.GetColumnTrack().IsChanged();
      DrawStatus uiValueState = state.GetCellState();
      bool repaintCells = shouldInvalidateVisible;
      bool repaintHeadings = shouldInvalidateVisible || gridHeadingResizeInvalid;
      // Partial and Highlighted states also repaint cells after a resize. For example, with no
      // pending work and a changed column track, Partial repaints cells and headings, while None
      // repaints only headings.
      if ((uiValueState == DrawStatus.Partial) || (uiValueState == DrawStatus.Highlighted)) {
        repaintCells = repaintHeadings;
      }
      if (repaintCells) {
        context.AddRects(this.GetSheetModel().GetChangedRanges());
        this.DrawGridFrame(context);
        this.fillBatch.Paint(context);
        this.shapeLayer.Paint2(context);
        this.rows.Paint(state);
        this.gridRenderer.ReleaseItems(state);
        this.borderRenderer.Paint(context);
        context.ClearRects();
      }
      // Headings are clipped to the whole client area; the outline renders on every non-display
      // pass.
      context.AddRect(this.clientBounds);
      if (repaintHeadings) {
        this.formatStyle.Render(context);
      }
      this.outlineRenderer.Render(context);
      context.ClearRects();
    }
  }

  private void DrawGridFrame(RenderContext context)
  {
    int num = this.GetBoundsLeft();
    int num2 = this.GetBoundsTop();
    // Width and height are capped at the cell model's extent plus one. Each span inset then takes
    // one pixel from the left or top, so left 50 with width 300 becomes 51 and 299.
    int num3 = Math.Min(this.GetBoundsRight(), this.GetCellModel().GetRight()) + 1;
    int num4 = Math.Min(this.GetBoundsBottom(), this.GetCellModel().GetBottom()) + 1;
    this.frame.Place(num, num2, num3, num4);
    if (this.formatStyle.HasAltSpan()) {
      this.frame.SetLeft(this.frame.Left() + 1);
      this.frame.SetWidth(this.frame.Width() - 1);
    }
    if (this.formatStyle.HasSpan()) {
      this.frame.SetTop(this.frame.Top() + 1);
      this.frame.SetHeight(this.frame.Height() - 1);
    }
    BorderStyle2 gridStyle = context.GetFillForKind(BorderKind.GridLine);
    this.frame.PaintWith(context, gridStyle, null);
  }

  private void RestoreCalculation(Calculation calculation)
  {
    WorkbookContext workbookContext = (WorkbookContext)this.GetWorkbookSet();
    // Restores the mode saved by BeginCalculationSuspend. When background calculation is on and
    // the last fill pass was print-suppressed, an engine with pending work gets its calc id
    // incremented.
    workbookContext.SetBackgroundMode(calculation);
    if (workbookContext.BackgroundCalculation && this.renderState.IsPrintSuppressed()) {
      CalcEngine engine = workbookContext.calcEngine;
      if (engine.HasPendingWork()) {
        engine.IncrementCalcId();
      }
    }
  }

  private Calculation BeginCalculationSuspend()
  {
    Calculation calculationState;
    calculationState = ((WorkbookContext)this.GetWorkbookSet()).SuspendBackgroundMode();
    return calculationState;
  }

  void IShapeSelector.ClearChartFlags(BorderFlag flags)
  {
    this.GetOptions().ClearStateFlags(flags);
  }

  void IShapeSelector.ClearViewFlags(ViewFlags flags)
  {
    this.GetOptions().ClearSecondaryFlags(flags);
  }

  LockableControlShape IShapeSelector.CreateCustomShape(ShapeBase.ShapeContainer container, IShape shape)
  {
    return this.GetHostView().CreateCustomShape(container, shape);
  }

  LockableControlShape IShapeSelector.CreateFormControl(ShapeBase.ShapeContainer container, IShape shape)
  {
    return this.GetHostView().CreateFormControl(container, shape);
  }

  ViewMetrics IShapeSelector.BeginGraphics()
  {
    return this.GetHostView().BeginGraphics();
  }

  void IShapeSelector.EndGraphics()
  {
    this.GetHostView().EndGraphics();
  }

  bool IShapeSelector.IsShapeAllowed(IShape shape)
  {
    return this.GetHostView().IsShapeAllowed(shape);
  }

  ShapeLayout IShapeSelector.GetShapeLayout()
  {
    return this.GetHostView().GetLayout();
  }

  BorderFlag IShapeSelector.GetChartFlags()
  {
    return this.GetOptions().GetStateFlags();
  }

  ViewFlags IShapeSelector.GetViewFlags(bool resetBackground)
  {
    // Passing true first clears the sheet's background-dirty flag.
    if (resetBackground) {
      this.GetSheetAsInfo().SetBackgroundDirty(false);
    }
    return this.GetOptions().GetSecondaryFlags();
  }

  void IShapeSelector.GetLockState(IShape shape, out bool isLocked, out bool isHidden)
  {
    ShapeHelpers2.GetLockState(this.GetWorksheet(), shape, out isLocked, out isHidden);
  }

  void IShapeSelector.EnumerateShapes()
  {
    this.shapeLayer.Reset();
    CellRange itemToRestoreForUpdate;
    itemToRestoreForUpdate = new CellRange();
    // Drawings render only when the layout reports a visible range; the graphics from
    // BeginGraphics are released in finally.
    if (this.GetCellModel().GetVisibleRange(ref itemToRestoreForUpdate)) {
      ViewMetrics metrics = this.GetHostView().BeginGraphics();
      try {
        this.GetSheetAsInfo().RenderDrawings(this, metrics, ref itemToRestoreForUpdate);
      }
      finally {
        this.GetHostView().EndGraphics();
      }
    }
  }

  bool IShapeSelector.ShouldPrint(IShape shape)
  {
    ShapeType type = shape.Type;
    // Comments print only when page setup places them in place; other shapes follow their
    // PrintObject setting.
    if (type != ShapeType.Comment) {
      return shape.PrintObject;
    }
    return (this.GetWorksheet().PageSetup.PrintComments == PrintLocation.InPlace);
  }

  void IShapeLayout.AddPendingShape(IShape shape, CellRange area)
  {
    this.shapeLayer.AddShape(shape, area);
  }

  void IShapeLayout.PlaceShape(ViewMetrics metrics, IShape shape, IntRectangle shapeBounds, IntRectangle anchorBounds)
  {
    bool isComment;
    // A popped-up comment shown in a view that shows comments is pushed down so its top sits no
    // higher than the row overflow limit. For example, a limit of 30 and a top of 12 move both
    // shape and anchor down 18.
    if ((isComment = (shape.Type == ShapeType.Comment)) && (((DrawingTypes.ShapeImpl)shape).PoppedUp == DrawingTypes.ShapeImpl.PopState.Shown) && this.GetHostView().ShowsComments()) {
      int num = metrics.GetRowOverflow(2.0);
      if (shapeBounds.GetY() < num) {
        int amount = num - shapeBounds.GetY();
        shapeBounds.Offset(0, amount);
        anchorBounds.Offset(0, amount);
      }
    }
    ShapeBase added = this.shapeContainer.AddShape(shape, shapeBounds, anchorBounds);
    if (added != null) {
      // A comment gets the current shape-layer item as owner only when that item holds this shape;
      // every other shape gets null.
      IProvider owner = null;
      if (isComment) {
        ShapeLayer.ShapeItem current = this.shapeLayer.CurrentItem();
        if ((current != null) && current.Shape() == shape) {
          owner = current;
        }
      }
      added.SetOwner(owner);
    }
  }
}
