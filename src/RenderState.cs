/*
 * Holds the per-pass drawing state that SheetRenderer shares with its row and border renderers:
 * the bound RenderContext, its metrics, the worksheet and its cells, the visible column span,
 * shear-rotation data and per-row highlight flags. BindItem must come first; it captures the item
 * and sheet and arms a lazy, one-time load of merged ranges for the visible rows. PrepareLayout
 * then reads the column track and rotation, InitializeScroll sets the scroll budgets that ScrollBy
 * consumes, and BeginCell/EndCell bracket each row. ClearItemState drops item-derived references
 * after a pass but keeps the sheet; ResetState drops the sheet too.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal class RenderState {
  private readonly SheetRenderer host;
  private readonly CellCalcState options;
  private readonly CellLayout2 drawCache;
  private ViewMetrics metrics;
  private RenderContext item;
  private Worksheet2 sheet;
  private IRange range;
  private SpreadsheetGear.Advanced.Cells.IValues values;
  private List<CellRange> mergedRanges;
  private RowRenderer currentRow;
  private DrawStatus cellState;
  private bool isBlocked;
  private bool isHighlighted;
  /// <summary>
  /// Set by BindItem and cleared by EnsureMergedRanges, so merged ranges are queried at most once
  /// per bind.
  /// </summary>
  private bool isEnabled;
  private bool showGridLines;
  private bool showHeadings;
  private bool printSuppressed;
  private bool isVisible;
  private bool isRotated;
  private int scrollOffset;
  /// <summary>
  /// Vertical scroll budget set by PrepareLayout; it is zero when no item is bound.
  /// </summary>
  private int blockHeight;
  /// <summary>
  /// Horizontal scroll budget set by InitializeScroll: the height divided by the shear tangent when
  /// rotated, otherwise zero.
  /// </summary>
  private int blockWidth;
  private int firstColumn;
  private int lastColumn;
  /// <summary>
  /// Pixels already taken from the budgets by ScrollBy, in the negative and positive directions;
  /// InitializeScroll zeroes both.
  /// </summary>
  private int leftClipped;
  private int rightClipped;
  /// <summary>
  /// Tangent of the absolute shear angle, refreshed only when PrepareLayout finds a rotation.
  /// </summary>
  private double shearTangent;
  private int startRow;
  private int startColumn;
  private int cursorIndex;

  internal RenderState(SheetRenderer owner) {
    this.host = owner;
    this.drawCache = new CellLayout2();
    this.options = new CellCalcState();
    // Starts with every border, view and state flag applied.
    this.options.ApplyFlags(BorderFlags.All, ViewFlags.Full, BorderFlag.All);
  }

  internal IRange GetRange()
  {
    return this.range;
  }

  internal ViewMetrics GetLayoutInfo()
  {
    return this.metrics;
  }

  internal RenderContext GetItem()
  {
    return this.item;
  }

  internal DrawStatus GetCellState()
  {
    return this.cellState;
  }

  internal bool HasItem()
  {
    return this.item != null;
  }

  internal bool IsVisible()
  {
    return this.isVisible;
  }

  internal bool IsRotated()
  {
    return this.isRotated;
  }

  internal bool IsPrintSuppressed()
  {
    return this.printSuppressed;
  }

  internal void SetPrintSuppressed(bool value)
  {
    this.printSuppressed = value;
  }

  /// <summary>
  /// Returns the ShowFormulas value that BindItem captured from the host view.
  /// </summary>
  internal bool HasEmbeddedObjects()
  {
    return this.showGridLines;
  }

  /// <summary>
  /// Returns the ShowZeros value that BindItem captured from the host view.
  /// </summary>
  internal bool HasRowLinks()
  {
    return this.showHeadings;
  }

  internal bool IsBlocked()
  {
    return this.isBlocked;
  }

  /// <summary>
  /// The model's primary rectangles; BeginCell treats any row listed here as blocked.
  /// </summary>
  internal RangeIndex GetDirtyList()
  {
    return this.GetSheetModel().GetPrimaryRects();
  }

  internal CellCalcState GetOptions()
  {
    return this.options;
  }

  internal int GetScrollOffset()
  {
    return this.scrollOffset;
  }

  internal void SetScrollOffset(int value)
  {
    this.scrollOffset = value;
  }

  internal int GetRotationAngle()
  {
    return this.blockHeight;
  }

  internal int GetRotatedOffset()
  {
    return this.blockWidth;
  }

  internal SheetRenderer GetHost()
  {
    return this.host;
  }

  internal SheetModel GetSheetModel()
  {
    return this.GetHost().GetSheetModel();
  }

  internal GridLayout GetCellModel()
  {
    return this.GetHost().GetCellModel();
  }

  internal int GetStartRow()
  {
    return this.startRow;
  }

  internal int GetStartColumn()
  {
    return this.startColumn;
  }

  /// <summary>
  /// Post-increment: after InitializeScroll the first call returns 0, the next returns 1, and so
  /// on.
  /// </summary>
  internal int NextCursorIndex()
  {
    return this.cursorIndex++;
  }

  /// <summary>
  /// Returns the last column index that PrepareLayout took from the column track.
  /// </summary>
  internal int GetRowOffset()
  {
    return this.lastColumn;
  }

  /// <summary>
  /// Returns the first column index that PrepareLayout took from the column track.
  /// </summary>
  internal int GetColumnOffset()
  {
    return this.firstColumn;
  }

  internal int GetPositiveRemaining()
  {
    return this.rightClipped;
  }

  internal int GetNegativeRemaining()
  {
    return this.leftClipped;
  }

  internal SpreadsheetGear.Advanced.Cells.IValues GetValues()
  {
    return this.values;
  }

  internal Workbook2 GetSheetInfo()
  {
    return this.GetSheet().GetParentWorkbook();
  }

  internal Worksheet2 GetSheet()
  {
    return this.sheet;
  }

  /// <summary>
  /// Unlike ClearItemState, this also drops the sheet, so GetSheet returns null and ApplyRange does
  /// nothing until the next BindItem.
  /// </summary>
  internal void ResetState()
  {
    this.sheet = null;
    this.item = null;
    this.metrics = null;
    this.range = null;
    this.values = null;
  }

  internal void Reset()
  {
    this.ResetState();
  }

  /// <summary>
  /// Keeps the sheet, so lookups that only need it, such as ApplyRange, still work between passes.
  /// </summary>
  internal void ClearItemState()
  {
    this.item = null;
    this.metrics = null;
    this.range = null;
    this.values = null;
  }

  internal int AdvanceRows(int row) {
    return this.GetSheet().GetRowHeightPixels(this.GetLayoutInfo(), row);
  }

  internal int AdvanceRange(int firstRow, int lastRow) {
    return this.GetSheet().SumColumnWidthPixelsInRange(this.GetLayoutInfo(), firstRow, lastRow);
  }

  /// <summary>
  /// Spends what remains of the chosen budget (blockWidth when useWidth, otherwise blockHeight) in
  /// the given direction. For example, blockWidth 20 with rightClipped 5 leaves 15 for a forward
  /// shift; if the sheet moves 8 pixels, rightClipped becomes 13. When the budget is used up or
  /// start is unchanged, start is returned and the counters stay as they are.
  /// </summary>
  internal int ScrollBy(int row, int start, int direction, bool useWidth) {
    int result = start;
    int num = (useWidth ? this.GetRotatedOffset() : this.GetRotationAngle());
    num -= ((direction >= 0) ? this.rightClipped : this.leftClipped);
    if (num > 0) {
      int amountMovedToSplit;
      result = this.GetSheet().ComputeColumnShift(this.GetLayoutInfo(), row, start, direction, num, out amountMovedToSplit);
      if (result != start) {
        if (direction < 0) {
          this.leftClipped += amountMovedToSplit;
        }
        else {
          this.rightClipped += amountMovedToSplit;
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Every call resets the single shared CellLayout2, so a layout returned by an earlier call must
  /// not be kept across calls.
  /// </summary>
  internal CellLayout2 GetDrawCache()
  {
    this.drawCache.Reset();
    this.drawCache.ResetBounds();
    return this.drawCache;
  }

  internal IRange ApplyCellRange(IRange cell) {
    this.EnsureMergedRanges();
    return this.GetSheet().ResolveMergedRange(cell, this.mergedRanges);
  }

  internal void ApplyRange(ref int row, ref int column) {
    // Leaves row and column unchanged when no sheet is bound.
    if (this.sheet != null) {
      this.EnsureMergedRanges();
      this.GetSheet().ResolveMergedCorner(ref row, ref column, this.mergedRanges);
    }
  }

  /// <summary>
  /// Scans the list again after each growth, so a merge earlier in the list that the grown area
  /// now overlaps is also included.
  /// </summary>
  internal void FilterRects(ref CellRange area) {
    // Reads the merged list as last loaded and does not load it itself; with no list, the area
    // comes back unchanged.
    if (this.mergedRanges != null) {
      bool[] taken = new bool[this.mergedRanges.Count];
      for (int i = 0; i < this.mergedRanges.Count; i++) {
        CellRange merged;
        merged = this.mergedRanges[i];
        if (!taken[i] && area.OverlapsRangeRef(ref merged)) {
          area.GrowToInclude(merged);
          taken[i] = true;
          // Setting i to -1 makes the loop increment land on index 0. The taken flags let each
          // merge grow the area at most once, so the rescans end.
          i = -1;
        }
      }
    }
  }

  internal bool IsCellDirty(int row, int column) {
    this.EnsureMergedRanges();
    return this.GetSheet().ContainsCellIn(row, column, this.mergedRanges);
  }

  internal bool HasSelection() {
    this.EnsureMergedRanges();
    // True when the merge query returned a list rather than null, even if that list is empty.
    return this.mergedRanges != null;
  }

  /// <summary>
  /// With a null context, cellState becomes None and metrics keep their last value; the sheet,
  /// cells and view flags are refreshed either way.
  /// </summary>
  internal void BindItem(RenderContext context)
  {
    this.item = context;
    if (this.item != null) {
      this.metrics = this.item.Metrics();
      this.cellState = this.item.GetStatus(this.GetHost().GetCommentRenderer());
    }
    else {
      this.cellState = DrawStatus.None;
    }
    this.sheet = this.GetHost().GetSheetAsInfo();
    this.range = this.sheet.Cells;
    this.values = this.sheet;
    this.showGridLines = this.GetHost().GetHostView().ShowFormulas();
    this.showHeadings = this.GetHost().GetHostView().ShowZeros();
    // Re-arms EnsureMergedRanges so the next merge lookup queries the newly bound sheet.
    this.isEnabled = true;
  }

  internal void PrepareLayout(bool resetPicture)
  {
    GridParts.Track columns = this.GetCellModel().GetColumnTrack();
    int shearAngle = this.GetSheetInfo().GetSmallestLevel();
    this.firstColumn = columns.GetFirst();
    this.lastColumn = columns.GetLast();
    // Visible only when the column track reports no change.
    this.isVisible = !columns.IsChanged();
    // A shear angle counts as rotation only when it is nonzero and strictly between -90 and 90.
    // For example, 30 gives a tangent of about 0.577, while 0 or 90 leaves isRotated false and the
    // old tangent untouched.
    this.isRotated = (shearAngle != 0) && (shearAngle > -90) && (shearAngle < +90);
    if (this.isRotated) {
      float num = AngleMath.ToRadians(System.Math.Abs(shearAngle));
      this.shearTangent = System.Math.Tan(num);
    }
    if (this.HasItem()) {
      this.blockHeight = this.GetLayoutInfo().GetIndentFromPosition(5400.0);
    }
    else {
      this.blockHeight = 0;
    }
    // Only a fill rebuild (resetPicture) clears the print-suppressed flag, which RenderCellFills
    // may then set again.
    if (resetPicture) {
      this.printSuppressed = false;
    }
  }

  internal void InitializeScroll(int row, int column, int height)
  {
    if (this.IsRotated()) {
      // For example, a height of 20 at 30 degrees gives 20 / 0.577, truncated to 34; at 45 degrees
      // it gives 20.
      this.blockWidth = (int)(height / this.shearTangent);
    }
    else {
      this.blockWidth = 0;
    }
    this.rightClipped = (this.leftClipped = 0);
    this.startRow = row;
    this.startColumn = column;
    this.cursorIndex = 0;
  }

  internal void BeginCell(RowRenderer row)
  {
    this.currentRow = row;
    this.cellState = this.GetItem().GetStatus(this.currentRow);
    // A row is blocked while the model is deferred or when its index lies in the primary dirty
    // rectangles; every blocked row is also highlighted.
    this.isBlocked = this.GetSheetModel().IsDeferred() || this.GetDirtyList().ContainsRow(this.currentRow.GetRowIndex());
    this.isHighlighted = this.isBlocked || this.cellState == DrawStatus.Highlighted;
    // Highlighted rows are attached to the item here and must be detached by EndCell, which checks
    // the same flag.
    if (this.isHighlighted) {
      this.currentRow.CompleteFrom(this.GetItem(), true);
    }
  }

  internal void EndCell()
  {
    if (this.isHighlighted) {
      this.currentRow.DetachFrom(this.GetItem(), true);
    }
    this.currentRow = null;
    this.cellState = DrawStatus.None;
    this.isBlocked = false;
    this.isHighlighted = false;
  }

  private void EnsureMergedRanges() {
    if (this.isEnabled) {
      GridParts.Track rows = this.GetCellModel().GetRowTrack();
      int firstRow = rows.GetFirst();
      int lastRow = rows.GetLast();
      // Fetches merges that overlap the visible rows across every column, so later lookups in the
      // same bind all work from this one list.
      this.mergedRanges = this.GetSheet().GetRangesOverlapping(firstRow, 0, lastRow, SpreadsheetLimits.MaxColumnIndex);
      this.isEnabled = false;
    }
  }
}
