/*
 * Caches a snapshot of the active workbook set (workbook, sheet, selection, shapes, chart, auto
 * filter, protection, panes) and turns it into properties that decide which commands are enabled.
 * It also defines a family of WorkbookCommand subclasses that carry out single workbook
 * operations. SelectionState refreshes lazily: MarkDirty only sets a flag, and the next property
 * read calls Update, which re-reads everything under the context lock. Most enablement properties
 * combine a cached fact with HasPendingNotifications, which is read live from the context on each
 * call. Each command keeps its arguments from construction and does its work in Execute, returning
 * false when the user cancels or the work does not complete.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Printing;

/// <summary>
/// Callers must call MarkDirty after anything that could change the active workbook, sheet or
/// selection, because no property refreshes the snapshot unless the dirty flag is set.
/// </summary>
class SelectionState
{
	/// <summary>
	/// Resolves the context for the workbook set once, then marks the snapshot dirty so the first
	/// property read runs a full Update.
	/// </summary>
	internal SelectionState(IWorkbookSet workbookSet)
	{
		_commandEngine = WorkbookSetContext.GetForWorkbookSet(workbookSet);
		MarkDirty();
	}
	/// <summary>
	/// Active cell from the last Update; null when there is no active window state or when shapes
	/// are selected, because Update clears it in both cases.
	/// </summary>
	internal IRange ActiveCellRange
	{
		get { Update(); return _selection; }
	}
	internal IComment ActiveCellComment
	{
		get { Update(); return _comment; }
	}
	/// <summary>
	/// True only when a workbook exists, its structure isn't protected and no notifications are
	/// pending.
	/// </summary>
	internal bool CanEditWorkbook
	{
		get { Update(); return (IsWorkbookEditable && !HasPendingNotifications); }
	}
	internal IAutoFilter ActiveAutoFilter
	{
		get { Update(); return _autoFilter; }
	}
	/// <summary>
	/// Reads ActiveAutoFilter, which refreshes the snapshot, and returns null when the active
	/// worksheet has no auto filter; otherwise the range comes from the filter cast to
	/// Worksheet2.ArrayFormulaLoader.
	/// </summary>
	internal IRange AutoFilterRange
	{
		get { IAutoFilter autoFilter = ActiveAutoFilter; return (autoFilter != null ? ((Worksheet2.ArrayFormulaLoader)autoFilter).GetRange() : null); }
	}
	internal bool HasAutoFilter
	{
		get { Update(); return (_autoFilter != null); }
	}
	/// <summary>
	/// True when at least one filter column of the auto filter had On set at the last Update.
	/// </summary>
	internal bool HasFilterApplied
	{
		get { Update(); return _hasAutoFilterValue; }
	}
	internal IChart ActiveChart
	{
		get { Update(); return _chart; }
	}
	internal IChartSheet ActiveChartSheet
	{
		get { Update(); return _chartSheet; }
	}
	internal bool CanUseWorksheet
	{
		get { Update(); return (HasActiveWorksheet && !HasPendingNotifications); }
	}
	/// <summary>
	/// While notifications are pending, the edit controller alone decides. Otherwise a shape
	/// selection takes precedence over the cell selection, so the check runs on the shapes when any
	/// are selected and on the range when none are.
	/// </summary>
	internal bool CanMoveSelection
	{
		get {
			if (HasPendingNotifications)
				return EditController.IsEditActive();
			IShapeRange shapeRange = ShapeSelection;
			if (shapeRange != null)
				return ShapeRangeHelper.CanMoveShapes(shapeRange);
			return ShapeRangeHelper.CanMoveRange(SelectionModel, SelectionRange);
		}
	}
	/// <summary>
	/// Uses the same three-way decision as CanMoveSelection, but in the pending case it asks
	/// whether an edit session is open.
	/// </summary>
	internal bool CanSizeSelection
	{
		get {
			if (HasPendingNotifications)
				return EditController.IsSessionOpen();
			IShapeRange shapeRange = ShapeSelection;
			if (shapeRange != null)
				return ShapeRangeHelper.CanSizeShapes(shapeRange);
			return ShapeRangeHelper.CanSizeRange(SelectionModel, SelectionRange);
		}
	}
	internal bool CanCopySelection
	{
		get {
			if (HasPendingNotifications)
				return EditController.IsSessionLive();
			IShapeRange shapeRange = ShapeSelection;
			if (shapeRange != null)
				return ShapeRangeHelper.CanCopyShapes(shapeRange);
			return ShapeRangeHelper.CanCopyRange(SelectionModel, SelectionRange);
		}
	}
	/// <summary>
	/// Never true while notifications are pending or while shapes are selected; otherwise it
	/// applies the same range check as copying.
	/// </summary>
	internal bool CanPasteSelection
	{
		get {
			if (HasPendingNotifications)
				return false;
			if (ShapeSelection != null)
				return false;
			return ShapeRangeHelper.CanCopyRange(SelectionModel, SelectionRange);
		}
	}
	/// <summary>
	/// Read straight from the context on every access rather than from the snapshot, so it needs no
	/// Update.
	/// </summary>
	internal ICommandFactory SelectionModel
	{
		get { return Context.GetSheetView(); }
	}
	internal bool CanEditWorkbookAlt
	{
		get { Update(); return (IsWorkbookEditable && !HasPendingNotifications); }
	}
	/// <summary>
	/// Has no Update call of its own, but IsSelectionUnprotected refreshes the snapshot before it
	/// is used.
	/// </summary>
	internal bool CanAccessSelectionCells
	{
		get { return (IsSelectionUnprotected && !HasPendingNotifications); }
	}
	internal bool CanGroupSingleArea
	{
		get { Update(); return (CanAccessSelectionCells && HasSingleArea); }
	}
	internal bool CanInsertAutoFilter
	{
		get { Update(); return (CanAccessSelectionCells && !HasAutoFilter); }
	}
	internal bool CanRemoveAutoFilter
	{
		get { Update(); return (HasAutoFilter && !_hasProtectContents && !HasPendingNotifications); }
	}
	internal bool CanReapplyAutoFilter
	{
		get { Update(); return (CanAccessSelectionCells && HasAutoFilter); }
	}
	internal bool CanClearFilter
	{
		get { Update(); return (CanAccessSelectionCells && HasFilterApplied); }
	}
	internal bool CanAccessSelection
	{
		get { Update(); return CanAccessSelectionCells; }
	}
	internal bool CanUseSelectionRange
	{
		get { Update(); return (HasSelectionRange && !HasPendingNotifications); }
	}
	internal bool IsSelectionAccessible
	{
		get { Update(); return CanAccessSelectionCells; }
	}
	/// <summary>
	/// Update sets _isEntireColumnsOrRows only when the selection is both entire columns and entire
	/// rows, so a selection of whole rows alone still passes this check.
	/// </summary>
	internal bool CanEditNonEntireSheet
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireColumnsOrRows && !HasPendingNotifications); }
	}
	/// <summary>
	/// Unlike CanEditRowsOnly, this also fails while any filter column is on.
	/// </summary>
	internal bool CanEditNonEntireRows
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireRows && !HasPendingNotifications && !HasFilterApplied); }
	}
	internal bool CanEditNonEntireColumns
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireColumns && !HasPendingNotifications && !HasFilterApplied); }
	}
	internal bool CanEditRowsOnly
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireRows && !HasPendingNotifications); }
	}
	internal bool CanEditColumnsOnly
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireColumns && !HasPendingNotifications); }
	}
	internal bool CanProtectStructure
	{
		get { Update(); return (IsWorkbookEditable && !HasPendingNotifications); }
	}
	internal bool AreDrawingObjectsVisible
	{
		get { Update(); return (_displayDrawingObjects != DisplayDrawingObjects.Hide); }
	}
	internal bool CanCopySelectionRange
	{
		get { Update(); return (HasSelectionRange && !HasPendingNotifications); }
	}
	internal bool CanUseShapeSelection
	{
		get { Update(); return (HasShapeSelection && !HasPendingNotifications); }
	}
	internal ISheet HiddenSheet
	{
		get { Update(); return _firstHiddenSheet; }
	}
	internal bool CanEditChartSheet
	{
		get { Update(); return (CanEditChart && !HasPendingNotifications); }
	}
	internal bool CanEditWorksheetCells
	{
		get { Update(); return (HasActiveWorksheet && !_hasProtectContents && !HasPendingNotifications); }
	}
	internal bool CanEditSelectionContents
	{
		get { Update(); return (IsSelectionUnprotected && !HasPendingNotifications); }
	}
	/// <summary>
	/// Works the other way from most properties here: it requires notifications to be pending and
	/// then asks the edit controller whether the cell is editable.
	/// </summary>
	internal bool CanRunSelectionTask
	{
		get { return (HasPendingNotifications && HasSelectionRange && EditController.IsCellEditable()); }
	}
	internal bool CanEditShapesCharts
	{
		get { Update(); return (CanEditShapes && !HasPendingNotifications); }
	}
	internal bool CanRunShapeTask
	{
		get { return (HasPendingNotifications && HasShapeSelection && EditController.IsCellEditable()); }
	}
	internal bool CanUseWindowInfo
	{
		get { Update(); return (HasWindowInfo && !HasPendingNotifications); }
	}
	internal bool IsNotFrozen
	{
		get { Update(); return !_freezePanes; }
	}
	internal bool CanUseWorksheetSelection
	{
		get { Update(); return (HasActiveWorksheet && !HasPendingNotifications); }
	}
	/// <summary>
	/// The two flags are equal when the selection is neither whole columns nor whole rows, or is
	/// both, and then the text gets an ellipsis. For example, a block A1:B2 yields "&amp;Group...",
	/// while entire rows 1:3 yield "&amp;Group".
	/// </summary>
	internal string GroupCommandText
	{
		get { return (IsEntireColumnsSelected == IsEntireRowsSelected ? "&Group..." : "&Group"); }
	}
	internal string UngroupCommandText
	{
		get { return (IsEntireColumnsSelected == IsEntireRowsSelected ? "&Ungroup..." : "&Ungroup"); }
	}
	internal bool HasActiveCellRange
	{
		get { Update(); return (ActiveCellRange != null); }
	}
	internal bool HasActiveComment
	{
		get { Update(); return (ActiveCellComment != null); }
	}
	internal bool HasActiveChart
	{
		get { Update(); return (ActiveChart != null); }
	}
	internal bool HasActiveChartSheet
	{
		get { Update(); return (ActiveChartSheet != null); }
	}
	internal bool HasMergedCells
	{
		get { Update(); return (_hasPartialMerge || _hasFullMerge); }
	}
	internal bool HasPartialMerge
	{
		get { Update(); return _hasPartialMerge; }
	}
	internal bool HasFullMerge
	{
		get { Update(); return _hasFullMerge; }
	}
	internal bool HasSelectionRange
	{
		get { Update(); return (SelectionRange != null); }
	}
	internal bool IsSelectionUnprotected
	{
		get { Update(); return (HasSelectionRange && !_hasProtectContents); }
	}
	internal bool HasShapeSelection
	{
		get { Update(); return (ShapeSelection != null); }
	}
	internal bool HasActiveWorksheet
	{
		get { Update(); return (Worksheet != null); }
	}
	internal bool CanEditWorkbookSafe
	{
		get { Update(); return (IsWorkbookEditable && !HasPendingNotifications); }
	}
	internal bool CanEditPartialSheet
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireColumnsOrRows && !HasPendingNotifications); }
	}
	internal bool CanEditColumnsUnfiltered
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireColumns && !HasPendingNotifications && !HasFilterApplied); }
	}
	internal bool CanEditRowsUnfiltered
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireRows && !HasPendingNotifications && !HasFilterApplied); }
	}
	internal bool CanEditRowsAnyFilter
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireRows && !HasPendingNotifications); }
	}
	internal bool CanEditColumnsAnyFilter
	{
		get { Update(); return (IsSelectionUnprotected && !_isEntireColumns && !HasPendingNotifications); }
	}
	/// <summary>
	/// Needs an active cell whose Row or Column is above zero. The indexes are zero-based, so A1
	/// (row 0, column 0) gives false, while B1 or A2 gives true when nothing is pending.
	/// </summary>
	internal bool CanUseActiveCellPosition
	{
		get {
			Update();
			if (HasActiveCellRange && (_row > 0 || _column > 0))
				return !HasPendingNotifications;
			return false;
		}
	}
	/// <summary>
	/// True when neither lookup made by Update found anything for the active cell; also true with
	/// no active cell, since Update resets both flags to false.
	/// </summary>
	internal bool HasNoRangeLinks
	{
		get { Update(); return (!_hasRangeLink && !_hasCellLink); }
	}
	internal bool IsEntireColumnsSelected
	{
		get { Update(); return _isEntireColumns; }
	}
	internal bool IsEntireRowsSelected
	{
		get { Update(); return _isEntireRows; }
	}
	internal bool IsSheetProtected
	{
		get { Update(); return _hasProtectContents; }
	}
	internal bool HasSingleArea
	{
		get { Update(); return (_areaCount == 1); }
	}
	internal bool HasSingleShape
	{
		get { Update(); return (_shapeCount == 1); }
	}
	internal bool CanActOnWorksheet
	{
		get { Update(); return (HasActiveWorksheet && !HasPendingNotifications); }
	}
	internal bool CanUseWorkbook
	{
		get { Update(); return (HasWorkbook && !HasPendingNotifications); }
	}
	/// <summary>
	/// The full selected range, held in _rightClickRange; null whenever shapes are selected.
	/// </summary>
	internal IRange SelectionRange
	{
		get { Update(); return _rightClickRange; }
	}
	internal bool CanUseLinkedRange
	{
		get { Update(); return (!HasNoRangeLinks && !HasPendingNotifications); }
	}
	internal bool CanUnsplitPanes
	{
		get { Update(); return (!IsNotSplit && !HasPendingNotifications); }
	}
	internal bool CanChangeStructure
	{
		get { Update(); return (IsWorkbookEditable && !HasPendingNotifications); }
	}
	internal bool CanWriteSelection
	{
		get { Update(); return (IsSelectionUnprotected && !HasPendingNotifications); }
	}
	internal bool CanReadSelection
	{
		get { Update(); return (HasSelectionRange && !HasPendingNotifications); }
	}
	internal bool CanEditSelectionNonColumns
	{
		get { Update(); return (HasSelectionRange && !HasPendingNotifications && !_isEntireColumns); }
	}
	internal bool CanEditSelectionNonRows
	{
		get { Update(); return (HasSelectionRange && !HasPendingNotifications && !_isEntireRows); }
	}
	/// <summary>
	/// Flags computed from the shape selection, or ShapeFlags2.None when no shapes are selected.
	/// </summary>
	internal ShapeFlags2 GetSelectionKind
	{
		get { Update(); return _drawingTypeRange; }
	}
	internal IShapeRange ShapeSelection
	{
		get { Update(); return _shapeRange; }
	}
	internal ISheet ActiveSheet
	{
		get { Update(); return _sheet; }
	}
	internal bool CanReadWindowInfo
	{
		get { Update(); return (HasWindowInfo && !HasPendingNotifications); }
	}
	/// <summary>
	/// True when both split counts are zero, which also holds when there is no window info, because
	/// Update zeroes them.
	/// </summary>
	internal bool IsNotSplit
	{
		get { Update(); return (_splitColumns == 0 && _splitRows == 0); }
	}
	internal bool CanUnfreezePanes
	{
		get { Update(); return (!IsNotFrozen && !HasPendingNotifications); }
	}
	/// <summary>
	/// Needs at least one sheet whose Visible is Hidden; Update keeps only the first such sheet.
	/// </summary>
	internal bool CanEditHiddenSheet
	{
		get { Update(); return (_firstHiddenSheet != null && !HasPendingNotifications && IsWorkbookEditable); }
	}
	internal IWorkbook Workbook
	{
		get { Update(); return _workbook; }
	}
	/// <summary>
	/// Null when no workbook is active, so callers need not check before reading colors.
	/// </summary>
	internal IColors WorkbookColors
	{
		get { return (HasWorkbook ? Workbook.Colors : null); }
	}
	internal IWorksheet Worksheet
	{
		get { Update(); return _worksheet; }
	}
	internal IWorksheetWindowInfo WindowInfo
	{
		get { Update(); return _worksheetWindowInfo; }
	}
	internal bool CanUseActiveWorksheet
	{
		get { Update(); return (HasActiveWorksheet && !HasPendingNotifications); }
	}
	/// <summary>
	/// Only sets the flag; the lock and the re-read happen on the next property access, so several
	/// MarkDirty calls in a row cost a single Update.
	/// </summary>
	internal void MarkDirty()
	{
		_dirty = true;
	}
	/// <summary>
	/// Selection printing needs a worksheet, while Sheet and Workbook also accept an active chart
	/// sheet. Any other PrintWhat value, or any pending notification, gives false.
	/// </summary>
	internal bool CanPrint(PrintWhat printWhat)
	{
		if (!HasPendingNotifications)
		{
			switch (printWhat)
			{
				case PrintWhat.Selection:
					return HasActiveWorksheet;
				case PrintWhat.Sheet:
				case PrintWhat.Workbook:
					return HasActiveWorksheet || HasActiveChartSheet;
			}
		}
		return false;
	}
	/// <summary>
	/// Fetched from the context on each access, not cached.
	/// </summary>
	private CellEditController EditController
	{
		get { return Context.GetNotifier(); }
	}
	/// <summary>
	/// A chart can be edited when one is active and either the worksheet's contents are unprotected
	/// or _hasChart is false.
	/// </summary>
	private bool CanEditChart
	{
		get { Update(); return (HasActiveChart && (!_hasProtectContents || !_hasChart)); }
	}
	private bool CanEditShapes
	{
		get { Update(); return (HasShapeSelection && (!_hasProtectContents || !_hasChart)); }
	}
	private bool HasActiveSheet
	{
		get { Update(); return (ActiveSheet != null); }
	}
	private bool HasWorkbook
	{
		get { Update(); return (Workbook != null); }
	}
	private bool HasWindowInfo
	{
		get { Update(); return (WindowInfo != null); }
	}
	/// <summary>
	/// Neither cached nor tied to Update, so it reflects the context at the moment of the call, and
	/// every check that includes it can change without MarkDirty.
	/// </summary>
	private bool HasPendingNotifications
	{
		get { return Context.HasPendingNotifications(); }
	}
	private WorkbookSetContext Context
	{
		get { return _commandEngine; }
	}
	private bool IsWorkbookEditable
	{
		get { Update(); return (HasWorkbook && !_workbookStructureIsProtected); }
	}
	/// <summary>
	/// Rebuilds the whole snapshot when dirty. The flag is cleared first, so the getters that run
	/// during the rebuild don't start another refresh. All reads happen between AcquireLock and
	/// ReleaseLock5, and the finally block releases the lock even when a read throws or the early
	/// return below is taken.
	/// </summary>
	private void Update()
	{
		if (_dirty)
		{
			_dirty = false;
			Context.AcquireLock();
			try
			{
				// With no active window state, every object reference is cleared, and the later
				// blocks derive their flags from those nulls.
				IApplicationWindow workbookSelection = Context.ActiveWorkbookState();
				if (workbookSelection != null)
				{
					_workbook = workbookSelection.GetCurrentWorkbook();
					_sheet = workbookSelection.GetCurrentSheet();
					_worksheet = workbookSelection.GetCurrentWorksheet();
					_chartSheet = workbookSelection.GetChartSheet();
					_worksheetWindowInfo = workbookSelection.GetCurrentWorksheetWindowInfo();
					_shapeRange = workbookSelection.GetCurrentShapeSelection();
					
					// A shape selection and a cell selection exclude each other here: when shapes
					// are selected, both range fields are nulled, which makes SelectionRange and
					// ActiveCellRange null.
					if (_shapeRange == null)
					{
						_rightClickRange = workbookSelection.GetCurrentSelection();
						_selection = workbookSelection.GetCurrentCell();
					}
					else
					{
						_rightClickRange = null;
						_selection = null;
					}
				}
				else
				{
					_workbook = null;
					_worksheet = null;
					_worksheetWindowInfo = null;
					_sheet = null;
					_chartSheet = null;
					_chart = null;
					_shapeRange = null;
					_rightClickRange = null;
					_selection = null;
				}

				// Facts about the active cell are reset to defaults when there is none, so values
				// from an earlier snapshot never carry over.
				if (_selection != null)
				{
					_row = _selection.Row;
					_column = _selection.Column;
					_comment = _selection.Comment;
					_hasRangeLink = (RangeHelper.FindHorizontalPageBreak(_selection) != null);
					_hasCellLink = (RangeHelper.FindVerticalPageBreak(_selection) != null);
				}
				else
				{
					_row = 0;
					_column = 0;
					_comment = null;
					_hasRangeLink = false;
					_hasCellLink = false;
				}

				// Sheets are scanned in index order and the scan stops at the first with Visible
				// equal to Hidden. For example, with sheets Visible, Hidden, Hidden, only index 1
				// is kept. Without a workbook, drawing objects count as hidden, so
				// AreDrawingObjectsVisible is false.
				if (_workbook != null)
				{
					_workbookStructureIsProtected = _workbook.ProtectStructure;
					_displayDrawingObjects = _workbook.DisplayDrawingObjects;
					ISheets sheets = _workbook.Sheets;
					_workbookSheetCount = sheets.Count;
					_firstHiddenSheet = null;
					for (int sheetIndex = 0; sheetIndex < _workbookSheetCount; sheetIndex++)
					{
						ISheet sheet = sheets[sheetIndex];
						if (sheet.Visible == SheetVisibility.Hidden)
						{
							_firstHiddenSheet = sheet;
							break;
						}
					}
				}
				else
				{
					_displayDrawingObjects = DisplayDrawingObjects.Hide;
					_workbookSheetCount = 0;
					_workbookStructureIsProtected = false;
					_firstHiddenSheet = null;
				}

				// Without an active sheet, the type falls back to VisualBasicModule.
				if (_sheet != null)
					_sheetType = _sheet.Type;
				else
					_sheetType = SheetType.VisualBasicModule;

				// A chart sheet supplies the chart; otherwise _chart is cleared here and may be
				// set again below from a selected chart shape.
				if (_chartSheet != null)
				{
					_chart = _chartSheet.Chart;
					_hasChart = false;
				}
				else
					_chart = null;

				// _hasAutoFilterValue starts false and becomes true at the first filter column
				// with On set. For example, three columns with only the third on give true after
				// three checks; with no auto filter it stays false.
				if (_worksheet != null)
				{
					_autoFilter = _worksheet.AutoFilter;
					_hasAutoFilterValue = false;
					if (_autoFilter != null)
					{
						IFilters filters = _autoFilter.Filters;
						int filterCount = filters.Count;
						for (int filterIndex = 0; filterIndex < filterCount; filterIndex++)
						{
							if (filters[filterIndex].On)
							{
								_hasAutoFilterValue = true;
								break;
							}
						}
					}
					_hasProtectContents = _worksheet.ProtectContents;
				}
				else
				{
					_autoFilter = null;
					_hasAutoFilterValue = false;
					_hasProtectContents = false;
				}

				// Without window info, panes count as neither frozen nor split.
				if (_worksheetWindowInfo != null)
				{
					_freezePanes = _worksheetWindowInfo.FreezePanes;
					_splitColumns = _worksheetWindowInfo.SplitColumns;
					_splitRows = _worksheetWindowInfo.SplitRows;
				}
				else
				{
					_splitColumns = _splitRows = 0;
					_freezePanes = false;
				}

				// _isEntireColumnsOrRows is the conjunction of both flags, true only when the
				// range is entire columns and entire rows at once. The merge flags come from
				// casting the range to Worksheet2.CellArea.
				if (_rightClickRange != null)
				{
					_areaCount = _rightClickRange.AreaCount;
					_isEntireColumns = _rightClickRange.IsEntireColumns;
					_isEntireRows = _rightClickRange.IsEntireRows;
					_isEntireColumnsOrRows = _isEntireColumns && _isEntireRows;
					((Worksheet2.CellArea)_rightClickRange).GetShapeFlags(out _hasFullMerge, out _hasPartialMerge);
				}
				else
				{
					_areaCount = 0;
					_isEntireRows = _isEntireColumns = false;
					_isEntireColumnsOrRows = false;
					_hasFullMerge = _hasPartialMerge = false;
				}

				// When exactly one shape is selected and it holds a chart with a selected element,
				// that chart becomes _chart, replacing any chart-sheet chart, and the method
				// returns early; the finally block still releases the lock.
				if (_shapeRange != null)
				{
					_shapeCount = _shapeRange.Count;
					_hasChart = false;
					_drawingTypeRange = ShapeHelpers2.GetShapeRangeFlags(_shapeRange);
					if (_shapeCount == 1 && _shapeRange[0].HasChart)
					{
						ChartAdapter chartAdapter = (ChartAdapter)_shapeRange[0].Chart;
						if (chartAdapter.GetSelection().HasElement())
						{
							_chart = chartAdapter;
							return;
						}
					}
				}
				else
				{
					_shapeCount = 0;
					_hasChart = false;
					_drawingTypeRange = ShapeFlags2.None;
				}
			}
			finally
			{
				Context.ReleaseLock5();
			}
		}
	}
	/// <summary>
	/// Marked Conditional("DEBUG"), so calls to this overload and the ones below are omitted unless
	/// DEBUG is defined; each body takes and releases the context lock.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(IWorkbook expectedWorkbook)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(IWorksheet expectedWorksheet)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(IWorksheetWindowInfo expectedWorksheetWindowInfo)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(ISheet expectedSheet)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(IRange expectedRange)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(SpreadsheetGear.Charts.IChart expectedChart)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	[System.Diagnostics.Conditional("DEBUG")]
	void AssertCorrect(IShapeRange expectedShape)
	{
		Context.AcquireLock();
		try
		{
		}
		finally
		{
			Context.ReleaseLock5();
		}
	}
	/// <summary>
	/// Context used for locking, notifications, the sheet view, the edit controller and the active
	/// workbook state; fixed at construction.
	/// </summary>
	readonly WorkbookSetContext _commandEngine;
	IWorkbook _workbook;
	IWorksheet _worksheet;
	ISheet _sheet;
	IChartSheet _chartSheet;
	IWorksheetWindowInfo _worksheetWindowInfo;
	IShapeRange _shapeRange;
	/// <summary>
	/// _rightClickRange holds the whole selected range, while _selection holds only the active
	/// cell.
	/// </summary>
	IRange _rightClickRange;
	IRange _selection;
	IAutoFilter _autoFilter;
	IComment _comment;
	SpreadsheetGear.Charts.IChart _chart;
	DisplayDrawingObjects _displayDrawingObjects;
	ShapeFlags2 _drawingTypeRange;
	SheetType _sheetType;
	int _areaCount;
	int _workbookSheetCount;
	int _row;
	int _column;
	int _splitColumns;
	int _splitRows;
	int _shapeCount;
	bool _isEntireColumns;
	bool _isEntireRows;
	bool _isEntireColumnsOrRows;
	bool _hasPartialMerge;
	bool _hasFullMerge;
	bool _hasAutoFilterValue;
	bool _hasRangeLink;
	bool _hasCellLink;
	/// <summary>
	/// Set by the constructor and MarkDirty, cleared at the start of Update.
	/// </summary>
	bool _dirty;
	bool _hasProtectContents;
	bool _workbookStructureIsProtected;
	bool _freezePanes;
	bool _hasChart;
	ISheet _firstHiddenSheet;
}

/// <summary>
/// Base for commands that act on one workbook, which is handed to Command's constructor. Each
/// nested command stores its arguments and does its work in Execute, and UndoSupport declares how
/// the command takes part in undo.
/// </summary>
abstract class WorkbookCommand : Command
{
	internal WorkbookCommand(IWorkbook workbook)
		: base(workbook)
	{
	}

	internal class AddDefinedNameCommand : WorkbookCommand
	{
		private readonly INames _names;
		private readonly IRange _range;

		private IName _definedName;

		internal AddDefinedNameCommand(IWorkbook workbook, INames names, IRange range)
			: base(workbook)
		{
			_names = names;
			_range = range;
		}

		public override string DisplayText { get { return "Add Defined Name"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.None; } }

		/// <summary>
		/// A range gives a reference to its absolute address, and without a range the name refers
		/// to a text constant. The second argument to CreateUniqueName is true when the target
		/// collection isn't the workbook's own Names.
		/// </summary>
		protected override bool Execute()
		{
			string refersTo;
			if (_range != null)
				refersTo = "=" + RangeHelper.GetA1AddressAbsolute(_range);
			else
				refersTo = "=\"name\"";
			string name = RangeHelper.CreateUniqueName(_names, _names == Workbook.Names ? false : true);
			_definedName = _names.Add(name, refersTo);
			return true;
		}
	}

	internal class AddWorksheetCommand : WorkbookCommand
	{
		private ISheet _beforeSheet;

		private IWorksheet _worksheet;

		internal AddWorksheetCommand(IWorkbook workbook, ISheet beforeSheet)
			: base(workbook)
		{
			_beforeSheet = beforeSheet;
		}

		public override string DisplayText { get { return "Add Worksheet"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.Ignore; } }

		protected override bool Execute()
		{
			// Inserts before the given sheet when one was supplied, otherwise appends with Add;
			// the new worksheet is kept in _worksheet.
			_worksheet = (_beforeSheet != null ? Workbook.Worksheets.AddBefore(_beforeSheet) : Workbook.Worksheets.Add());
			return true;
		}
	}

	internal class CloseWorkbookCommand : WorkbookCommand
	{
		internal CloseWorkbookCommand(IWorkbook workbook)
			: base(workbook)
		{
		}

		public override string DisplayText { get { return "Close Workbook"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.None; } }

		/// <summary>
		/// Success is judged afterwards by whether the workbook set still contains the workbook, so
		/// a close that leaves it open reports false.
		/// </summary>
		protected override bool Execute()
		{
			Workbook.Close();
			return !WorkbookSet.Workbooks.Contains(Workbook);
		}
	}

	internal class DeleteDefinedNameCommand : WorkbookCommand
	{
		private readonly IName _definedName;

		internal DeleteDefinedNameCommand(IWorkbook workbook, IName definedName)
			: base(workbook)
		{
			_definedName = definedName;
		}

		public override string DisplayText { get { return "Delete Defined Name"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.None; } }

		protected override bool Execute()
		{
			_definedName.Delete();
			return true;
		}
	}

	internal class PrecisionAsDisplayedCommand : WorkbookCommand
	{
		private bool _precisionAsDisplayed;

		internal PrecisionAsDisplayedCommand(IWorkbook workbook, bool precisionAsDisplayed)
			: base(workbook)
		{
			_precisionAsDisplayed = precisionAsDisplayed;
		}

		public override string DisplayText { get { return "Precision As Displayed"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.Ignore; } }

		/// <summary>
		/// Confirmation is asked only when turning the setting on while it is off. Turning it off,
		/// or setting it on when already on, writes the value directly. Any answer other than
		/// ShapeKind.Button cancels and leaves the setting unchanged.
		/// </summary>
		protected override bool Execute()
		{
			if (_precisionAsDisplayed)
				if (!Workbook.PrecisionAsDisplayed)
					if (ShowConfirmationWithEvent("Precision as displayed will cause data to permanently lose accuracy.", ResolveMode.Exact) != ShapeKind.Button)
						return false;
			Workbook.PrecisionAsDisplayed = _precisionAsDisplayed;
			return true;
		}
	}

	internal class ProtectWorkbookCommand : WorkbookCommand
	{
		private bool _protect;
		private bool _protectWindows;

		internal ProtectWorkbookCommand(IWorkbook workbook, bool protect, bool protectWindows)
			: base(workbook)
		{
			_protect = protect;
			_protectWindows = protectWindows;
		}

		public override string DisplayText { get { return "Protect Workbook"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.None; } }

		/// <summary>
		/// Returns true without changes when the structure flag already matches the request.
		/// Protecting asks for an optional password, and a null password sets both flags directly
		/// instead of calling Protect. Unprotecting first tries to clear the flag without a
		/// password and prompts only if that throws.
		/// </summary>
		protected override bool Execute()
		{
			if (Workbook.ProtectStructure != _protect)
			{
				if (_protect)
				{
					string password;
					if (UIManager.PromptPassword(null, "&Password to unprotect workbook (optional):", true, out password) != ShapeKind.Button)
						return false;
					if (password != null)
						Workbook.Protect(password, _protect, _protectWindows);
					else
					{
						Workbook.ProtectStructure = _protect;
						Workbook.ProtectWindows = _protectWindows;
					}
				}
				else
				{
					string password;
					try
					{
						Workbook.ProtectStructure = false;
					}
					catch (Exception)
					{
						// The prompt checks entries through OnCheckPassword; any result other than
						// ShapeKind.Button returns false.
						if (UIManager.PromptPassword(new PasswordRequestHandler(OnCheckPassword), "&Password to unprotect workbook:", false, out password) != ShapeKind.Button)
							return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Tries Unprotect with the entered password and reports a rejection by setting e.Cancel
		/// when it throws.
		/// </summary>
		void OnCheckPassword(object sender, PasswordEventArgs e)
		{
			try
			{
				Workbook.Unprotect(e.ReadPassword());
			}
			catch (System.Exception)
			{
				e.Cancel = true;
			}
		}
	}

	internal class RenameDefinedNameCommand : WorkbookCommand
	{
		private readonly IName _definedName;
		private readonly string _newName;

		internal RenameDefinedNameCommand(IWorkbook workbook, IName definedName, string newName)
			: base(workbook)
		{
			_definedName = definedName;
			_newName = newName;
		}

		public override string DisplayText { get { return "Rename Defined Name"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.None; } }

		/// <summary>
		/// The new name is applied in a single assignment, and the command reports success whenever
		/// that doesn't throw.
		/// </summary>
		protected override bool Execute()
		{
			_definedName.Name = _newName;
			return true;
		}
	}

	internal class SaveWorkbookCommand : WorkbookCommand
	{
		private FileFormat _fileFormat;
		private string _filename;
		private bool _saveCopy;

		internal SaveWorkbookCommand(IWorkbook workbook, FileFormat fileFormat, string filename, bool saveCopy)
			: base(workbook)
		{
			_fileFormat = fileFormat;
			_filename = filename;
			_saveCopy = saveCopy;
		}

		public override string DisplayText { get { return "Save Workbook"; } }
		public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.None; } }

		/// <summary>
		/// A non-null filename means save-as. It throws when another open workbook, compared by
		/// reference, already has that name. Otherwise it either re-targets the workbook with
		/// SaveAs or, for a copy, writes the SaveToMemory bytes straight to the file without
		/// calling SaveAs. A null filename saves in place.
		/// </summary>
		protected override bool Execute()
		{
			if (ValidFilenameHasBeenGiven)
			{
				IWorkbook openWorkbook = RangeHelper.GetWorkbookByName(WorkbookSet.Workbooks, _filename);
				if (openWorkbook != null && !object.ReferenceEquals(openWorkbook, Workbook))
					throw new System.Exception("A workbook with the same filename is already opened.  You must choose a different filename in order to save.");
				if (!_saveCopy)
					Workbook.SaveAs(_filename, _fileFormat);
				else
					System.IO.File.WriteAllBytes(_filename, Workbook.SaveToMemory(_fileFormat));
			}
			else
				Workbook.Save();
			return true;
		}

		/// <summary>
		/// Checks only for null, so an empty string counts as a given filename.
		/// </summary>
		bool ValidFilenameHasBeenGiven { get { return _filename != null; } }
	}
}
