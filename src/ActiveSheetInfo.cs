using SpreadsheetGear;

/// <summary>
/// One sheet tab of a view: the sheet it shows, or a range of a worksheet when the view shows a
/// display reference. Its bounds are the rows and columns the view may show and select: the whole
/// sheet, or the range.
/// </summary>
internal class ActiveSheetInfo
{
	private WorkbookTabs tabs;

	private WorkbookGroup group;

	private ISheet sheet;

	private IRange range;

	private string text;

	internal ActiveSheetInfo(WorkbookTabs tabs)
	{
		this.tabs = tabs;
	}

	internal WorkbookTabs GetTabs()
	{
		return this.tabs;
	}

	internal IApplicationWindow GetWindow()
	{
		return this.tabs.Host();
	}

	internal ISheet GetSheet()
	{
		return this.sheet;
	}

	/// <summary>
	/// The range a range tab shows; null for a sheet tab.
	/// </summary>
	internal IRange GetRange()
	{
		return this.range;
	}

	internal IChartSheet GetChartSheet()
	{
		return this.sheet as IChartSheet;
	}

	internal IWorksheet GetWorksheet()
	{
		return this.sheet as IWorksheet;
	}

	internal IWorkbook GetWorkbook()
	{
		if (this.sheet == null)
		{
			return null;
		}
		return this.sheet.Workbook;
	}

	internal IWorksheetWindowInfo GetWorksheetWindowInfo()
	{
		IWorksheet worksheet = this.GetWorksheet();
		if (worksheet == null)
		{
			return null;
		}
		return worksheet.WindowInfo;
	}

	/// <summary>
	/// The window of the workbook group the tab belongs to.
	/// </summary>
	internal IWorkbookWindowInfo WindowInfo()
	{
		if (this.group == null)
		{
			return null;
		}
		return this.group.WindowInfo();
	}

	internal void SetGroup(WorkbookGroup group)
	{
		this.group = group;
	}

	/// <summary>
	/// A detached tab has been removed from its tab list and shows nothing.
	/// </summary>
	internal bool IsDetached()
	{
		return this.sheet == null;
	}

	internal void AttachSheet(ISheet sheet)
	{
		this.sheet = sheet;
		this.range = null;
		this.text = null;
	}

	internal void AttachRange(IRange range)
	{
		this.sheet = range.Worksheet;
		this.range = range;
		this.text = null;
	}

	internal void Detach()
	{
		this.sheet = null;
		this.range = null;
		this.group = null;
	}

	/// <summary>
	/// The cells a search or selection covers: the range of a range tab, the cells of a worksheet,
	/// and null for other sheets.
	/// </summary>
	internal IRange GetCells()
	{
		if (this.range != null)
		{
			return this.range;
		}
		IWorksheet worksheet = this.GetWorksheet();
		if (worksheet == null)
		{
			return null;
		}
		return worksheet.Cells;
	}

	/// <summary>
	/// The text shown on the tab: the text set from the tab formula results, else the sheet name.
	/// </summary>
	internal string GetName()
	{
		if (this.text != null)
		{
			return this.text;
		}
		if (this.sheet == null)
		{
			return "";
		}
		return this.sheet.Name;
	}

	internal void SetText(string text)
	{
		this.text = text;
	}

	internal ITab GetTab()
	{
		return this.sheet.Tab;
	}

	/// <summary>
	/// Whether the tab's sheet is the active sheet of its workbook window.
	/// </summary>
	internal bool IsSelected()
	{
		Workbook2.WorkbookView2 window = this.WindowInfo() as Workbook2.WorkbookView2;
		if (window == null || this.sheet == null)
		{
			return false;
		}
		return window.ActiveTabIndex() == this.sheet.Index;
	}

	/// <summary>
	/// Only a worksheet tab can be switched to while a cell edit is open, since only a worksheet
	/// can take part in the edit (a formula reference).
	/// </summary>
	internal bool CanActivate()
	{
		return this.GetWorksheet() != null;
	}

