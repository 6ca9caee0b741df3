/*
 * Lays out a worksheet window as a set of panes, maps pixel points to cells and back, and drives
 * cell and shape selection for that window. LayoutPanes turns the window info's freeze or split
 * settings, headings and outline levels into pane rectangles whenever the refresh state's option
 * two is set, and hit-testing or scrolling calls it first. Selection gestures run through
 * SelectCell, then ApplySelectionChange, then FinishSelection, and edit either the cell selection
 * copy or, while a formula editor is attached, the pending reference selection. ApplySelection
 * later writes the cell selection back to the window info and raises host events around that
 * change. Metric lookups are bracketed by BeginMetrics and EndMetrics in try/finally, and
 * Invalidate records dirty flags, some of which imply others.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Shapes;

/// <summary>
/// Subclasses supply the command handler, the interaction tools by kind and the shape editor
/// through the abstract factories. The constructor calls each factory it uses, and the IShapeEditor
/// members let the shape editor call back into pane layout, metrics and selection.
/// </summary>
internal abstract class SheetContext : ChartElementBase , FormulaEditor.IFormulaHost, IShapeEditor
{
    /// <summary>
    /// Made by CreateFormatter and returned by SheetView. GetCommandHandler prefers its chart
    /// element over the default handler.
    /// </summary>
    private ShapeEditorBase shapeEditor;
    /// <summary>
    /// One CellHitInfo per window pane. LayoutPanes resizes it to the window's pane count with
    /// SetCount before it initializes any entry.
    /// </summary>
    private CellHitInfo.PaneElementList paneList;
    private SelectionOverlay selectionOverlay;
    private FormulaEditor formulaEditor;
    /// <summary>
    /// Cell selection copy that EnsureCellSelection reloads from the window info. ActiveSelection
    /// returns it while no formula editor is attached.
    /// </summary>
    private ShapeLayoutInfo cellSelectionInfo;
    /// <summary>
    /// Reference selection used while a formula editor is attached. Attach and Detach clear it, and
    /// UpdateSharedOwner turns its areas into the formula reference.
    /// </summary>
    private ShapeLayoutInfo pendingSelectionInfo;
    /// <summary>
    /// Set by ApplySelectionChange. Any value other than Stopped makes IsRangeSelection true until
    /// ResetSelectionState runs.
    /// </summary>
    private Speed selectionSpeed;
    /// <summary>
    /// Bit flags stored by ApplySelectionChange. The IsExtend, IsAdd, IsRemove and IsToggle
    /// selection methods test one bit each.
    /// </summary>
    private Modifiers selectionModifiers;
    private WorkbookCommandHandler defaultHandler;
    /// <summary>
    /// Created for Rating.Four. HeaderStyleView casts it to ShapeFrameBase, and GetTool tries it
    /// last.
    /// </summary>
    private InteractionTool headerTool;
    private InteractionTool toolTwo;
    private InteractionTool toolThree;
    private InteractionTool toolOne;
    private InteractionTool toolZero;
    /// <summary>
    /// Pane under the pointer at the last GetTool call. It is null when that point hit no pane.
    /// </summary>
    private CellHitInfo hitPane;
    /// <summary>
    /// Set only by SetHoverCell while panes are frozen, and cleared by ClearPendingPane.
    /// EffectivePane prefers it over hitPane.
    /// </summary>
    private CellHitInfo hoverPane;
    /// <summary>
    /// hasColumnSplit, hasRowSplit and isFrozen are assigned during a layout pass in LayoutPanes,
    /// so between passes they describe the last layout.
    /// </summary>
    protected bool hasColumnSplit;
    protected bool hasRowSplit;
    protected bool isFrozen;
    /// <summary>
    /// Pixel width of the row header, taken from GetDigitWidth(rowHeaderDigits). It is 0 when
    /// headings are hidden.
    /// </summary>
    private int rowHeaderWidth;
    /// <summary>
    /// Largest GetLastRow value over the panes that show a row header. UpdateHeaderDigits stores
    /// it, and the header width is derived from it.
    /// </summary>
    private int rowHeaderDigits;

    /// <summary>
    /// The abstract factories are called from the constructor. At that point paneList,
    /// selectionOverlay and both selection copies are still null, so overrides must not reach them.
    /// </summary>
    internal abstract WorkbookCommandHandler CreatePrimaryHandler();
    internal abstract InteractionTool CreateHandlerOfKind(Rating kind);
    internal abstract CellHitInfo CreateEditor();
    internal abstract ShapeEditorBase CreateFormatter();
	/// <summary>
	/// Tools are created for Rating.Four, Two, Three, One and Zero. GetTool later tries them in the
	/// order One, Two, Three, Zero, then the Rating.Four header tool.
	/// </summary>
	internal SheetContext(ViewControllerBase controller) : base(controller)
	{
		this.shapeEditor = this.CreateFormatter();
		this.defaultHandler = this.CreatePrimaryHandler();
		this.headerTool = this.CreateHandlerOfKind(Rating.Four);
		this.toolTwo = this.CreateHandlerOfKind(Rating.Two);
		this.toolThree = this.CreateHandlerOfKind(Rating.Three);
		this.toolOne = this.CreateHandlerOfKind(Rating.One);
		this.toolZero = this.CreateHandlerOfKind(Rating.Zero);
		this.paneList = new CellHitInfo.PaneElementList(this);
		this.selectionOverlay = new SelectionOverlay(this);
		this.cellSelectionInfo = new ShapeLayoutInfo();
		this.pendingSelectionInfo = new ShapeLayoutInfo();
		// A new context starts with no gesture and no modifiers, so IsRangeSelection and every
		// modifier test return false.
		this.selectionSpeed = Speed.Stopped;
		this.selectionModifiers = Modifiers.NoneModifier;
	}

    /// <summary>
    /// ActiveCell, ActiveCellAreaIndex and ActivePaneIndex read the window info live through
    /// GetSheetInfo on each call. ApplySelectionToWindow compares these values with the selection
    /// copy.
    /// </summary>
    internal IRange ActiveCell()
    {
        return this.ActiveWindowInfo().ActiveCell;
    }

    internal int ActiveCellAreaIndex()
    {
        return this.ActiveWindowInfo().ActiveCellAreaIndex;
    }

    internal int ActivePaneIndex()
    {
        return this.ActiveWindowInfo().ActivePane.Index;
    }

    /// <summary>
    /// Runs LayoutPanes first, so the pane it returns reflects the current freeze and split state.
    /// </summary>
    internal CellHitInfo CurrentPane()
    {
        return this.LayoutPanes().FindPaneFor(ScrollAlignment.const_1);
    }

    /// <summary>
    /// While a formula editor is attached, selection gestures build the pending reference selection
    /// and leave the cell selection alone. Both branches seed or reload their copy before returning
    /// it.
    /// </summary>
    internal ShapeLayoutInfo ActiveSelection()
    {
        if (this.HasSharedOwner())
        {
            return this.EnsurePendingSelection();
        }
        return this.EnsureCellSelection();
    }

    internal ShapeLayout ViewSettingsState()
    {
        return this.SheetView().Selection();
    }

    internal CellRange SelectionAnchor()
    {
        return this.ActiveSelection().GetActiveCell();
    }

    /// <summary>
    /// Returns the active area index of ActiveSelection, not a number of areas. SetSelectionIndex
    /// writes the same value.
    /// </summary>
    internal int SelectionCount()
    {
        return this.ActiveSelection().GetActiveAreaIndex();
    }

    internal void SetSelectionIndex(int value)
    {
        this.ActiveSelection().SetActiveAreaIndex(value);
    }

    /// <summary>
    /// Returns the pane index stored in ActiveSelection. SetSelectionCount writes the same value.
    /// </summary>
    internal int SelectionIndex()
    {
        return this.ActiveSelection().GetPaneIndex();
    }

    internal void SetSelectionCount(int value)
    {
        this.ActiveSelection().SetPaneIndex(value);
    }

    internal RangeIndex SelectionRanges()
    {
        return this.ActiveSelection().GetAreas();
    }

    /// <summary>
    /// Returns the overlay built in the constructor. LayoutPanes gives it the split bands, and Draw
    /// attaches and renders it.
    /// </summary>
    internal SelectionOverlay ScrollState()
    {
        return this.selectionOverlay;
    }

    internal override IWorksheetWindowInfo GetWindowInfo()
    {
        return this.ActiveWindowInfo();
    }

    /// <summary>
    /// True only when the last layout found a column split and the panes are frozen. CanShowColumn
    /// relies on it.
    /// </summary>
    internal bool IsFrozenColumns()
    {
        return this.HasColumnSplit() && this.IsFrozen();
    }

    internal bool IsFrozen()
    {
        return this.isFrozen;
    }

    internal bool IsFrozenRows()
    {
        return this.HasRowSplit() && this.IsFrozen();
    }

    /// <summary>
    /// Scans the panes in order and stops at the first surface that reports changes. It returns
    /// false when the list is empty.
    /// </summary>
    internal override bool HasPendingWork()
    {
        int index = 0;
        while (index < this.Panes().Count)
        {
            if (this.Panes()[index].GetSurfaceInfo().HasChanges())
            {
                return true;
            }
            index++;
        }
        return false;
    }

    /// <summary>
    /// True during a range gesture. Otherwise it is true only when neither the shape editor's mode
    /// nor a shape selection is active, which is the plain cell-selection state.
    /// </summary>
    internal bool RequiresRefresh()
    {
        return this.IsRangeSelection() || (!this.IsDefaultSelection() && !this.HasShapeSelection());
    }

    /// <summary>
    /// Without an edit session the result stays true. If the session belongs to this host, the
    /// session's document must be this sheet. If it belongs to another host, the result is false
    /// only when this host is active and the edit can commit.
    /// </summary>
    internal bool IsTargetCompatible()
    {
        bool compatible = true;
        if (this.GetEditController().HasActiveSession())
        {
            if (this.GetEditController().SessionCell() == this.GetHost())
            {
                compatible = (this.GetEditController().SessionDocument() == this.GetSheetInfo());
            }
            else if (this.GetHost().IsActive() && this.GetEditController().CanCommit())
            {
                compatible = false;
            }
        }
        return compatible;
    }

    /// <summary>
    /// Shift extends, Control adds, Alt removes and Command toggles. ApplySelectionChange decides
    /// scrolling from the first three, and GetNameBoxText uses the Command bit.
    /// </summary>
    internal bool IsExtendSelection()
    {
        return (this.selectionModifiers & Modifiers.Shift) != 0;
    }

    internal bool IsAddSelection()
    {
        return (this.selectionModifiers & Modifiers.Control) != 0;
    }

    internal bool IsRemoveSelection()
    {
        return (this.selectionModifiers & Modifiers.Alt) != 0;
    }

    internal bool IsToggleSelection()
    {
        return (this.selectionModifiers & Modifiers.Command) != 0;
    }

    internal bool IsRangeSelection()
    {
        return this.selectionSpeed != Speed.Stopped;
    }

    /// <summary>
    /// Attach and Detach set and clear the editor, so this decides which selection copy
    /// ActiveSelection returns.
    /// </summary>
    internal bool HasSharedOwner()
    {
        return this.formulaEditor != null;
    }

    internal bool HasShapeSelection()
    {
        return this.ShapeSelection() != null;
    }

    internal bool IsDefaultSelection()
    {
        return this.SheetView().IsModeActive();
    }

    /// <summary>
    /// Last column of the frozen area. Pane 0's scroll column plus the split columns minus one, so
    /// ScrollColumn 3 with SplitColumns 2 gives 4.
    /// </summary>
    internal int LastVisibleColumn()
    {
        IWorksheetWindowInfo windowInfo = this.ActiveWindowInfo();
        return windowInfo.Panes[0].ScrollColumn + windowInfo.SplitColumns - 1;
    }

    internal int LastVisibleRow()
    {
        IWorksheetWindowInfo windowInfo = this.ActiveWindowInfo();
        return windowInfo.Panes[0].ScrollRow + windowInfo.SplitRows - 1;
    }

    /// <summary>
    /// For example, a used range starting at column 2 with 5 columns gives 6. UsedLastRow works the
    /// same way with rows.
    /// </summary>
    internal int UsedLastColumn()
    {
        IRange usedRange = this.UsedRange();
        return usedRange.Column + usedRange.ColumnCount - 1;
    }

    internal int UsedLastRow()
    {
        IRange usedRange = this.UsedRange();
        return usedRange.Row + usedRange.RowCount - 1;
    }

    /// <summary>
    /// The cast throws InvalidCastException unless CreateHandlerOfKind(Rating.Four) returned a
    /// ShapeFrameBase.
    /// </summary>
    internal ShapeFrameBase HeaderStyleView()
    {
        return (ShapeFrameBase)this.headerTool;
    }

    /// <summary>
    /// Falls back to hitPane, so the result is null when neither pane is set.
    /// </summary>
    internal CellHitInfo EffectivePane()
    {
        if (this.hoverPane != null)
        {
            return this.hoverPane;
        }
        return this.HitPaneOrDefault();
    }

    internal CellHitInfo HitPaneOrDefault()
    {
        return this.hitPane;
    }

    /// <summary>
    /// Checks the effective pane, then hitPane, for IsColumnScrollable. ScrollPaneIntoView uses the
    /// result for horizontal steps and skips that axis on null.
    /// </summary>
    internal CellHitInfo FindRowPane()
    {
        if (this.EffectivePane().IsColumnScrollable())
        {
            return this.EffectivePane();
        }
        if (this.HitPaneOrDefault().IsColumnScrollable())
        {
            return this.HitPaneOrDefault();
        }
        return null;
    }

    /// <summary>
    /// Same fallback as FindRowPane but tests IsRowScrollable. ScrollPaneIntoView uses the result
    /// for vertical steps.
    /// </summary>
    internal CellHitInfo FindColumnPane()
    {
        if (this.EffectivePane().IsRowScrollable())
        {
            return this.EffectivePane();
        }
        if (this.HitPaneOrDefault().IsRowScrollable())
        {
            return this.HitPaneOrDefault();
        }
        return null;
    }

    internal CellHitInfo.PaneElementList Panes()
    {
        return this.paneList;
    }

    internal SheetModel DrawState()
    {
        return this.GetRefreshState().GetHost();
    }

    internal IRange SelectionRange()
    {
        return this.ActiveWindowInfo().RangeSelection;
    }

    internal FormulaEditor SharedOwner()
    {
        return this.formulaEditor;
    }

    /// <summary>
    /// In cell-selection mode a gesture reports the anchor's start cell and otherwise the active
    /// cell, both as addresses. In default mode or with shapes selected it reports the shape
    /// editor's display name.
    /// </summary>
    internal override string GetSelectionDescription()
    {
        if (!this.IsDefaultSelection() && !this.HasShapeSelection())
        {
            if (this.IsRangeSelection())
            {
                CellPosition position = this.SelectionAnchor().startCell;
                return RangeHelper.GetCellAddressAt(this.ActiveWorksheet(), position.Row(), position.Column(), true);
            }
            return RangeHelper.GetCellAddressText(this.ActiveCell(), true);
        }
        return this.SheetView().DisplayName();
    }


    /// <summary>
    /// Hidden names, as RangeHelper judges them, still count when they refer to the selection's
    /// worksheet. A null or non-Visible name never counts.
    /// </summary>
    internal bool IsVisibleName(IName name)
    {
        return name != null && name.Visible && (!RangeHelper.IsHiddenName(name) || RangeHelper.NameRefersToSheet(name, this.SelectionRange().Worksheet));
    }

    /// <summary>
    /// Checks run in priority order: default mode text, then gesture text, then shape display text,
    /// then a visible name of the selection, then a visible name of the top-left cell of a merged
    /// selection, and last the active cell's A1 address.
    /// </summary>
    internal override string GetNameBoxText()
    {
        if (this.IsDefaultSelection())
        {
            return this.SheetView().DisplayText();
        }
        if (this.IsRangeSelection())
        {
            // With the Command bit held during a gesture, the box shows the size of the last area
            // instead of an address.
            if (this.IsToggleSelection())
            {
                CellRange range = this.SelectionRanges().Last();
                int rowCount = range.RowCount();
                int columnCount = range.ColumnCount();
                bool fullColumn = range.IsFullColumn();
                bool fullRow = range.IsFullRow();
                // A full-row area 3 rows tall gives "3R" and a full-column area 2 columns wide
                // gives "2C". A 4-by-5 block, or an area that is both full row and full column,
                // gives "4R x 5C".
                if (fullRow && !fullColumn)
                {
                    return string.Concat(rowCount, "R");
                }
                if (fullColumn && !fullRow)
                {
                    return string.Concat(columnCount, "C");
                }
                return string.Concat(new object[]
				{
					rowCount, 
					"R x ", 
					columnCount, 
					"C"
				});
            }
            else
            {
                // Other gestures show the A1 address of the anchor's start cell.
                CellRange anchor = this.SelectionAnchor();
                return RangeHelper.GetA1Address(RangeHelper.GetCellAt(this.ActiveWorksheet(), anchor.startCell));
            }
        }
        else
        {
            if (this.HasShapeSelection())
            {
                return this.SheetView().DisplayText();
            }
            IName name = this.SelectionRange().Name;
            if (this.IsVisibleName(name))
            {
                return RangeHelper.GetShortName(name);
            }
            // When the whole selection has no visible name but is merged, the name of its top-left
            // cell is tried before falling back to the address.
            if (this.SelectionRange().MergeCells)
            {
                name = this.SelectionRange()[0, 0].Name;
                if (this.IsVisibleName(name))
                {
                    return RangeHelper.GetShortName(name);
                }
            }
            return RangeHelper.GetA1Address(this.ActiveCell());
        }
    }

    internal ShapeLayoutInfo PendingSelection()
    {
        return this.pendingSelectionInfo;
    }

    internal ShapeLayoutInfo CellSelection()
    {
        return this.cellSelectionInfo;
    }

    internal ShapeEditorBase SheetView()
    {
        return this.shapeEditor;
    }

    internal IShapeRange ShapeSelection()
    {
        return this.ActiveWindowInfo().ShapeSelection;
    }

    internal bool HasColumnSplit()
    {
        return this.hasColumnSplit;
    }

    internal bool HasRowSplit()
    {
        return this.hasRowSplit;
    }

    /// <summary>
    /// True when the window is split neither way, so it shows a single pane.
    /// </summary>
    internal bool IsSinglePane()
    {
        return !this.HasColumnSplit() && !this.HasRowSplit();
    }

    internal IWorksheet ActiveWorksheet()
    {
        return this.GetSheetInfo().GetWorksheet();
    }

    internal Worksheet2 WorksheetHost()
    {
        return (Worksheet2)this.ActiveWorksheet();
    }

    internal IWorksheetWindowInfo ActiveWindowInfo()
    {
        return this.GetSheetInfo().GetWorksheetWindowInfo();
    }

    /// <summary>
    /// Runs under Lock. When frozen it records the pane at the point and leaves the previous hover
    /// pane if no pane is found there. When not frozen it clears the hover pane. The early return
    /// still passes through the finally block, so Unlock always runs.
    /// </summary>
    internal void SetHoverCell(int x, int y)
    {
        this.Lock();
        try
        {
            if (this.IsFrozen())
            {
                CellHitInfo pane = this.LayoutPanes().FindPaneAt(x, y, true, false);
                if (pane != null)
                {
                    this.hoverPane = pane;
                    return;
                }
            }
            else
            {
                this.hoverPane = null;
            }
        }
        finally
        {
            this.Unlock();
        }
    }

    /// <summary>
    /// Steps at most one unit per axis. A point before the pane's bounds steps with
    /// ScrollMode.None, and a point past them steps with ScrollMode.Step. The scroll controller is
    /// disabled during the steps and restored to its earlier enabled state, and the host is
    /// notified with Targets.Cells only if some step scrolled.
    /// </summary>
    internal void ScrollPaneIntoView(int x, int y, bool horizontal, bool vertical)
    {
        // Accumulated with |=, so a step on either axis counts as a scroll.
        bool scrolled = false;
        bool enabled = this.GetScrollController().IsEnabled();
        this.GetScrollController().SetEnabled(false);
        try
        {
            if (horizontal && this.FindRowPane() != null)
            {
                IntRectangle bounds = this.FindRowPane().GetPaneState().GetBounds();
                if (x < bounds.GetX())
                {
                    scrolled |= this.GetScrollController().TryStepScroll(false, ScrollControllerBase.ScrollMode.None, false, 1);
                }
                else if (x > bounds.GetRight())
                {
                    scrolled |= this.GetScrollController().TryStepScroll(false, ScrollControllerBase.ScrollMode.Step, false, 1);
                }
            }
            if (vertical && this.FindColumnPane() != null)
            {
                IntRectangle bounds = this.FindColumnPane().GetPaneState().GetBounds();
                if (y < bounds.GetY())
                {
                    scrolled |= this.GetScrollController().TryStepScroll(true, ScrollControllerBase.ScrollMode.None, false, 1);
                }
                else if (y > bounds.GetBottom())
                {
                    scrolled |= this.GetScrollController().TryStepScroll(true, ScrollControllerBase.ScrollMode.Step, false, 1);
                }
            }
        }
        finally
        {
            this.GetScrollController().SetEnabled(enabled);
        }
        if (scrolled)
        {
            this.NotifyHost(Targets.Cells);
        }
    }

    internal void ClearPendingPane()
    {
        this.hoverPane = null;
    }

    /// <summary>
    /// Order matters: panes are laid out before the cell selection is reloaded, and the shape
    /// editor then refreshes its selection against both. SelectRange calls this with null.
    /// </summary>
    internal override void PrepareLayout(PendingState state)
    {
        this.LayoutPanes();
        this.EnsureCellSelection();
        this.SheetView().RefreshSelection();
    }

    /// <summary>
    /// Recomputes only when option two is set on the refresh state. Otherwise it just rechecks the
    /// header digit count. A full pass reads freeze and split settings, sizes headings and outline
    /// bands, then places and initializes each pane.
    /// </summary>
    internal CellHitInfo.PaneElementList LayoutPanes()
    {
        if (this.GetRefreshState().HasOptionTwo())
        {
            ViewMetrics metrics = this.BeginMetrics();
            try
            {
                Worksheet2 sheet = this.WorksheetHost();
                IWorksheetWindowInfo windowInfo = this.ActiveWindowInfo();
                // Panes are resized to the window's count before the loop indexes them by
                // position.
                int paneCount = windowInfo.Panes.Count;
                this.Panes().SetCount(paneCount);
                this.isFrozen = windowInfo.FreezePanes;
                bool displayHeadings = windowInfo.DisplayHeadings;
                bool displayOutline = windowInfo.DisplayOutline;
                int left = this.GetLeft();
                int top = this.GetTop();
                int width = this.GetWidth();
                int height = this.GetHeight();
                int right = this.GetRight();
                int bottom = this.GetBottom();
                int splitX = 0;
                int splitY = 0;
                int secondPaneX = 0;
                int secondPaneY = 0;
                // A non-frozen split adds a 1-pixel line to the end of the first pane and starts
                // the next pane after a 6-pixel bar. With content left 0, header 40 and split
                // width 200, splitX becomes 241 and secondPaneX 246.
                int splitLineSize = 1;
                int splitBarSize = 6;
                int frozenWidth = 0;
                int frozenHeight = 0;
                // Frozen panes measure whole columns and rows from pane 0's scroll position. Split
                // windows convert the fractional SplitHorizontal and SplitVertical positions
                // through the metrics. Each branch assigns both split flags inside its if
                // conditions.
                if (this.isFrozen)
                {
                    IPane firstPane = windowInfo.Panes[0];
                    int splitColumns = windowInfo.SplitColumns;
                    int splitRows = windowInfo.SplitRows;
                    // Frozen extent is the pixel sum from the later of GetFirstColumn() and
                    // ScrollColumn through ScrollColumn + SplitColumns - 1. For example,
                    // ScrollColumn 3 and SplitColumns 2 cover indices 3..4.
                    if (this.hasColumnSplit = (splitColumns > 0))
                    {
                        int firstFrozenColumn = this.GetSheetInfo().GetFirstColumn();
                        int scrollColumn = firstPane.ScrollColumn;
                        int startColumn = Math.Max(firstFrozenColumn, scrollColumn);
                        int endColumn = scrollColumn + splitColumns - 1;
                        frozenWidth = sheet.SumColumnWidthPixelsInRange(metrics, startColumn, endColumn);
                    }
                    if (this.hasRowSplit = (splitRows > 0))
                    {
                        int firstFrozenRow = this.GetSheetInfo().GetFirstRow();
                        int scrollRow = firstPane.ScrollRow;
                        int startRow = Math.Max(firstFrozenRow, scrollRow);
                        int endRow = scrollRow + splitRows - 1;
                        frozenHeight = sheet.SumRowHeightPixelsInRange(metrics, startRow, endRow);
                    }
                }
                else
                {
                    double splitHorizontal = windowInfo.SplitHorizontal;
                    double splitVertical = windowInfo.SplitVertical;
                    if (this.hasColumnSplit = (splitHorizontal > 0.0))
                    {
                        frozenWidth = metrics.GetIndentFromPosition(splitHorizontal);
                    }
                    if (this.hasRowSplit = (splitVertical > 0.0))
                    {
                        frozenHeight = metrics.GetRowOverflow(splitVertical);
                    }
                }
                // The width uses the digit count from the previous pass. If this pass finds a
                // different count, UpdateHeaderDigits corrects it afterwards.
                this.rowHeaderWidth = (displayHeadings ? metrics.GetDigitWidth(this.rowHeaderDigits) : 0);
                int columnHeaderHeight = displayHeadings ? metrics.PixelWidth() : 0;
                int levelSize = ColorPalette.GetLevelSize(metrics);
                int levelMargin = ColorPalette.GetOutlineMargin(metrics);
                int rowOutlineWidth = 0;
                // The row outline band appears only with more than one level: levelSize times the
                // level count plus a margin on each side. With levelSize 14, margin 2 and 3 levels
                // it is 46 pixels.
                if (displayOutline)
                {
                    int levels = sheet.GetColumnBreakCount();
                    if (levels > 1)
                    {
                        rowOutlineWidth = levelSize * levels + levelMargin * 2;
                    }
                }
                // Column outline band height follows the same formula, using GetPageBreakCount as
                // the level count.
                int columnOutlineHeight = 0;
                if (displayOutline)
                {
                    int levels = sheet.GetPageBreakCount();
                    if (levels > 1)
                    {
                        columnOutlineHeight = levelSize * levels + levelMargin * 2;
                    }
                }
                // Pane content starts after the outline bands. The header sizes are added next
                // when the split position is computed.
                int contentLeft = left + rowOutlineWidth;
                int contentTop = top + columnOutlineHeight;
                if (this.hasColumnSplit)
                {
                    // The chained assignment starts both split positions at the same pixel, so
                    // frozen panes meet with no line or bar between them.
                    splitX = (secondPaneX = contentLeft + this.rowHeaderWidth + frozenWidth);
                    if (!this.isFrozen)
                    {
                        splitX += splitLineSize;
                        secondPaneX += splitBarSize;
                    }
                }
                if (this.hasRowSplit)
                {
                    splitY = (secondPaneY = contentTop + columnHeaderHeight + frozenHeight);
                    if (!this.isFrozen)
                    {
                        splitY += splitLineSize;
                        secondPaneY += splitBarSize;
                    }
                }
                // The overlay receives the split flags and first-pane edges. It is told before the
                // panes so it matches this pass.
                this.ScrollState().SetBands(this.hasColumnSplit, this.hasRowSplit, splitX, splitY);
                int maxDigits = 0;
                for (int i = 0; i < paneCount; i++)
                {
                    bool showRowHeader = displayHeadings;
                    bool showColumnHeader = displayHeadings;
                    bool showRowOutline = displayOutline;
                    bool showColumnOutline = displayOutline;
                    int paneLeft;
                    int paneTop;
                    int paneWidth;
                    int paneHeight;
                    // Index 0 is top-left. Index 1 is the right pane with a column split or the
                    // bottom pane with only a row split. Index 2 is bottom-left and index 3 is
                    // bottom-right. Panes right of a split hide the row header and outline, and
                    // panes below hide the column header and outline.
                    switch (i)
                    {
                    case 1:
                        if (this.hasColumnSplit)
                        {
                            paneLeft = secondPaneX;
                            paneTop = top;
                            paneWidth = right - paneLeft;
                            // With both splits, pane 1 stops at the row split. Otherwise it takes
                            // the full height.
                            paneHeight = this.hasRowSplit ? splitY - paneTop : height;
                            showRowHeader = false;
                            showRowOutline = false;
                        }
                        else
                        {
                            paneLeft = left;
                            paneTop = secondPaneY;
                            paneWidth = width;
                            paneHeight = bottom - paneTop;
                            showColumnHeader = false;
                            showColumnOutline = false;
                        }
                        break;
                    case 2:
                        paneLeft = left;
                        paneTop = secondPaneY;
                        paneWidth = splitX - paneLeft;
                        paneHeight = bottom - paneTop;
                        showColumnHeader = false;
                        showColumnOutline = false;
                        break;
                    case 3:
                        paneLeft = secondPaneX;
                        paneTop = secondPaneY;
                        paneWidth = right - paneLeft;
                        paneHeight = bottom - paneTop;
                        showRowHeader = false;
                        showColumnHeader = false;
                        showRowOutline = false;
                        showColumnOutline = false;
                        break;
                    // Index 0 and any index beyond 3 take the first pane's rectangle, which ends
                    // at the split positions when splits exist.
                    default:
                        paneLeft = left;
                        paneTop = top;
                        paneWidth = this.hasColumnSplit ? splitX - paneLeft : width;
                        paneHeight = this.hasRowSplit ? splitY - paneTop : height;
                        break;
                    }
                    // Widths and heights are clamped to 0 through the full size, so a split placed
                    // beyond the area yields an empty pane rather than a negative size.
                    paneLeft = this.ClampX(paneLeft);
                    paneTop = this.ClampY(paneTop);
                    paneWidth = CommonHelpers.ClampToRange(0, paneWidth, width);
                    paneHeight = CommonHelpers.ClampToRange(0, paneHeight, height);
                    CellHitInfo pane = this.Panes()[i];
                    IntRectangle bounds = new IntRectangle(paneLeft, paneTop, paneWidth, paneHeight);
                    pane.Initialize(i, bounds, showRowHeader ? this.rowHeaderWidth : 0, showColumnHeader ? columnHeaderHeight : 0, showRowOutline ? rowOutlineWidth : 0, showColumnOutline ? columnOutlineHeight : 0);
                    // Only panes that show a row header count toward the digit count. Their range
                    // is flushed first so GetLastRow reflects the new bounds.
                    if (showRowHeader)
                    {
                        pane.FlushRange();
                        int digits = pane.GetRangeView().GetLastRow();
                        if (digits > maxDigits)
                        {
                            maxDigits = digits;
                        }
                    }
                }
                // flag_2 is cleared before UpdateHeaderDigits. That call re-adds it and lays out
                // again only if the header width changes, and in that nested pass rowHeaderDigits
                // already holds the new count.
                this.GetRefreshState().RemoveOptions(DirtyFlags.flag_2);
                if (maxDigits != this.rowHeaderDigits)
                {
                    this.UpdateHeaderDigits(maxDigits);
                }
            }
            finally
            {
                this.EndMetrics();
            }
        }
        else
        {
            this.RefreshHeaderDigits();
        }
        return this.Panes();
    }

    /// <summary>
    /// Takes the Lock only when a layout is due. GetTool goes through this before hit-testing.
    /// </summary>
    internal CellHitInfo.PaneElementList EnsurePanesLaid()
    {
        if (this.GetRefreshState().HasOptionTwo())
        {
            this.Lock();
            try
            {
                this.LayoutPanes();
            }
            finally
            {
                this.Unlock();
            }
        }
        return this.paneList;
    }

    internal ShapeLayoutInfo EnsurePendingSelection()
    {
        // When HasSelection() is false, both rectangles are seeded with the active cell so the
        // reference selection starts there.
        if (!this.pendingSelectionInfo.HasSelection())
        {
            CellRange activeRect = RangeHelper.ToCellRect(this.ActiveCell());
            this.pendingSelectionInfo.SetActiveCell(activeRect);
            this.pendingSelectionInfo.SetArea(activeRect);
        }
        return this.pendingSelectionInfo;
    }

    /// <summary>
    /// On option five it reloads from the window only when no gesture is in progress, so an
    /// unfinished drag is not overwritten. flag_5 is cleared in both cases, and the input message
    /// is refreshed only after an actual reload.
    /// </summary>
    internal ShapeLayoutInfo EnsureCellSelection()
    {
        bool reloaded = false;
        if (this.GetRefreshState().HasOptionFive())
        {
            if (!this.IsRangeSelection())
            {
                reloaded = true;
                this.cellSelectionInfo.SetBounds(this.GetSheetInfo().GetBounds());
                this.cellSelectionInfo.LoadFromWindow(this.ActiveWindowInfo());
            }
            this.GetRefreshState().RemoveOptions(DirtyFlags.flag_5);
        }
        if (reloaded)
        {
            this.UpdateInputMessage(true);
        }
        return this.cellSelectionInfo;
    }

    /// <summary>
    /// Shows the validation input message under the anchor cell, or hides it when any condition
    /// fails. During an edit session it returns at once and leaves the tooltip as it is.
    /// </summary>
    internal void UpdateInputMessage(bool show)
    {
        if (this.GetEditController().HasActiveSession())
        {
            return;
        }
        bool shown = false;
        if (show && this.RequiresRefresh() && this.GetHost().IsActive() && this.GetHost().ContainsFocus())
        {
            CellRange anchor = this.SelectionAnchor();
            // The message comes from the anchor's top-left cell, even when the anchor spans
            // several cells.
            IRange cell = this.ActiveWorksheet().Cells[anchor.Top(), anchor.FirstColumn()];
            if (cell.HasValidation)
            {
                IValidation validation = cell.Validation;
                if (validation.ShowInputMessage)
                {
                    string inputMessage = validation.InputMessage;
                    if (inputMessage.Length > 0)
                    {
                        // The pane holding the cell is chosen by SelectPane. Empty bounds, meaning
                        // the anchor is not visible there, leave shown false and the tooltip is
                        // hidden.
                        IntRectangle cellBounds = this.LayoutPanes().SelectPane(cell.Row, cell.Column, ScrollAlignment.const_1, true).GetRangeView().GetRangeBounds(anchor, false);
                        if (!cellBounds.IsEmpty())
                        {
                            string inputTitle = validation.InputTitle;
                            // The tip is centered horizontally and placed 5 pixels below the
                            // anchor. A cell spanning x 100 to 180 with bottom 60 gives (140, 65).
                            int tipX = (cellBounds.GetX() + cellBounds.GetRight()) / 2;
                            int tipY = cellBounds.GetBottom() + 5;
                            this.GetHost().GetQueryTable().Show(Rotation.Full, Precision.Whole, inputTitle, inputMessage, tipX, tipY, 1000000, false);
                            shown = true;
                        }
                    }
                }
            }
        }
        if (!shown)
        {
            this.GetHost().GetQueryTable().Hide(Rotation.Full);
        }
    }

    /// <summary>
    /// Ends a gesture. Afterwards IsRangeSelection is false and EnsureCellSelection may reload the
    /// cell copy.
    /// </summary>
    internal void ResetSelectionState()
    {
        this.selectionModifiers = Modifiers.NoneModifier;
        this.selectionSpeed = Speed.Stopped;
    }

    internal override void ResetLayout()
    {
        this.paneList.ResetAllRanges();
    }

    /// <summary>
    /// The Previous and Next helpers shift the index by one and the Find methods shift it back, so
    /// PreviousColumn(5) calls FindPreviousColumn(4), which starts its search at 5.
    /// </summary>
    internal int PreviousColumn(int column)
    {
        return this.FindPreviousColumn(column - 1);
    }

    internal int PreviousRow(int row)
    {
        return this.FindPreviousRow(row - 1);
    }

    internal int NextColumn(int column)
    {
        return this.FindNextColumn(column + 1);
    }

    internal int NextRow(int row)
    {
        return this.FindNextRow(row + 1);
    }

    /// <summary>
    /// Searches from index + 1 up to the sheet's last column with
    /// ColorPalette.FindNextNonEmptyForward. The found index replaces the input only when the
    /// search succeeds, and the input comes back unchanged otherwise.
    /// </summary>
    internal int FindPreviousColumn(int index)
    {
        ViewMetrics metrics = this.BeginMetrics();
        int result;
        try
        {
            Worksheet2 sheet = this.WorksheetHost();
            int start = index + 1;
            int limit = this.GetSheetInfo().GetLastColumn();
            int found;
            int other;
            if (ColorPalette.FindNextNonEmptyForward(metrics, sheet, start, limit, out found, out other))
            {
                index = found;
            }
            result = index;
        }
        finally
        {
            this.EndMetrics();
        }
        return result;
    }

    /// <summary>
    /// Same pattern over rows using ColorPalette.FindNextMatchForward, bounded by the last row.
    /// </summary>
    internal int FindPreviousRow(int index)
    {
        ViewMetrics metrics = this.BeginMetrics();
        int result;
        try
        {
            Worksheet2 sheet = this.WorksheetHost();
            int start = index + 1;
            int limit = this.GetSheetInfo().GetLastRow();
            int found;
            int other;
            if (ColorPalette.FindNextMatchForward(metrics, sheet, start, limit, out found, out other))
            {
                index = found;
            }
            result = index;
        }
        finally
        {
            this.EndMetrics();
        }
        return result;
    }

    /// <summary>
    /// Searches from index - 1 back toward the first column with
    /// ColorPalette.FindPrevNonEmptyBackward, and returns the input when nothing is found.
    /// </summary>
    internal int FindNextColumn(int index)
    {
        ViewMetrics metrics = this.BeginMetrics();
        int result;
        try
        {
            Worksheet2 sheet = this.WorksheetHost();
            int start = index - 1;
            int limit = this.GetSheetInfo().GetFirstColumn();
            int found;
            int other;
            if (ColorPalette.FindPrevNonEmptyBackward(metrics, sheet, start, limit, out found, out other))
            {
                index = found;
            }
            result = index;
        }
        finally
        {
            this.EndMetrics();
        }
        return result;
    }

    /// <summary>
    /// Row counterpart using ColorPalette.FindPrevMatchBackward, bounded by the first row.
    /// </summary>
    internal int FindNextRow(int index)
    {
        ViewMetrics metrics = this.BeginMetrics();
        int result;
        try
        {
            Worksheet2 sheet = this.WorksheetHost();
            int start = index - 1;
            int limit = this.GetSheetInfo().GetFirstRow();
            int found;
            int other;
            if (ColorPalette.FindPrevMatchBackward(metrics, sheet, start, limit, out found, out other))
            {
                index = found;
            }
            result = index;
        }
        finally
        {
            this.EndMetrics();
        }
        return result;
    }

    /// <summary>
    /// Acts only while a gesture is in progress. Without a formula editor it commits the selection
    /// with events. Gesture state is reset in either case, and the chart window is refreshed unless
    /// an editor is attached or Shift is still down.
    /// </summary>
    internal void ApplySelection()
    {
        if (this.IsRangeSelection())
        {
            bool hasOwner = this.HasSharedOwner();
            if (!hasOwner)
            {
                this.ApplySelectionToWindow(this.ActiveSelection(), true);
            }
            this.ResetSelectionState();
            if (!hasOwner && !this.GetKeyHandler().IsShiftDown())
            {
                this.GetWorkbookSetContext().RefreshChartWindow();
            }
        }
    }

    /// <summary>
    /// Compares the window's current selection with the given copy and writes only what differs.
    /// When raiseEvents is false, as from IShapeEditor.RefreshSelection, the pane is activated
    /// without PaneActivated and the cell copy is reloaded instead.
    /// </summary>
    private void ApplySelectionToWindow(ShapeLayoutInfo selection, bool raiseEvents)
    {
        IRange currentRange = this.SelectionRange();
        IRange newRange = RangeHelper.GetRangeFromAreas(this.ActiveWorksheet(), selection.GetAreas());
        IRange currentCell = this.ActiveCell();
        IRange newCell = RangeHelper.GetCellAt(this.ActiveWorksheet(), selection.GetActiveCell().startCell);
        int currentAreaIndex = this.ActiveCellAreaIndex();
        int newAreaIndex = selection.GetActiveAreaIndex();
        int currentPaneIndex = this.ActivePaneIndex();
        int newPaneIndex = selection.GetPaneIndex();
        // Frozen panes never switch the active pane, even when the copy names another pane.
        bool paneChanged = currentPaneIndex != newPaneIndex && !this.IsFrozen();
        if (paneChanged)
        {
            // Every window mutation is bracketed by WindowInfoChanging and WindowInfoChanged.
            this.GetHost().RaiseEvent(EventKind.WindowInfoChanging);
            this.ActiveWindowInfo().Panes[newPaneIndex].Activate();
            this.GetHost().RaiseEvent(EventKind.WindowInfoChanged);
            if (raiseEvents)
            {
                this.GetHost().RaiseEvent(EventKind.PaneActivated);
            }
            else
            {
                this.CellSelection().LoadFromWindow(this.ActiveWindowInfo());
            }
        }
        // A change in range, active cell or active area index counts. A pane change alone still
        // rewrites the window selection below, but raises no selection events.
        bool selectionChanged = !currentRange.Equals(newRange) || !currentCell.Equals(newCell) || currentAreaIndex != newAreaIndex;
        if (selectionChanged || paneChanged)
        {
            // If CanChangeSelection rejects the new range, RangeSelectionCanceled is raised and the window is left
            // unchanged.
            if (raiseEvents && selectionChanged && !this.GetHost().CanChangeSelection(newRange))
            {
                this.GetHost().RaiseEvent(EventKind.RangeSelectionCanceled);
                return;
            }
            this.GetHost().RaiseEvent(EventKind.WindowInfoChanging);
            ((Worksheet2.ColumnOutline)this.ActiveWindowInfo()).SetSelectionInternal(newRange, newCell, newAreaIndex, false);
            this.GetHost().RaiseEvent(EventKind.WindowInfoChanged);
            // Returning here keeps the shape-clearing branch for the case where the cell selection
            // did not change.
            if (raiseEvents && selectionChanged)
            {
                this.GetHost().RaiseEvent(EventKind.RangeSelectionChanged);
                return;
            }
        }
        else if (raiseEvents && this.HasShapeSelection())
        {
            this.GetHost().RaiseEvent(EventKind.WindowInfoChanging);
            this.ActiveWindowInfo().SetSelection(null, true);
            this.GetHost().RaiseEvent(EventKind.WindowInfoChanged);
            this.GetHost().RaiseEvent(EventKind.ShapeSelectionChanged);
        }
    }

    /// <summary>
    /// A chart element from the shape editor takes precedence, and the default handler from
    /// CreatePrimaryHandler is the fallback.
    /// </summary>
    internal override WorkbookCommandHandler GetCommandHandler()
    {
        WorkbookCommandHandler result = this.SheetView().GetChartElement();
        if (result != null)
        {
            return result;
        }
        return this.defaultHandler;
    }

    /// <summary>
    /// Hit-tests the pointer after making sure panes are laid out and stores the pane in hitPane,
    /// including null. Shape handles win first, then the tools in fixed order. The result is null
    /// when no pane was hit or no tool accepts.
    /// </summary>
    internal override InteractionTool GetTool(SlotLayout args)
    {
        this.hitPane = this.EnsurePanesLaid().FindPaneAt(args.ReadOffsetX(), args.ReadOffsetY(), false, false);
        if (this.hitPane != null)
        {
            InteractionTool tool = this.SheetView().ResolveHandle(this.hitPane.GetHitTestContext(), args);
            if (tool != null)
            {
                return tool;
            }
            if (this.toolOne.CanHandle(args))
            {
                return this.toolOne;
            }
            if (this.toolTwo.CanHandle(args))
            {
                return this.toolTwo;
            }
            if (this.toolThree.CanHandle(args))
            {
                return this.toolThree;
            }
            if (this.toolZero.CanHandle(args))
            {
                return this.toolZero;
            }
            if (this.headerTool.CanHandle(args))
            {
                return this.headerTool;
            }
        }
        return null;
    }

    /// <summary>
    /// Ranges for which IsEntireColumns or IsEntireRows report true are not grown to cover merged cells.
    /// </summary>
    internal CellRange NormalizeRange(CellRange range)
    {
        // Merged areas grow the range only for ranges that are neither entire columns nor entire
        // rows.
        bool columnsSpecial = this.GetSheetInfo().IsEntireColumns(range);
        bool rowsSpecial = this.GetSheetInfo().IsEntireRows(range);
        if (!columnsSpecial && !rowsSpecial)
        {
            range = RangeHelper.GetMergedRect(this.ActiveWorksheet(), range);
        }
        return range;
    }

    /// <summary>
    /// If the active cell lies in the current pane's layout, it is returned with the selection's
    /// entire-row and entire-column flags. Otherwise the cell at the pane's center is used, no
    /// lower than the window's scroll row and column, with both flags false.
    /// </summary>
    internal override IRange GetVisibleRange(out bool entireRows, out bool entireColumns)
    {
        GridLayout layout = this.CurrentPane().FlushRangeNoLock();
        IRange range = this.ActiveCell();
        if (layout.ContainsCell(range))
        {
            IRange selection = this.SelectionRange();
            entireRows = selection.IsEntireRows;
            entireColumns = selection.IsEntireColumns;
        }
        else
        {
            // A layout from x 0 to 400 gives centerX 200. Integer division drops any half pixel.
            int centerX = (layout.GetLeft() + layout.GetRight()) / 2;
            int centerY = (layout.GetTop() + layout.GetBottom()) / 2;
            CellPosition position = layout.GetCellAt(centerX, centerY);
            position.Row(Math.Max(this.ActiveWindowInfo().ScrollRow, position.Row()));
            position.Column(Math.Max(this.ActiveWindowInfo().ScrollColumn, position.Column()));
            range = RangeHelper.GetCellAt(this.ActiveWorksheet(), position);
            entireColumns = false;
            entireRows = false;
        }
        return range;
    }

    /// <summary>
    /// Returns the current pane's visible cell rectangle as a worksheet range.
    /// </summary>
    internal override IRange GetLastRange()
    {
        GridLayout layout = this.CurrentPane().FlushRangeNoLock();
        CellRange range = default(CellRange);
        layout.GetVisibleRange(ref range);
        return RangeHelper.GetRectRange(this.ActiveWorksheet(), range);
    }

    /// <summary>
    /// True only for a frozen-columns layout and a column at or before the last frozen column.
    /// CanShowRow applies the same rule to rows.
    /// </summary>
    internal bool CanShowColumn(int column)
    {
        return this.IsFrozenColumns() && column <= this.LastVisibleColumn();
    }

    internal bool CanShowRow(int row)
    {
        return this.IsFrozenRows() && row <= this.LastVisibleRow();
    }

    /// <summary>
    /// The sheet is bound first, then pending changes are flushed before anything is marked dirty.
    /// Layout (flag_2), selection (flag_5) and flag_6 are invalidated, pane flags are applied, draw
    /// state and the edit session flag are reset, and the formula editor is resynced with its
    /// anchor reset.
    /// </summary>
    internal override void AttachSheet(ActiveSheetInfo sheetInfo, IntRectangle bounds)
    {
        base.AttachSheet(sheetInfo, bounds);
        // The sheet's pending drop-down buttons and prompt are placed before the sheet is shown.
        this.FlushChanges();
        this.GetRefreshState().AddBehaviorFlags(ViewSyncMode.flag_1);
        this.Invalidate(DirtyFlags.flag_2 | DirtyFlags.flag_5 | DirtyFlags.flag_6);
        this.ApplyFlags(BorderFlags.All, ViewFlags.Full, BorderFlag.flag_13);
        this.DrawState().ResetAll();
        this.DrawState().SetModeA();
        this.GetEditController().SetSessionFlag(false);
        this.UpdateSharedOwner(true);
        this.Panes().EndAllRanges();
        this.HeaderStyleView().ClearHover();
    }

    /// <summary>
    /// Each check runs after the new flags are added, so a flag already set also re-adds its
    /// companion: option two adds flag_12, option five adds flag_8 and option six adds flag_10.
    /// </summary>
    internal override void Invalidate(DirtyFlags flags)
    {
        WorksheetState state = this.GetRefreshState();
        state.AddOptions(flags);
        if (state.HasOptionTwo())
        {
            state.AddOptions(DirtyFlags.flag_12);
        }
        if (state.HasOptionFive())
        {
            state.AddOptions(DirtyFlags.flag_8);
        }
        if (state.HasOptionSix())
        {
            state.AddOptions(DirtyFlags.flag_10);
        }
    }

    /// <summary>
    /// Applies the flags to every pane's surface and escalates: primary flags invalidate flag_7,
    /// secondary flags invalidate flag_9 and flag_10, and extended flags on a pane holding a chart
    /// invalidate flag_9.
    /// </summary>
    internal override void ApplyFlags(BorderFlags borderFlags, ViewFlags viewFlags, BorderFlag stateFlags)
    {
        for (int i = 0; i < this.paneList.Count; i++)
        {
            CellHitInfo pane = this.paneList[i];
            CellCalcState calcState = pane.GetSurfaceInfo();
            calcState.ApplyFlags(borderFlags, viewFlags, stateFlags);
            if (calcState.HasPrimaryFlags())
            {
                this.Invalidate(DirtyFlags.flag_7);
            }
            if (calcState.HasSecondaryFlags())
            {
                this.Invalidate(DirtyFlags.flag_9 | DirtyFlags.flag_10);
            }
            if (calcState.HasExtendedFlags() && pane.GetHitTestContext().HasChart())
            {
                this.Invalidate(DirtyFlags.flag_9);
            }
        }
    }

    /// <summary>
    /// Resets the host and marks layout (flag_2) and flag_3 dirty, then resets the headings of
    /// every pane.
    /// </summary>
    internal override void ResetState()
    {
        this.GetRefreshState().ResetHost();
        this.Invalidate(DirtyFlags.flag_2 | DirtyFlags.flag_3);
        this.ApplyFlags(BorderFlags.All, ViewFlags.Headings, BorderFlag.flag_0);
    }

    /// <summary>
    /// Panes holding form controls get Grid secondary flags and panes holding charts get flag_12.
    /// Either case invalidates flag_9.
    /// </summary>
    internal override void RefreshDependents()
    {
        for (int i = 0; i < this.paneList.Count; i++)
        {
            CellHitInfo pane = this.paneList[i];
            ShapeBase.ShapeContainer container = pane.GetHitTestContext();
            if (container.HasFormControl())
            {
                pane.GetSurfaceInfo().AddSecondaryFlags(ViewFlags.Grid);
                this.Invalidate(DirtyFlags.flag_9);
            }
            if (container.HasChart())
            {
                pane.GetSurfaceInfo().AddStateFlags(BorderFlag.flag_12);
                this.Invalidate(DirtyFlags.flag_9);
            }
        }
    }

    internal override void FlushChanges()
    {
        this.WorksheetHost().FlushPendingChanges(false);
    }

    /// <summary>
    /// Skipped when the host is ready or formulas are displayed. The render context is disposed by
    /// the using block, and each pane that renders an item gets BorderFlags.Top and a flag_7
    /// invalidation.
    /// </summary>
    internal override void RenderPending()
    {
        if (this.GetRefreshState().IsHostReady())
        {
            return;
        }
        int count = this.paneList.Count;
        if (count > 0 && !this.ActiveWindowInfo().DisplayFormulas)
        {
            using (RenderContext context = this.GetController().GetDocument())
            {
                for (int i = 0; i < count; i++)
                {
                    SheetRenderer renderer = this.paneList[i].GetPaneState();
                    if (renderer.TryRenderItem(context))
                    {
                        renderer.GetOptions().AddPrimaryFlags(BorderFlags.Top);
                        this.Invalidate(DirtyFlags.flag_7);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skipped when the host is ready. The model's secondary state is flushed before the loop and
    /// reset after it, and each pane whose selection rendered is marked and invalidates flag_7.
    /// </summary>
    internal override void RenderSelection()
    {
        if (this.GetRefreshState().IsHostReady())
        {
            return;
        }
        SheetModel model = this.DrawState();
        model.FlushSecondary();
        for (int i = 0; i < this.paneList.Count; i++)
        {
            SheetRenderer renderer = this.paneList[i].GetPaneState();
            if (renderer.RenderSelection())
            {
                renderer.GetOptions().AddPrimaryFlags(BorderFlags.Top);
                this.Invalidate(DirtyFlags.flag_7);
            }
        }
        model.ResetSecondary();
    }

    /// <summary>
    /// Skipped when the host is ready. Each pane clips the span to its own rectangles. updateRows
    /// invalidates rows only in panes where the cell invalidation reported nothing.
    /// </summary>
    internal override void InvalidateCells(int firstRow, int firstColumn, int lastRow, int lastColumn, bool force, bool updateRows)
    {
        if (this.GetRefreshState().IsHostReady())
        {
            return;
        }
        SheetModel model = this.DrawState();
        for (int i = 0; i < this.paneList.Count; i++)
        {
            // A fresh range is built for each pane because FilterRects rewrites it by reference.
            CellRange range = new CellRange(firstRow, firstColumn, lastRow, lastColumn);
            SheetRenderer renderer = this.paneList[i].GetPaneState();
            renderer.GetRenderState().FilterRects(ref range);
            GridLayout layout = renderer.GetCellModel();
            if (layout.InvalidateCells(model, range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), force))
            {
                renderer.GetOptions().AddPrimaryFlags(BorderFlags.Top);
                this.Invalidate(DirtyFlags.flag_7);
            }
            else if (updateRows)
            {
                layout.InvalidateRows(model, range.Top(), range.Bottom());
            }
        }
    }

    /// <summary>
    /// Stops at the first pane that shows a row of the span and whose row heights changed, skipping
    /// panes whose rows are laid out anew anyway. On a hit, every pane's heading state is reset, and
    /// rowsChanged tells whether frozen rows make the pane layout change too.
    /// </summary>
    internal override bool InvalidateRows(int firstRow, int lastRow, out bool rowsChanged)
    {
        bool hit = false;
        rowsChanged = false;
        int i = 0;
        while (i < this.paneList.Count)
        {
            SheetRenderer renderer = this.paneList[i].GetPaneState();
            if (!renderer.GetOptions().HasSecondaryAxis())
            {
                GridLayout layout = renderer.GetCellModel();
                if (layout.ShowsRows(firstRow, lastRow))
                {
                    ViewMetrics metrics = this.BeginMetrics();
                    try
                    {
                        if (layout.HaveRowHeightsChanged(metrics))
                        {
                            hit = true;
                            rowsChanged = this.IsFrozenRows();
                            break;
                        }
                    }
                    finally
                    {
                        this.EndMetrics();
                    }
                }
            }
            i++;
        }
        if (hit)
        {
            // The heading reset covers every pane, not just the one that hit, and flag_12 is
            // invalidated once.
            for (int j = 0; j < this.paneList.Count; j++)
            {
                this.paneList[j].GetPaneState().GetOptions().ApplyFlags(BorderFlags.All, ViewFlags.Headings, BorderFlag.flag_0);
            }
            this.Invalidate(DirtyFlags.flag_12);
        }
        return hit;
    }

    internal override void UpdateEditState()
    {
        // A refresh leaves an open entry to the user: submitting it here would bring a refused
        // entry's prompt back after every Retry.
        if (this.GetEditController().HasActiveSession())
        {
            return;
        }
        this.UpdateInputMessage(true);
    }

    /// <summary>
    /// Passing false skips every display check, so deactivation always hides the input tooltip
    /// unless an edit session is open.
    /// </summary>
    internal override void Deactivate()
    {
        this.UpdateInputMessage(false);
    }

    /// <summary>
    /// On Track.Open the pane UI elements and the overlay are attached to the new target once.
    /// Changes are applied and the overlay is rendered on every call.
    /// </summary>
    internal override void Draw(PendingState state)
    {
        Track kind = state.PendingKind();
        if (kind == Track.Open)
        {
            RenderContext context = state.PendingTarget();

            this.Panes().AddUIElement(context);
            this.ScrollState().Attach(context);
        }
        this.Panes().ApplyChange(state);
        this.ScrollState().Render(state);
    }

    /// <summary>
    /// Finds the pane at the point, takes its cell there and lets ApplyScrollBounds adjust that
    /// single-cell range. It returns null for points outside every pane.
    /// </summary>
    internal override IRange GetRangeAt(int x, int y)
    {
        CellHitInfo pane = this.LayoutPanes().FindPaneAt(x, y, true, true);
        if (pane != null)
        {
            CellPosition position = pane.GetRangeView().GetCellAt(x, y);
            CellRange range = new CellRange(position.Row(), position.Column());
            pane.ApplyScrollBounds(ref range, x, y);
            return RangeHelper.GetRectRange(this.ActiveWorksheet(), range);
        }
        return null;
    }

    /// <summary>
    /// Returns fractional row and column relative to the pane's start row and column and its
    /// top-left. Header areas report -1 when header checks are requested, and outline areas report
    /// -2 when outline checks are requested. The outline results are computed after the header
    /// results and override them.
    /// </summary>
    internal override void PointToCell(double x, double y, out double row, out double column, Codes options)
    {
        CellHitInfo pane;
        bool checkHeaders;
        bool checkOutline;
        this.ResolvePane(options, out pane, out checkHeaders, out checkOutline);
        ViewMetrics metrics = this.BeginMetrics();
        try
        {
            int pointX = (int)x;
            int pointY = (int)y;
            Worksheet2 sheet = this.WorksheetHost();
            GridLayout layout = pane.GetRangeView();
            int firstRow = layout.GetStartRow();
            int firstColumn = layout.GetStartColumn();
            row = metrics.GetRowY(sheet, firstRow, y - layout.GetTop());
            column = metrics.GetColumnX(sheet, firstColumn, x - layout.GetLeft());
            if (checkHeaders)
            {
                bool inRowHeader;
                bool inColumnHeader;
                bool inCorner;
                pane.GetVisibilityFlags(pointX, pointY, out inRowHeader, out inColumnHeader, out inCorner);
                // A point in the header corner makes both row and column -1.
                if (inCorner || inRowHeader)
                {
                    column = -1.0;
                }
                if (inCorner || inColumnHeader)
                {
                    row = -1.0;
                }
            }
            if (checkOutline)
            {
                bool inRowOutline;
                bool inRowOutlineHeader;
                bool inColumnOutline;
                bool inColumnOutlineHeader;
                bool inOutlineCorner;
                pane.GetPaneFlags(pointX, pointY, out inRowOutline, out inRowOutlineHeader, out inColumnOutline, out inColumnOutlineHeader, out inOutlineCorner);
                // An outline column header sets only the column to -1, and a row outline header
                // sets only the row to -1, while the outline bands themselves report -2.
                if (inOutlineCorner || inRowOutline || inRowOutlineHeader)
                {
                    column = -2.0;
                }
                else if (inColumnOutlineHeader)
                {
                    column = -1.0;
                }
                if (inOutlineCorner || inColumnOutline || inColumnOutlineHeader)
                {
                    row = -2.0;
                }
                else if (inRowOutlineHeader)
                {
                    row = -1.0;
                }
            }
        }
        finally
        {
            this.EndMetrics();
        }
    }

    /// <summary>
    /// Inverse of PointToCell. Sentinels -1 and -2 are honored only when the matching option bit is
    /// set, and any other value must pass ValidateRow or ValidateColumn. Asking for a header or
    /// outline that the pane does not show throws InvalidOperationException.
    /// </summary>
    internal override void CellToPoint(double row, double column, out double x, out double y, Codes options)
    {
        CellHitInfo pane;
        bool checkHeaders;
        bool checkOutline;
        this.ResolvePane(options, out pane, out checkHeaders, out checkOutline);
        bool columnHeaderRow = checkHeaders && row == -1.0;
        bool rowHeaderColumn = checkHeaders && column == -1.0;
        bool columnOutlineRow = checkOutline && row == -2.0;
        bool rowOutlineColumn = checkOutline && column == -2.0;
        if (!columnHeaderRow && !columnOutlineRow)
        {
            SpreadsheetLimits.ValidateRow((int)row);
        }
        if (!rowHeaderColumn && !rowOutlineColumn)
        {
            SpreadsheetLimits.ValidateColumn((int)column);
        }
        ViewMetrics metrics = this.BeginMetrics();
        try
        {
            Worksheet2 sheet = this.WorksheetHost();
            GridLayout layout = pane.GetRangeView();
            FormatStyle headers = pane.GetLayout();
            OutlineRenderer outline = pane.GetPaintSurface();
            if (columnHeaderRow)
            {
                if (!headers.HasSpan())
                {
                    throw new InvalidOperationException("Column header must be visible.");
                }
                y = headers.Start();
            }
            else if (columnOutlineRow)
            {
                if (!outline.HasHeight())
                {
                    throw new InvalidOperationException("Column outline must be visible.");
                }
                y = outline.Top();
            }
            else
            {
                int firstRow = layout.GetStartRow();
                // y is the metrics offset from the pane's start row to the possibly fractional
                // row, shifted by the layout's top.
                y = metrics.GetColumnOffset(sheet, firstRow, row) + layout.GetTop();
            }
            if (rowHeaderColumn)
            {
                if (!headers.HasAltSpan())
                {
                    throw new InvalidOperationException("Row header must be visible.");
                }
                x = headers.AltStart();
            }
            else if (rowOutlineColumn)
            {
                if (!outline.HasWidth())
                {
                    throw new InvalidOperationException("Row outline must be visible.");
                }
                x = outline.Left();
            }
            else
            {
                int firstColumn = layout.GetStartColumn();
                // x is the metrics offset from the pane's start column to the column, shifted by
                // the layout's left.
                x = metrics.GetRowOffset(sheet, firstColumn, column) + layout.GetLeft();
            }
        }
        finally
        {
            this.EndMetrics();
        }
    }

    /// <summary>
    /// Stores the gesture speed and modifiers, then normalizes and clips both rectangles. Per speed
    /// it appends, grows, replaces or moves the active cell, and scrolls when a modifier asks for
    /// it. FinishSelection runs only when something changed.
    /// </summary>
    internal bool ApplySelectionChange(CellRange anchor, CellRange active, Speed speed, Modifiers modifiers, Targets targets)
    {
        this.selectionSpeed = speed;
        this.selectionModifiers = modifiers;
        // Corners are normalized before Clip, so every branch below sees top-left before
        // bottom-right.
        anchor.NormalizeCorners();
        active.NormalizeCorners();

        anchor = this.GetSheetInfo().Clip(anchor);
        active = this.GetSheetInfo().Clip(active);
        bool changed;
        switch (speed)
        {
        // Slow writes both rectangles and points the index at GetAreaCount() - 1.
        case Speed.Slow:
            anchor = this.NormalizeRange(anchor);
            active = this.NormalizeRange(active);
            this.ActiveSelection().AddArea(anchor);
            this.ActiveSelection().SetActiveCell(active);
            this.ActiveSelection().SetActiveAreaIndex(this.ActiveSelection().GetAreaCount() - 1);
            changed = true;
            break;
        case Speed.Normal:
            // Normal grows the new anchor to include the current anchor, so a current anchor at B2
            // and a new one at D5 give B2:D5, which replaces the active area.
            anchor.GrowToInclude(this.SelectionAnchor());
            anchor = this.NormalizeRange(anchor);
            changed = this.ActiveSelection().ReplaceActiveArea(anchor);
            break;
        case Speed.Fast:
            // Fast grows from the last area instead and replaces that last area.
            anchor.GrowToInclude(this.SelectionRanges().Last());
            anchor = this.NormalizeRange(anchor);
            changed = this.ActiveSelection().ReplaceLastArea(anchor);
            break;
        case Speed.Max:
            // Max moves only the active cell and leaves the areas alone.
            active = this.NormalizeRange(active);
            changed = this.ActiveSelection().SetActiveCell(active);
            break;
        default:
            // Stopped, Crawl and any other speed replace the selection with one area and set the
            // active area index to 0.
            anchor = this.NormalizeRange(anchor);
            active = this.NormalizeRange(active);
            changed = this.ActiveSelection().SetArea(anchor) | this.ActiveSelection().SetActiveCell(active);
            this.ActiveSelection().SetActiveAreaIndex(0);
            break;
        }
        // The compound assignment always evaluates ViewSettingsState().Clear(true), even when
        // the selection itself did not change.
        bool extend = (changed |= this.ViewSettingsState().Clear(true)) && this.IsExtendSelection();
        // Add and Remove trigger scrolling even when nothing changed. Extend requires a change.
        bool add = this.IsAddSelection();
        bool remove = this.IsRemoveSelection();
        if (extend || add || remove)
        {
            int row = active.Top();
            int column = active.FirstColumn();
            // For Normal and Fast, a row or column can be pinned to the current anchor so that
            // scrolling does not jump along that axis. This happens when IsEntireColumns/IsEntireRows
            // report it and HasSingleRow/HasSingleColumn do not.
            if (speed == Speed.Normal || speed == Speed.Fast)
            {
                bool keepRow = !this.GetSheetInfo().HasSingleRow() && this.GetSheetInfo().IsEntireColumns(anchor);
                bool keepColumn = !this.GetSheetInfo().HasSingleColumn() && this.GetSheetInfo().IsEntireRows(anchor);
                if (keepRow)
                {
                    row = this.ActiveSelection().GetActiveCell().Top();
                }
                if (keepColumn)
                {
                    column = this.ActiveSelection().GetActiveCell().FirstColumn();
                }
            }
            // Remove first scrolls to the anchor's bottom-right, then to the target cell, so the
            // target wins if both cannot fit.
            if (remove)
            {
                this.EnsureCellVisible(anchor.Bottom(), anchor.LastColumn(), Targets.NoneTarget);
            }
            this.EnsureCellVisible(row, column, Targets.NoneTarget);
        }
        if (changed)
        {
            this.FinishSelection(targets);
        }
        return changed;
    }

    /// <summary>
    /// Lays out panes and reloads the cell selection first, then copies the range's areas into a
    /// new index for SelectAreas.
    /// </summary>
    internal void SelectRange(IRange range, Speed speed)
    {
        this.PrepareLayout(null);
        RangeIndex areas = new RangeIndex(1);
        RangeHelper.CopyAreas(range, areas);
        this.SelectAreas(areas, speed);
    }

    /// <summary>
    /// Feeds each area to SelectCell. With Crawl, the first area replaces the selection and later
    /// ones use Slow so they are appended: three areas under Crawl give one replace and two
    /// appends. Only the last area carries modifiers and Cells|Shapes targets. ApplySelection then
    /// commits, which happens only when the speed is not Stopped.
    /// </summary>
    private void SelectAreas(RangeIndex areas, Speed speed)
    {
        bool firstIsCrawl = speed == Speed.Crawl;
        int count = areas.Count();
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                CellRange area = areas.GetItem(i);
                bool isFirst = i == 0;
                bool isLast = i == count - 1;
                if (firstIsCrawl && !isFirst)
                {
                    speed = Speed.Slow;
                }
                Modifiers modifiers;
                Targets targets;
                if (isLast)
                {
                    // Crawl and Slow end with Alt, which also scrolls to the last area's
                    // bottom-right. Other speeds end with Control.
                    if (speed == Speed.Crawl || speed == Speed.Slow)
                    {
                        modifiers = Modifiers.Alt;
                    }
                    else
                    {
                        modifiers = Modifiers.Control;
                    }
                    targets = (Targets.Cells | Targets.Shapes);
                }
                else
                {
                    modifiers = Modifiers.NoneModifier;
                    targets = Targets.NoneTarget;
                }
                this.SelectCell(area, speed, modifiers, targets);
            }
            this.ApplySelection();
        }
    }

    internal bool SelectCell(CellRange range, Speed speed, Modifiers modifiers, Targets targets)
    {
        // The active cell starts at the range's top-left. ClipSelection may then adjust both the range
        // and the active cell.
        CellRange activeCell = new CellRange(range.Top(), range.FirstColumn());
        this.GetSheetInfo().ClipSelection(ref range, ref activeCell);
        return this.ApplySelectionChange(range, activeCell, speed, modifiers, targets);
    }

    /// <summary>
    /// Same as SelectCell, but holds the Lock for the whole change and releases it even if the
    /// change throws.
    /// </summary>
    internal bool SelectCellLocked(CellRange range, Speed speed, Modifiers modifiers, Targets targets)
    {
        this.Lock();
        bool result;
        try
        {
            result = this.SelectCell(range, speed, modifiers, targets);
        }
        finally
        {
            this.Unlock();
        }
        return result;
    }

    internal void EnsureActiveVisible(Targets targets)
    {
        this.EnsureRangeVisible(this.ActiveCell(), targets);
    }

    internal void EnsureRangeVisible(IRange range, Targets targets)
    {
        this.EnsureCellVisible(range.Row, range.Column, targets);
    }

    /// <summary>
    /// Scrolls the pane that SelectPane picks for the cell, rows first and then columns. Nothing
    /// happens while the host has scroll lock. The scroll controller is disabled meanwhile and
    /// restored, and the host is notified with the given targets only if anything scrolled.
    /// </summary>
    internal void EnsureCellVisible(int row, int column, Targets targets)
    {
        if (this.GetHost().IsScrollLocked())
        {
            return;
        }
        bool scrolled = false;
        bool enabled = this.GetScrollController().IsEnabled();
        this.GetScrollController().SetEnabled(false);
        try
        {
            CellHitInfo pane = this.LayoutPanes().SelectPane(row, column, ScrollAlignment.const_1, true);
            GridLayout layout = pane.GetRangeView();
            int firstRow = layout.GetFirstRow();
            // A first index of -1 means no row is laid out yet. GetViewHost scrolls once and the
            // layout is re-read before comparing.
            if (firstRow == -1)
            {
                scrolled = this.GetViewHost().ProcessRows(true, ScrollControllerBase.ScrollMode.None, true, 1);
                layout = pane.GetRangeView();
                firstRow = layout.GetFirstRow();
            }
            if (row < firstRow)
            {
                // Scrolling back uses the exact distance: first row 10 and target row 4 step 6
                // rows.
                int rowsUp = firstRow - row;
                scrolled |= this.GetScrollController().TryStepScroll(true, ScrollControllerBase.ScrollMode.None, false, rowsUp);
            }
            else
            {
                int lastRow = layout.GetLastFullRow();
                if (row > lastRow)
                {
                    ViewMetrics metrics = this.BeginMetrics();
                    try
                    {
                        // Forward scroll distance is GetScrollRowFor's result minus the current first
                        // row. A result of 0 or less means no scroll.
                        int rowsDown = layout.GetScrollRowFor(metrics, row) - firstRow;
                        if (rowsDown > 0)
                        {
                            scrolled |= this.GetScrollController().TryStepScroll(true, ScrollControllerBase.ScrollMode.Step, false, rowsDown);
                        }
                    }
                    finally
                    {
                        this.EndMetrics();
                    }
                }
            }
            // Columns use the same rules as rows, including the -1 case that forces one scroll and
            // re-reads the layout before comparing.
            int firstColumn = layout.GetFirstColumn();
            if (firstColumn == -1)
            {
                scrolled = this.GetViewHost().ProcessRows(false, ScrollControllerBase.ScrollMode.None, true, 1);
                layout = pane.GetRangeView();
                firstColumn = layout.GetFirstColumn();
            }
            if (column < firstColumn)
            {
                int columnsLeft = firstColumn - column;
                scrolled |= this.GetScrollController().TryStepScroll(false, ScrollControllerBase.ScrollMode.None, false, columnsLeft);
            }
            else
            {
                int lastColumn = layout.GetLastFullColumn();
                if (column > lastColumn)
                {
                    ViewMetrics metrics = this.BeginMetrics();
                    try
                    {
                        int columnsRight = layout.GetScrollColumnFor(metrics, column) - firstColumn;
                        if (columnsRight > 0)
                        {
                            scrolled |= this.GetScrollController().TryStepScroll(false, ScrollControllerBase.ScrollMode.Step, false, columnsRight);
                        }
                    }
                    finally
                    {
                        this.EndMetrics();
                    }
                }
            }
        }
        finally
        {
            this.GetScrollController().SetEnabled(enabled);
        }
        if (scrolled)
        {
            this.NotifyHost(targets);
        }
    }

    /// <summary>
    /// The bottom-right cell is handled last, so it stays in view when the shape is larger than the
    /// pane.
    /// </summary>
    internal void EnsureShapeVisible(IShape shape, Targets targets)
    {
        this.EnsureRangeVisible(shape.TopLeftCell, targets);
        this.EnsureRangeVisible(shape.BottomRightCell, targets);
    }

    /// <summary>
    /// Syncs the formula editor, resetting its anchor only for a Crawl gesture, then refreshes the
    /// chart window, notifies the host with flag_8 and flag_10, and updates the input tooltip.
    /// </summary>
    internal void FinishSelection(Targets targets)
    {
        this.UpdateSharedOwner(this.selectionSpeed == Speed.Crawl);
        this.GetWorkbookSetContext().RefreshChartWindow();
        this.NotifyHost(targets, DirtyFlags.flag_8 | DirtyFlags.flag_10);
        this.UpdateInputMessage(true);
    }

    private IRange UsedRange()
    {
        return this.ActiveWorksheet().UsedRange;
    }

    /// <summary>
    /// Lock is taken only when a pane needs flushing or the digit count changed, and Unlock
    /// is called only if it was taken.
    /// </summary>
    private void RefreshHeaderDigits()
    {
        bool locked = false;
        try
        {
            int maxDigits = 0;
            for (int i = 0; i < this.paneList.Count; i++)
            {
                CellHitInfo pane = this.paneList[i];
                // Only panes showing a row header count. A pane whose secondary axis is flagged is
                // flushed first so its last row is current.
                if (pane.GetLayout().HasAltSpan())
                {
                    if (pane.GetSurfaceInfo().HasSecondaryAxis())
                    {
                        if (!locked)
                        {
                            this.Lock();
                            locked = true;
                        }
                        pane.FlushRange();
                    }
                    int digits = pane.GetRangeView().GetLastRow();
                    if (digits > maxDigits)
                    {
                        maxDigits = digits;
                    }
                }
            }
            if (maxDigits != this.rowHeaderDigits)
            {
                if (!locked)
                {
                    this.Lock();
                    locked = true;
                }
                this.UpdateHeaderDigits(maxDigits);
            }
        }
        finally
        {
            if (locked)
            {
                this.Unlock();
            }
        }
    }

    /// <summary>
    /// Stores the count and passes it to the window's SetTopRow. If the header width for the new
    /// count differs, it marks layout dirty, resets the host, resets each pane's headings and range
    /// change, then lays out again.
    /// </summary>
    private void UpdateHeaderDigits(int digits)
    {
        this.rowHeaderDigits = digits;
        ((Worksheet2.ColumnOutline)this.ActiveWindowInfo()).SetTopRow(digits);
        ViewMetrics metrics = this.BeginMetrics();
        try
        {
            if (this.rowHeaderWidth != metrics.GetDigitWidth(digits))
            {
                this.GetRefreshState().AddOptions(DirtyFlags.flag_2);
                this.GetRefreshState().ResetHost();
                for (int i = 0; i < this.paneList.Count; i++)
                {
                    CellHitInfo pane = this.paneList[i];
                    pane.GetSurfaceInfo().ApplyFlags(BorderFlags.All, ViewFlags.Headings, BorderFlag.flag_0);
                    pane.GetRangeView().GetChange().Reset();
                }
                this.LayoutPanes();
            }
        }
        finally
        {
            this.EndMetrics();
        }
    }

    /// <summary>
    /// The low two bits of options pick pane 0 to 3, and an index beyond the current pane count
    /// throws, such as bits 3 with two panes. The pane's range is flushed without locking. The
    /// Extended bit enables header checks and the Reserved bit enables outline checks.
    /// </summary>
    private void ResolvePane(Codes options, out CellHitInfo pane, out bool checkHeaders, out bool checkOutline)
    {
        int paneIndex = (int)options & 3;
        CellHitInfo.PaneElementList panes = this.LayoutPanes();
        if (paneIndex < 0 || paneIndex >= panes.Count)
        {
            throw new ArgumentOutOfRangeException("Invalid pane index.");
        }
        pane = panes[paneIndex];
        pane.FlushRangeNoLock();
        checkHeaders = ((options & Codes.Extended) != 0);
        checkOutline = ((options & Codes.Reserved) != 0);
    }

    /// <summary>
    /// Does nothing without a formula editor. inputChanged is true when this workbook is not the
    /// edit controller's active workbook, and refreshing is set for the same workbook but a
    /// different sheet. With resetAnchor, autocompleting and anchored follow inputChanged. The
    /// pending areas are then sent as the formula reference.
    /// </summary>
    private void UpdateSharedOwner(bool resetAnchor)
    {
        if (this.HasSharedOwner())
        {
            bool sameTarget = this.GetSheet() == this.GetEditController().ActiveSheet();
            bool inputChanged = this.GetWorkbook() != this.GetEditController().ActiveWorkbook();

            this.SharedOwner().SetInputChanged(inputChanged);
            
			if (!inputChanged && !sameTarget)
            {
                this.SharedOwner().SetRefreshing(true);
            }
            if (resetAnchor)
            {
                this.SharedOwner().SetAutoCompleting(inputChanged);
                this.SharedOwner().SetAnchored(inputChanged);
            }
            RangeIndex areas = this.PendingSelection().GetAreas();
            RangeIndex reference = new RangeIndex(areas.Count());

            for (int i = 0; i < areas.Count(); i++)
            {
                CellRange area = areas.GetItem(i);

                // A multi-cell area that is a defined merge collapses to its top-left cell, so a
                // pending B2:C3 that is exactly one merged block is sent as B2.
                if (!area.IsSingleCell())
                {
                    IRange range = RangeHelper.GetRectRange(this.ActiveWorksheet(), area);
                    if (range.MergeCells && range.MergeCellsDefined)
                    {
                        area.SetBounds(area.Top(), area.FirstColumn(), area.Top(), area.FirstColumn());
                    }
                }
                reference.Add(area);
            }
            this.SharedOwner().ApplyFormulaReference(reference);
        }
    }

    IWorksheet FormulaEditor.IFormulaHost.GetWorksheet()
    {
        return this.ActiveWorksheet();
    }

    /// <summary>
    /// Only acts when an editor is attached. The editor is dropped, the pending selection cleared
    /// and the cells redrawn with flag_8, so ActiveSelection falls back to the cell copy.
    /// </summary>
    void FormulaEditor.IFormulaHost.Detach()
    {
        if (this.HasSharedOwner())
        {
            this.formulaEditor = null;
            this.PendingSelection().Clear();
            this.NotifyHost(Targets.Cells, DirtyFlags.flag_8);
        }
    }

    /// <summary>
    /// Reattaching the same editor does nothing. A different editor clears the pending selection,
    /// which EnsurePendingSelection later reseeds at the active cell.
    /// </summary>
    void FormulaEditor.IFormulaHost.Attach(FormulaEditor editor)
    {
        if (this.formulaEditor != editor)
        {
            this.formulaEditor = editor;
            this.PendingSelection().Clear();
            this.NotifyHost(Targets.Cells, DirtyFlags.flag_8);
        }
    }

/// <summary>
/// Takes the pane index from the last GetTool hit and writes the selection without events. hitPane
/// must be non-null here.
/// </summary>
void IShapeEditor.RefreshSelection()
{
	ShapeLayoutInfo selection = this.ActiveSelection();
	selection.SetPaneIndex(this.HitPaneOrDefault().GetPaneIndex());
	this.ApplySelectionToWindow(selection, false);
}

void IShapeEditor.SetHover(int x, int y)
{
	this.SetHoverCell(x, y);
}

void IShapeEditor.ScrollIntoView(int x, int y)
{
	this.ScrollPaneIntoView(x, y, true, true);
}

/// <summary>
/// Lays out panes first so the shape is looked up in current pane elements.
/// </summary>
ShapeBase IShapeEditor.FindShape(IShape shape)
{
	return this.LayoutPanes().FindElement(shape);
}

void IShapeEditor.ClearPending()
{
	this.ClearPendingPane();
}

/// <summary>
/// The metrics begin and end members pass through to this object's own pair, and callers must match
/// each BeginMetrics with EndMetrics.
/// </summary>
ViewMetrics IShapeEditor.BeginMetrics()
{
	return this.BeginMetrics();
}

void IShapeEditor.EndMetrics()
{
	this.EndMetrics();
}

/// <summary>
/// A pane index of -1 means the current pane. A validation-list shape uses the active cell's merge
/// area and measures text with true. Autofilter and other kinds use the shape's top-left cell and
/// measure with false. The rectangle is offset from the pane's start row and column plus the
/// layout's origin.
/// </summary>
IntRectangle IShapeEditor.GetShapeBounds(IShape shape, int paneIndex, out int textLength)
{
	ViewMetrics metrics = this.BeginMetrics();
	IntRectangle result;
	try
	{
		Worksheet2 sheet = this.WorksheetHost();
		CellHitInfo pane;
		if (paneIndex != -1)
		{
			pane = this.LayoutPanes()[paneIndex];
		}
		else
		{
			pane = this.CurrentPane();
		}
		GridLayout layout = pane.GetRangeView();
		IRange range;
		switch (ShapeHelpers2.GetShapeKind(shape))
		{
		case ControlEnums.DropDownStyleKind.AutoFilter:
		default:
			range = shape.TopLeftCell;
			textLength = sheet.MeasureTextLength(metrics, range.Row, range.Column, false);
			break;
		case ControlEnums.DropDownStyleKind.ValidationList:
		{
			IRange activeCell = this.ActiveCell();
			range = activeCell.MergeArea;
			textLength = sheet.MeasureTextLength(metrics, activeCell.Row, activeCell.Column, true);
			break;
		}
		}
		int row = range.Row;
		int column = range.Column;
		// Width covers every column of the range: column 3 with 2 columns sums columns 3 to 4.
		int lastColumn = column + range.ColumnCount - 1;
		int firstRow = layout.GetStartRow();
		int firstColumn = layout.GetStartColumn();
		double left = metrics.GetRowOffset(sheet, firstColumn, column) + layout.GetLeft();
		double right = left + sheet.SumColumnWidthPixelsInRange(metrics, column, lastColumn);
		double top = metrics.GetColumnOffset(sheet, firstRow, row) + layout.GetTop();
		// The height is the single value sheet.GetColumnWidthPixels returns for the range's first
		// row.
		double bottom = top + sheet.GetColumnWidthPixels(metrics, row);
		IntRectangle bounds = new IntRectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
		result = bounds;
	}
	finally
	{
		this.EndMetrics();
	}
	return result;
}

/// <summary>
/// Converts each shape's point position into fractional rows and columns through the window, then
/// into pixels in the current pane, offset by the container's bounds. The list keeps the order of
/// the shape range, and MoveShapes relies on that by index.
/// </summary>
List<RecordedShape> IShapeEditor.RecordShapes(IShapeRange shapes)
{
	List<RecordedShape> list = new List<RecordedShape>(shapes.Count);


	ViewMetrics metrics = this.BeginMetrics();
	try
	{
		Worksheet2 sheet = this.WorksheetHost();
		Worksheet2.ColumnOutline window = (Worksheet2.ColumnOutline)this.ActiveWindowInfo();
		CellHitInfo pane = this.CurrentPane();
		GridLayout layout = pane.GetRangeView();
		ShapeBase.ShapeContainer container = pane.GetHitTestContext();
		int firstRow = layout.GetStartRow();
		int firstColumn = layout.GetStartColumn();
		for (int i = 0; i < shapes.Count; i++)
		{
			IShape shape = shapes[i];
			double top = shape.Top;
			double height = shape.Height;
			double left = shape.Left;
			double width = shape.Width;
			double topRow = window.PointsToRow(top);
			double bottomRow = window.PointsToRow(top + height);
			double leftColumn = window.PointsToColumn(left);
			double rightColumn = window.PointsToColumn(left + width);
			int topPixel;
			int bottomPixel;
			metrics.GetColumnSpan(sheet, firstRow, topRow, bottomRow, out topPixel, out bottomPixel);
			int leftPixel;
			int rightPixel;
			metrics.GetRowSpan(sheet, firstColumn, leftColumn, rightColumn, out leftPixel, out rightPixel);
			topPixel += container.GetBoundsTop();
			bottomPixel += container.GetBoundsTop();
			leftPixel += container.GetBoundsLeft();
			rightPixel += container.GetBoundsLeft();
			RecordedShape item = new RecordedShape(shape, leftPixel, topPixel, rightPixel, bottomPixel);
			list.Add(item);
		}
		return list;
	}
	finally
	{
		this.EndMetrics();
	}
}

void IShapeEditor.GetLockState(IShape shape, out bool lockedPosition, out bool lockedSize)
{
	ShapeHelpers2.GetLockState(this.ActiveWorksheet(), shape, out lockedPosition, out lockedSize);
}

IShapeRange IShapeEditor.GetSelectedShapes()
{
	return this.ShapeSelection();
}

IShapes IShapeEditor.GetShapes()
{
	return this.ActiveWorksheet().Shapes;
}

/// <summary>
/// Applies pixel offsets to recorded shape edges and writes back point positions. With an empty
/// region, offsets are first limited so no shape moves above or left of the sheet's first row and
/// column. The result is true if any shape changed.
/// </summary>
bool IShapeEditor.MoveShapes(IShapeRange shapes, List<RecordedShape> recorded, int offsetLeft, int offsetTop, int offsetRight, int offsetBottom, LayoutRegion region)
{
	bool changed = false;
	ViewMetrics metrics = this.BeginMetrics();
	try
	{
		Worksheet2 sheet = this.WorksheetHost();
		Worksheet2.ColumnOutline window = (Worksheet2.ColumnOutline)this.ActiveWindowInfo();
		CellHitInfo pane = this.CurrentPane();
		GridLayout layout = pane.GetRangeView();
		ShapeBase.ShapeContainer container = pane.GetHitTestContext();
		bool clampToSheet = region.IsEmpty();
		int firstRow = layout.GetStartRow();
		int firstColumn = layout.GetStartColumn();
		if (clampToSheet)
		{
			int minTop = container.GetBoundsTop();
			// When the pane is scrolled, the limit moves up by the pixel height of the rows from
			// the sheet's first row to just before the pane's first row.
			if (firstRow > 0)
			{
				int startRow = this.GetSheetInfo().GetFirstRow();
				int hiddenHeight = sheet.SumRowHeightPixelsInRange(metrics, startRow, firstRow - 1);
				minTop -= hiddenHeight;
			}
			int minLeft = container.GetBoundsLeft();
			if (firstColumn > 0)
			{
				int startColumn = this.GetSheetInfo().GetFirstColumn();
				int hiddenWidth = sheet.SumColumnWidthPixelsInRange(metrics, startColumn, firstColumn - 1);
				minLeft -= hiddenWidth;
			}
			for (int i = 0; i < shapes.Count; i++)
			{
				RecordedShape item = recorded[i];
				double shapeTop = item.GetTopPixel() + offsetTop;
				if (shapeTop < minTop)
				{
					double shortfall = minTop - shapeTop;
					// Top and bottom offsets get the same corrected value, so the shape shifts
					// rather than resizes. With minTop 20, recorded top 30 and offsetTop -15, the
					// shortfall is 5 and both offsets become -10.
					offsetTop = (offsetBottom = Math.Max(offsetTop, (int)(offsetTop + shortfall)));
				}
				double shapeLeft = item.GetLeftPixel() + offsetLeft;
				if (shapeLeft < minLeft)
				{
					double shortfall = minLeft - shapeLeft;
					offsetLeft = (offsetRight = Math.Max(offsetLeft, (int)(offsetLeft + shortfall)));
				}
			}
		}
		for (int j = 0; j < shapes.Count; j++)
		{
			IShape shape = shapes[j];
			RecordedShape item = recorded[j];
			bool canFlip = ShapeHelpers2.CanMove(shape);
			// An edge with no offset keeps its recorded point position, so it does not pick up
			// rounding from a pixel round trip.
			double topRow = (double)((offsetTop != 0) ? metrics.GetRowY(sheet, firstRow, item.GetTopPixel() + offsetTop - container.GetBoundsTop()) : window.PointsToRow((double)item.GetTop()));
			double bottomRow = (double)((offsetBottom != 0) ? metrics.GetRowY(sheet, firstRow, item.GetBottomPixel() + offsetBottom - container.GetBoundsTop()) : window.PointsToRow((double)item.GetBottom()));
			bool verticalFlip = item.GetVerticalFlip();
			// When a drag crosses the edges they are swapped, and the vertical flip toggles only
			// for shapes CanMove accepts.
			if (bottomRow < topRow)
			{
				if (canFlip)
				{
					verticalFlip = !verticalFlip;
				}
				double swap = topRow;
				topRow = bottomRow;
				bottomRow = swap;
			}
			double newTop = window.RowToPoints(topRow);
			double newHeight = window.RowToPoints(bottomRow) - newTop;
			double leftColumn = (double)((offsetLeft != 0) ? metrics.GetColumnX(sheet, firstColumn, item.GetLeftPixel() + offsetLeft - container.GetBoundsLeft()) : window.PointsToColumn((double)item.GetLeft()));
			double rightColumn = (double)((offsetRight != 0) ? metrics.GetColumnX(sheet, firstColumn, item.GetRightPixel() + offsetRight - container.GetBoundsLeft()) : window.PointsToColumn((double)item.GetRight()));
			bool horizontalFlip = item.GetHorizontalFlip();
			if (rightColumn < leftColumn)
			{
				if (canFlip)
				{
					horizontalFlip = !horizontalFlip;
				}
				double swap = leftColumn;
				leftColumn = rightColumn;
				rightColumn = swap;
			}
			double newLeft = window.ColumnToPoints(leftColumn);
			double newWidth = window.ColumnToPoints(rightColumn) - newLeft;
			// A shape is written only when some value differs. LockAspectRatio is turned off first
			// so Width and Height can be set independently.
			if (shape.Top != newTop || shape.Left != newLeft || shape.Width != newWidth || shape.Height != newHeight || shape.VerticalFlip != verticalFlip || shape.HorizontalFlip != horizontalFlip)
			{
				if (shape.LockAspectRatio)
				{
					shape.LockAspectRatio = false;
				}
				if (shape.HorizontalFlip != horizontalFlip)
				{
					shape.HorizontalFlip = horizontalFlip;
				}
				if (shape.VerticalFlip != verticalFlip)
				{
					shape.VerticalFlip = verticalFlip;
				}
				shape.Top = newTop;
				shape.Left = newLeft;
				shape.Width = newWidth;
				shape.Height = newHeight;
				changed = true;
			}
		}
	}
	finally
	{
		this.EndMetrics();
	}
	return changed;
}

/// <summary>
/// Passes the shapes and the replace flag straight to the window info's SetSelection.
/// </summary>
void IShapeEditor.Select(IShapeRange shapes, bool replace)
{
	this.ActiveWindowInfo().SetSelection(shapes, replace);
}

/// <summary>
/// Shape visibility scrolling passes NoneTarget, so the host gets no target-specific notification
/// beyond the scroll itself.
/// </summary>
void IShapeEditor.EnsureVisible(IShape shape)
{
	this.EnsureShapeVisible(shape, Targets.NoneTarget);
}

void IShapeEditor.FinishSelection(Targets targets)
{
	this.FinishSelection(targets);
}
}
