using System;
using SpreadsheetGear;

/// <summary>
/// Base of the views a view controller switches between (worksheet, chart sheet, message): the
/// sheet tab shown, the bounds in the window, the scroll controller, and the members through which
/// the controller lays out, invalidates and draws the view.
/// </summary>
internal abstract class ChartElementBase : UIElement.ElementBase
{
	private ViewControllerBase controller;

	private ScrollControllerBase scrollController;

	private ActiveSheetInfo sheetInfo;

	private IntRectangle bounds;

	internal abstract ScrollControllerBase CreateScrollController();

	internal abstract IWorksheetWindowInfo GetWindowInfo();

	/// <summary>
	/// Whether the view has layout or paint work of its own still to do.
	/// </summary>
	internal abstract bool HasPendingWork();

	/// <summary>
	/// Lays out the view before it is drawn.
	/// </summary>
	internal abstract void PrepareLayout(PendingState state);

	/// <summary>
	/// Hides the prompt the view shows for the active cell (the worksheet's input message).
	/// </summary>
	internal abstract void Deactivate();

	internal abstract WorkbookCommandHandler GetCommandHandler();

	/// <summary>
	/// The tool that handles the mouse at the slot's point, or null.
	/// </summary>
	internal abstract InteractionTool GetTool(SlotLayout slot);

	/// <summary>
	/// Adds the dirty flags to the controller's refresh state.
	/// </summary>
	internal abstract void Invalidate(DirtyFlags flags);

	/// <summary>
	/// Marks the whole view for a new layout, as after a resize.
	/// </summary>
	internal abstract void ResetState();

	/// <summary>
	/// Brings the view in step with an open cell edit after the view changed.
	/// </summary>
	internal abstract void UpdateEditState();

	internal abstract void Draw(PendingState state);

	internal ChartElementBase(ViewControllerBase controller)
	{
		this.controller = controller;
		this.scrollController = this.CreateScrollController();
	}

	internal virtual string GetSelectionDescription()
	{
		return "";
	}

	internal virtual string GetNameBoxText()
	{
		return "";
	}

	/// <summary>
	/// Drops the laid-out panes or chart; called on the view being left and on views released.
	/// </summary>
	internal virtual void ResetLayout()
	{
	}

	/// <summary>
	/// The cell the view centers on, with whether the selection is entire rows or columns; null
	/// for views without cells.
	/// </summary>
	internal virtual IRange GetVisibleRange(out bool entireRows, out bool entireColumns)
	{
		entireRows = false;
		entireColumns = false;
		return null;
	}

	/// <summary>
	/// The cells the view shows; null for views without cells.
	/// </summary>
	internal virtual IRange GetLastRange()
	{
		return null;
	}

	/// <summary>
	/// Shows the sheet tab in the bounds; sheetInfo is null when there is no sheet to show.
	/// </summary>
	internal virtual void AttachSheet(ActiveSheetInfo sheetInfo, IntRectangle bounds)
	{
		this.sheetInfo = sheetInfo;
		this.bounds = bounds;
	}

	internal virtual void ApplyFlags(BorderFlags borderFlags, ViewFlags viewFlags, BorderFlag stateFlags)
	{
	}

	/// <summary>
	/// Marks what depends on cell values (form controls, charts) for a refresh.
	/// </summary>
	internal virtual void RefreshDependents()
	{
	}

	/// <summary>
	/// Applies changes the sheet holds back until the view refreshes.
	/// </summary>
	internal virtual void FlushChanges()
	{
	}

	/// <summary>
	/// Renders what changed into the view's items before they are painted.
	/// </summary>
	internal virtual void RenderPending()
	{
	}

	/// <summary>
	/// Marks the cells from firstRow, firstColumn to lastRow, lastColumn for a redraw.
	/// </summary>
	internal virtual void InvalidateCells(int firstRow, int firstColumn, int lastRow, int lastColumn, bool formats, bool shapes)
	{
	}