	/// <summary>
	/// Makes the tab the active one: its sheet becomes the active sheet of the workbook window and
	/// the tab the active tab of the view. showTab also scrolls the tab strip to the tab.
	/// </summary>
	internal void Activate(bool showTab)
	{
		if (this.sheet == null)
		{
			return;
		}
		Workbook2.WorkbookView2 window = this.WindowInfo() as Workbook2.WorkbookView2;
		if (window != null && !this.IsSelected() && this.sheet.Visible == SheetVisibility.Visible)
		{
			window.ActiveSheet = this.sheet;
		}
		this.tabs.SetActiveTab(this);
		if (showTab)
		{
			SheetTabBar tabBar = this.GetWindow().GetTabBar();
			if (tabBar != null)
			{
				tabBar.TabStrip().SelectSheet(this.sheet, Targets.Cells);
			}
		}
	}

	/// <summary>
	/// Shows the tab as the active tab of a focused view: its window is brought up to date when
	/// the window changes, and its sheet made the active sheet of that window.
	/// </summary>
	internal void ShowActive(bool windowChanged)
	{
		if (windowChanged)
		{
			this.Refresh();
		}
		Workbook2.WorkbookView2 window = this.WindowInfo() as Workbook2.WorkbookView2;
		if (window != null && this.sheet != null && !this.IsSelected() && this.sheet.Visible == SheetVisibility.Visible)
		{
			window.ActiveSheet = this.sheet;
		}
	}

	/// <summary>
	/// Shows the tab as not active, or active in a view without focus: only its window is brought
	/// up to date when the window changes.
	/// </summary>
	internal void ShowInactive(bool windowChanged)
	{
		if (windowChanged)
		{
			this.Refresh();
		}
	}

	internal void Refresh()
	{
		if (this.group != null)
		{
			this.group.UpdateWindowInfo();
		}
	}

	/// <summary>
	/// Bounds of the rows and columns the view may show: the range of a range tab, else the whole
	/// sheet.
	/// </summary>
	internal CellRange GetBounds()
	{
		if (this.range != null)
		{
			return new CellRange(this.range.Row, this.range.Column, this.range.Row + this.range.RowCount - 1, this.range.Column + this.range.ColumnCount - 1);
		}
		return new CellRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex);
	}

	internal int GetFirstRow()
	{
		return this.GetBounds().Top();
	}

	internal int GetFirstColumn()
	{
		return this.GetBounds().FirstColumn();
	}

	internal int GetLastRow()
	{
		return this.GetBounds().Bottom();
	}

	internal int GetLastColumn()
	{
		return this.GetBounds().LastColumn();
	}

	internal bool HasSingleColumn()
	{
		return this.GetFirstColumn() == this.GetLastColumn();
	}

	internal bool HasSingleRow()
	{
		return this.GetFirstRow() == this.GetLastRow();
	}

	/// <summary>
	/// Cuts the range to the bounds; a range wholly outside them collapses onto the nearest edge.
	/// </summary>
	internal CellRange Clip(CellRange range)
	{
		CellRange bounds = this.GetBounds();
		range.Top(CommonHelpers.ClampToRange(bounds.Top(), range.Top(), bounds.Bottom()));
		range.Bottom(CommonHelpers.ClampToRange(bounds.Top(), range.Bottom(), bounds.Bottom()));
		range.FirstColumn(CommonHelpers.ClampToRange(bounds.FirstColumn(), range.FirstColumn(), bounds.LastColumn()));
		range.LastColumn(CommonHelpers.ClampToRange(bounds.FirstColumn(), range.LastColumn(), bounds.LastColumn()));
		return range;
	}

	/// <summary>
	/// Cuts a selection range to the bounds and keeps its active cell inside it, at the range's
	/// top-left cell when the clip moved it out.
	/// </summary>
	internal void ClipSelection(ref CellRange range, ref CellRange active)
	{
		range = this.Clip(range);
		if (!range.ContainsCell(active.Top(), active.FirstColumn()))
		{
			active = new CellRange(range.Top(), range.FirstColumn());
		}
	}

	/// <summary>
	/// Whether the range spans every row of the bounds.
	/// </summary>
	internal bool IsEntireColumns(CellRange range)
	{
		return range.Top() <= this.GetFirstRow() && range.Bottom() >= this.GetLastRow();
	}

	/// <summary>
	/// Whether the range spans every column of the bounds.
	/// </summary>
	internal bool IsEntireRows(CellRange range)
	{
		return range.FirstColumn() <= this.GetFirstColumn() && range.LastColumn() >= this.GetLastColumn();
	}

	internal bool IsEntireSheet(CellRange range)
	{
		return this.IsEntireColumns(range) && this.IsEntireRows(range);
	}
}