	/// <summary>
	/// Tells the view that the heights of rows firstRow to lastRow changed; returns whether that
	/// changes what it shows.
	/// </summary>
	internal virtual bool InvalidateRows(int firstRow, int lastRow, out bool rowsChanged)
	{
		rowsChanged = false;
		return false;
	}

	/// <summary>
	/// Renders the selection into the view's items before they are painted.
	/// </summary>
	internal virtual void RenderSelection()
	{
	}

	internal virtual IRange GetRangeAt(int x, int y)
	{
		return null;
	}

	internal virtual void PointToCell(double x, double y, out double row, out double column, Codes options)
	{
		throw new InvalidOperationException("The view does not show cells.");
	}

	internal virtual void CellToPoint(double row, double column, out double x, out double y, Codes options)
	{
		throw new InvalidOperationException("The view does not show cells.");
	}

	internal IntRectangle GetBounds()
	{
		return this.bounds;
	}

	internal void SetBounds(IntRectangle bounds)
	{
		this.bounds = bounds;
	}

	internal int GetLeft()
	{
		return this.bounds.GetX();
	}

	internal int GetTop()
	{
		return this.bounds.GetY();
	}

	internal int GetWidth()
	{
		return this.bounds.GetWidth();
	}

	internal int GetHeight()
	{
		return this.bounds.GetHeight();
	}

	internal int GetBottom()
	{
		return this.bounds.GetBottom();
	}

	internal int GetRight()
	{
		return this.bounds.GetRight();
	}

	internal CellEditController GetEditController()
	{
		return this.GetWorkbookSetContext().GetNotifier();
	}

	internal KeyHandlerBase GetKeyHandler()
	{
		return this.GetHost().GetDefaultKeyHandler();
	}

	internal WorksheetState GetRefreshState()
	{
		return this.controller.GetRefreshState();
	}

	internal SheetInputHandler GetInputHandler()
	{
		return this.GetHost().GetDefaultInputHandler();
	}

	internal ScrollControllerBase GetScrollController()
	{
		return this.scrollController;
	}

	internal SheetViewHost GetViewHost()
	{
		return this.GetHost().GetViewHost();
	}

	internal ISheet GetSheet()
	{
		if (this.sheetInfo == null)
		{
			return null;
		}
		return this.sheetInfo.GetSheet();
	}

	internal ViewControllerBase GetController()
	{
		return this.controller;
	}

	internal WorkbookSetContext GetWorkbookSetContext()
	{
		return this.GetHost().GetWorkbookSetContext();
	}

	internal IWorkbook GetWorkbook()
	{
		if (this.sheetInfo == null)
		{
			return null;
		}
		return this.sheetInfo.GetWorkbook();
	}

	internal IApplicationWindow GetHost()
	{
		return this.controller.GetHost();
	}

	internal ActiveSheetInfo GetSheetInfo()
	{
		return this.sheetInfo;
	}

	/// <summary>
	/// Keeps an x coordinate inside the view's bounds.
	/// </summary>
	internal int ClampX(int x)
	{
		return CommonHelpers.ClampToRange(this.GetLeft(), x, this.GetRight());
	}

	internal int ClampY(int y)
	{
		return CommonHelpers.ClampToRange(this.GetTop(), y, this.GetBottom());
	}

	/// <summary>
	/// Takes the workbook set lock and returns the metrics of the view's sheet window, or null
	/// when the view shows no worksheet window. Every call is paired with EndMetrics.
	/// </summary>
	internal ViewMetrics BeginMetrics()
	{
		this.Lock();
		return this.GetWorkbookSetContext().AttachWindowInfo(this.GetHost().GetWindowInfo(), this.GetWindowInfo());
	}

	internal void EndMetrics()
	{
		this.GetWorkbookSetContext().ClearWindowInfo();
		this.Unlock();
	}

	internal void Lock()
	{
		this.GetHost().GetLock();
	}

	internal void Unlock()
	{
		this.GetHost().ReleaseLock();
	}

	internal void NotifyHost(Targets targets)
	{
		this.controller.NotifyHost(targets);
	}

	internal void NotifyHost(Targets targets, DirtyFlags flags)
	{
		this.controller.NotifyWithFlags(targets, flags);
	}
}
