/*
 * Answers enable-state and caption queries for editing commands, and carries out those commands on
 * the current selection of a workbook set. Nearly every query reads one flag from the command
 * manager's active SelectionState, which it reaches through the WorkbookSetContext given to the
 * constructor, so each result reflects the validator at the moment of the call. Actions either
 * build a Command and pass it to the command manager's Execute, or open a named explorer dialog
 * through the context. Shape insertions and other multi-step edits take the context's lock first
 * and release it in a finally block.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

internal class SelectionCommands
{
	/// <summary>
	/// The only state held here; every other member reaches it through GetEditor for the command
	/// manager, the lock, the notifier and the dialog entry points.
	/// </summary>
	private WorkbookSetContext context;

	internal SelectionCommands(WorkbookSetContext workbookSetContext)
	{
		this.context = workbookSetContext;
	}
	internal IRange GetRange()
	{
		return this.GetValidator().ActiveCellRange;
	}
	internal IComment GetComment()
	{
		return this.GetValidator().ActiveCellComment;
	}
	/// <summary>
	/// Every selection query comes through here and fetches ActiveValidator anew, so no selection
	/// data is cached in this object.
	/// </summary>
	internal SelectionState GetValidator()
	{
		return this.GetCommandManager().ActiveValidator;
	}
	internal IChart GetChart()
	{
		return this.GetValidator().ActiveChart;
	}
	internal IChartSheet GetChartSheet()
	{
		return this.GetValidator().ActiveChartSheet;
	}
	/// <summary>
	/// Clearing needs IsReadOnly to be false and either a selected range or a chart/shape
	/// selection.
	/// </summary>
	internal bool CanClearSelection()
	{
		return !this.IsReadOnly() && this.CanEditObjects();
	}
	internal bool CanFormat()
	{
		return this.IsCellSelection() && this.CanFlip();
	}
	internal CommandManager GetCommandManager()
	{
		return this.GetEditor().GetCommandManager();
	}
	/// <summary>
	/// The ampersand marks the menu access key. The split matches DeleteSelection: cell-style
	/// selections get the dialog caption with an ellipsis, whole columns get the column caption,
	/// and every remaining case gets the row caption.
	/// </summary>
	internal string GetDeleteCaption()
	{
		if (this.IsCellsSelection())
		{
			return "&Delete Cells...";
		}
		if (this.IsColumnSelection())
		{
			return "&Delete Columns";
		}
		return "&Delete Rows";
	}
	/// <summary>
	/// Tests the selection kinds in the same order as GetDeleteCaption, so the caption and the
	/// enabled state are chosen by the same branch; the last return covers rows and anything that
	/// is neither cells nor columns.
	/// </summary>
	internal bool CanDeleteSelection()
	{
		if (this.IsCellsSelection())
		{
			return this.GetValidator().CanEditNonEntireSheet;
		}
		if (this.IsColumnSelection())
		{
			return this.GetValidator().CanEditRowsOnly;
		}
		return this.GetValidator().CanEditColumnsOnly;
	}
	internal bool IsWritable()
	{
		return this.GetValidator().AreDrawingObjectsVisible;
	}
	internal bool CanDeleteCells()
	{
		return this.IsCellSelection() && this.CanUngroup() && this.IsWritable();
	}
	internal CellEditController GetCommandHost()
	{
		return this.GetEditor().GetNotifier();
	}
	/// <summary>
	/// Order decides the caption. HasFontOrShape wins first, then a chart/shape selection splits on
	/// HasActiveChart. For example, with HasShapeSelection true and HasActiveChart false the shape
	/// caption is returned, and with no chart/shape selection the cells caption is returned.
	/// </summary>
	internal string GetFormatCaption()
	{
		if (this.HasFontOrShape())
		{
			return "&Font...";
		}
		if (this.IsChartOrShapeSelected())
		{
			if (this.CanAlign())
			{
				return "Ch&art...";
			}
			return "Shap&e...";
		}
		else
		{
			return "C&ells...";
		}
	}
	/// <summary>
	/// While IsReadOnly reports pending notifications, only the HasFontOrShape case stays enabled;
	/// otherwise a cell or chart selection is required.
	/// </summary>
	internal bool CanFormatSelection()
	{
		if (!this.IsReadOnly())
		{
			return this.IsCellSelection() || this.IsChartSelection();
		}
		return this.HasFontOrShape();
	}
	internal bool HasFontOrShape()
	{
		return this.IsShapeSelection() || this.IsImageSelected();
	}
	internal bool IsRangeSelection()
	{
		return this.IsCellSelection();
	}
	internal bool IsCellSelection()
	{
		return this.GetValidator().CanEditSelectionContents;
	}
	internal bool IsShapeSelection()
	{
		return this.GetValidator().CanRunSelectionTask;
	}
	internal bool IsChartSelection()
	{
		return this.GetValidator().CanEditShapesCharts;
	}
	internal bool IsImageSelected()
	{
		return this.GetValidator().CanRunShapeTask;
	}
	internal bool CanGroup()
	{
		return this.GetValidator().HasActiveCellRange;
	}
	internal bool CanUngroup()
	{
		return this.GetValidator().HasActiveComment;
	}
	internal bool CanAlign()
	{
		return this.GetValidator().HasActiveChart;
	}
	internal bool CanRotate()
	{
		return this.GetValidator().HasActiveChartSheet;
	}
	internal bool CanFlip()
	{
		return this.GetValidator().HasMergedCells;
	}
	internal bool CanPasteShapes()
	{
		return this.GetValidator().HasPartialMerge;
	}
	internal bool CanDistribute()
	{
		return this.GetValidator().HasFullMerge;
	}
	internal bool IsRangeSelected()
	{
		return this.GetValidator().HasSelectionRange;
	}
	internal bool CanEditObjects()
	{
		return this.IsRangeSelected() || this.IsChartOrShapeSelected();
	}
	internal bool IsChartOrShapeSelected()
	{
		return this.GetValidator().HasShapeSelection;
	}
	internal bool HasCells()
	{
		return this.GetValidator().HasActiveWorksheet;
	}
	internal bool CanInsertAtSelection()
	{
		return this.CanDistribute() && this.IsWritable();
	}
	internal string GetInsertCaption()
	{
		if (this.IsCellsInsert())
		{
			return "&Insert Cells...";
		}
		if (this.IsColumnInsert())
		{
			return "&Insert Columns";
		}
		return "&Insert Rows";
	}
	internal bool CanInsert()
	{
		if (this.IsCellsInsert())
		{
			return this.GetValidator().CanEditPartialSheet;
		}
		if (this.IsColumnInsert())
		{
			return this.GetValidator().CanEditRowsAnyFilter;
		}
		return this.GetValidator().CanEditColumnsAnyFilter;
	}
	/// <summary>
	/// Differs from CanDeleteCells only in requiring that the active cell has no comment
	/// (CanUngroup false) rather than one.
	/// </summary>
	internal bool CanInsertShift()
	{
		return this.IsCellSelection() && !this.CanUngroup() && this.IsWritable();
	}
	internal bool CanEditHyperlink()
	{
		return !this.IsReadOnly() && this.CanEditObjects() && !this.GetValidator().IsSheetProtected && this.IsWritable();
	}
	/// <summary>
	/// The entire-column and entire-row flags must be equal, meaning both false for an ordinary
	/// block or both true, and no filter may be applied. Examples: columns true and rows false is a
	/// column selection; both false with a filter is a row selection; both true with a filter
	/// matches none of the three predicates, and DeleteSelection then does nothing.
	/// </summary>
	internal bool IsCellsSelection()
	{
		return this.GetValidator().IsEntireColumnsSelected == this.GetValidator().IsEntireRowsSelected && !this.GetValidator().HasFilterApplied;
	}
	internal bool IsColumnSelection()
	{
		return this.GetValidator().IsEntireColumnsSelected && !this.GetValidator().IsEntireRowsSelected;
	}
	internal bool IsRowSelection()
	{
		return (this.GetValidator().IsEntireRowsSelected || this.GetValidator().HasFilterApplied) && !this.GetValidator().IsEntireColumnsSelected;
	}
	/// <summary>
	/// Returns the editor's pending-notification state. While it is true, the checks that call it
	/// return false, except CanFormatSelection, which falls back to HasFontOrShape.
	/// </summary>
	internal bool IsReadOnly()
	{
		return this.GetEditor().HasPendingNotifications();
	}
	/// <summary>
	/// Same test as IsCellsSelection, and IsColumnInsert and IsRowInsert likewise match their
	/// selection counterparts.
	/// </summary>
	internal bool IsCellsInsert()
	{
		return this.GetValidator().IsEntireColumnsSelected == this.GetValidator().IsEntireRowsSelected && !this.GetValidator().HasFilterApplied;
	}
	internal bool IsColumnInsert()
	{
		return this.GetValidator().IsEntireColumnsSelected && !this.GetValidator().IsEntireRowsSelected;
	}
	internal bool IsRowInsert()
	{
		return (this.GetValidator().IsEntireRowsSelected || this.GetValidator().HasFilterApplied) && !this.GetValidator().IsEntireColumnsSelected;
	}
	/// <summary>
	/// Requires exactly one selected shape that is not a chart, because an active chart turns
	/// CanAlign true.
	/// </summary>
	internal bool CanShowFormat()
	{
		return !this.IsReadOnly() && this.IsChartOrShapeSelected() && this.GetValidator().HasSingleShape && !this.CanAlign();
	}
	internal bool CanEditText()
	{
		return !this.IsReadOnly() && (this.HasCells() || this.CanRotate());
	}
	internal IRange GetSelectedRange()
	{
		return this.GetValidator().SelectionRange;
	}
	internal ShapeFlags2 GetSelectionType()
	{
		return this.GetValidator().GetSelectionKind;
	}
	internal IShapeRange GetSelectedShapes()
	{
		return this.GetValidator().ShapeSelection;
	}
	/// <summary>
	/// Precondition: at least one shape is selected. The lock is released in finally even if the
	/// indexer throws.
	/// </summary>
	internal IShape GetFirstShape()
	{
		this.AcquireLock();
		IShape result;
		try
		{
			result = this.GetSelectedShapes()[0];
		}
		finally
		{
			this.ReleaseLock();
		}
		return result;
	}
	internal bool CanPaste()
	{
		return this.CanPasteShapes() && this.IsWritable();
	}
	internal WorkbookSetContext GetEditor()
	{
		return this.context;
	}
	internal IWorksheet GetWorksheet()
	{
		return this.GetValidator().Worksheet;
	}
	internal IWorksheetWindowInfo GetWindowInfo()
	{
		return this.GetValidator().WindowInfo;
	}
	/// <summary>
	/// A shape selection takes precedence over a range selection; the result is null when neither
	/// is present.
	/// </summary>
	internal IWorkbook GetWorkbook()
	{
		if (this.IsChartOrShapeSelected())
		{
			return this.GetSelectedShapes().Sheet.Workbook;
		}
		if (this.IsRangeSelected())
		{
			return this.GetSelectedRange().Worksheet.Workbook;
		}
		return null;
	}
	/// <summary>
	/// A chart/shape selection is cleared with a shape command; otherwise the command manager
	/// builds a clear command for the selected range.
	/// </summary>
	internal void ClearSelection()
	{
		Command command;
		if (this.IsChartOrShapeSelected())
		{
			command = new ShapeRangeCommand.ClearShapesCommand(this.GetSelectedShapes());
		}
		else
		{
			command = this.GetCommandManager().CreateCommandClear(this.GetSelectedRange());
		}
		this.ExecuteCommand(command);
	}
	/// <summary>
	/// Builds the range clear command directly instead of asking the command manager for it.
	/// </summary>
	internal void ClearFormats()
	{
		RangeCommands.ClearCommand command = new RangeCommands.ClearCommand(this.GetSelectedRange());
		this.ExecuteCommand(command);
	}
	/// <summary>
	/// Cell-style selections open the delete dialog. Whole-column or whole-row selections are
	/// deleted at once after widening the selection to EntireColumn or EntireRow. When none of the
	/// three predicates match, nothing happens.
	/// </summary>
	internal void DeleteSelection(object owner)
	{
		if (!this.IsCellsSelection())
		{
			if (this.IsColumnSelection())
			{
				// ReselectRange gets the selection as it was before the widening. If creation
				// yields null, ExecuteCommand still receives the null.
				CommandRange.Delete delete = (CommandRange.Delete)this.GetCommandManager().CreateCommandDelete(this.GetSelectedRange().EntireColumn);
				if (delete != null)
				{
					delete.ReselectRange = this.GetSelectedRange();
				}
				this.ExecuteCommand(delete);
			}
			else if (this.IsRowSelection())
			{
				CommandRange.Delete delete2 = (CommandRange.Delete)this.GetCommandManager().CreateCommandDelete(this.GetSelectedRange().EntireRow);
				if (delete2 != null)
				{
					delete2.ReselectRange = this.GetSelectedRange();
				}
				this.ExecuteCommand(delete2);
			}
		}
		else
		{
			this.OpenExplorer(owner, "DeleteCellsDialog");
		}
	}
	/// <summary>
	/// Under the lock, forces the active cell's comment to the shown state, selects its shape, and
	/// then starts editing through the command host. Precondition: the active cell has a comment.
	/// </summary>
	internal void SelectComment()
	{
		this.AcquireLock();
		try
		{
			IComment comment = this.GetComment();
			ShapeHelpers2.SetCommentPoppedUpState(comment, DrawingTypes.ShapeImpl.PopState.Shown);
			comment.Shape.Select(true);
			this.GetCommandHost().BeginEdit(DataType.Error);
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// Opens whichever explorer ShowFormat picks for the selection, with "Hyperlink" as the target.
	/// </summary>
	internal void InsertHyperlink(object owner)
	{
		this.ShowFormat(owner, "Hyperlink", null, false, false);
	}
	/// <summary>
	/// Mirrors DeleteSelection: the dialog for cell-style selections, and direct column or row
	/// insertion with ReselectRange set to the unwidened selection.
	/// </summary>
	internal void InsertSelection(object owner)
	{
		if (!this.IsCellsInsert())
		{
			if (this.IsColumnInsert())
			{
				CommandRange.Insert insert = (CommandRange.Insert)this.GetCommandManager().CreateCommandInsert(this.GetSelectedRange().EntireColumn);
				if (insert != null)
				{
					insert.ReselectRange = this.GetSelectedRange();
				}
				this.ExecuteCommand(insert);
			}
			else if (this.IsRowInsert())
			{
				CommandRange.Insert insert2 = (CommandRange.Insert)this.GetCommandManager().CreateCommandInsert(this.GetSelectedRange().EntireRow);
				if (insert2 != null)
				{
					insert2.ReselectRange = this.GetSelectedRange();
				}
				this.ExecuteCommand(insert2);
			}
		}
		else
		{
			this.OpenExplorer(owner, "InsertCellsDialog");
		}
	}
	/// <summary>
	/// Places a 72-by-72 point shape at GetInsertPosition with offset 5, runs the insert, and then
	/// selects the new shape.
	/// </summary>
	internal void AddAutoShape(AutoShapeType shapeType)
	{
		this.AcquireLock();
		try
		{
			double left;
			double top;
			this.GetInsertPosition(out left, out top, 5);
			double width = 72.0;
			double height = 72.0;
			InsertShapeCommand.InsertAutoShapeCommand command = new InsertShapeCommand.InsertAutoShapeCommand(this.GetWorksheet().Shapes, shapeType, left, top, width, height);
			this.ExecuteCommand(command);
			command.InsertedShape().Select(true);
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// Places a 360-by-216 clustered column chart inside a box that has the passed range's size but
	/// starts at the window's scroll origin, centring it when there is room and otherwise pinning
	/// it to the origin.
	/// </summary>
	internal void AddChart(IRange range)
	{
		this.AcquireLock();
		try
		{
			IWorksheetWindowInfo windowInfo = this.GetWindowInfo();
			IWorksheet worksheet = this.GetWorksheet();
			IRange rangeSelection = windowInfo.RangeSelection;
			int row = range.Row;
			int column = range.Column;
			// Last row and column are inclusive: a range starting at row 3 with 4 rows gives
			// lastRow 6.
			int lastRow = range.Row + range.RowCount - 1;
			int lastColumn = range.Column + range.ColumnCount - 1;
			double scrollLeft = windowInfo.ColumnToPoints(windowInfo.ScrollColumn);
			double scrollTop = windowInfo.RowToPoints(windowInfo.ScrollRow);
			// Width and height are differences of ColumnToPoints and RowToPoints between the last
			// and first index, laid out from scrollLeft and scrollTop rather than from the range's
			// own position.
			double rangeWidth = windowInfo.ColumnToPoints(lastColumn) - windowInfo.ColumnToPoints(column);
			double rangeHeight = windowInfo.RowToPoints(lastRow) - windowInfo.RowToPoints(row);
			double visibleRight = scrollLeft + rangeWidth;
			double visibleBottom = scrollTop + rangeHeight;
			double width = 360.0;
			double height = 216.0;
			// Example: rangeWidth 500 gives marginX max(10, 70) = 70, so right = scrollLeft + 430,
			// which is within scrollLeft + 500, and the chart stays centred. rangeWidth 200 gives
			// marginX 10 and right = scrollLeft + 370, which is past scrollLeft + 200.
			double marginX = Math.Max(10.0, (rangeWidth - width) / 2.0);
			double marginY = Math.Max(10.0, (rangeHeight - height) / 2.0);
			double left = scrollLeft + marginX;
			double top = scrollTop + marginY;
			double right = left + width;
			double bottom = top + height;
			// When the chart overflows the box on an axis, it starts at the scroll origin on that
			// axis instead of at the margin.
			if (right > visibleRight)
			{
				left = scrollLeft;
			}
			if (bottom > visibleBottom)
			{
				top = scrollTop;
			}
			// The chart's data comes from the window's RangeSelection; the range argument only
			// sizes the placement box. The chart is selected only if the command executed.
			InsertShapeCommand.InsertChartCommand command = new InsertShapeCommand.InsertChartCommand(worksheet.Shapes, rangeSelection, ChartType.ColumnClustered, left, top, width, height);
			if (this.ExecuteCommand(command))
			{
				command.ChartShape().Select(true);
			}
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// Inserts an empty note on the active cell. SelectComment runs afterwards, so it finds the
	/// comment just created and opens it for editing.
	/// </summary>
	internal void InsertNote()
	{
		RangeCommands.InsertNoteCommand command = new RangeCommands.InsertNoteCommand(this.GetRange(), "");
		this.ExecuteCommand(command);
		this.SelectComment();
	}
	/// <summary>
	/// Uses offset 3, and asks the dialog service for the width and height of this control type.
	/// </summary>
	internal void AddFormControl(FormControlType controlType)
	{
		this.AcquireLock();
		try
		{
			double left;
			double top;
			this.GetInsertPosition(out left, out top, 3);
			double width;
			double height;
			this.GetEditor().GetDialogService().GetControlSize(controlType, out width, out height);
			InsertShapeCommand.InsertFormControlCommand command = new InsertShapeCommand.InsertFormControlCommand(this.GetWorksheet().Shapes, controlType, left, top, width, height);
			this.ExecuteCommand(command);
			command.InsertedShape().Select(true);
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// Inserts a line shape from the insert point to a point 96 points right and 72 points down,
	/// then selects it.
	/// </summary>
	internal void AddPicture()
	{
		this.AcquireLock();
		try
		{
			double left;
			double top;
			this.GetInsertPosition(out left, out top, 5);
			double right = left + 96.0;
			double bottom = top + 72.0;
			InsertShapeCommand.InsertLineCommand command = new InsertShapeCommand.InsertLineCommand(this.GetWorksheet().Shapes, left, top, right, bottom);
			this.ExecuteCommand(command);
			command.InsertedShape().Select(true);
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// Inserts a picture from fileName at the insert point, passing no size. It selects the shape
	/// and returns true only when the command executed.
	/// </summary>
	internal bool AddTextLabel(string fileName)
	{
		this.AcquireLock();
		bool result;
		try
		{
			double left;
			double top;
			this.GetInsertPosition(out left, out top, 5);
			InsertShapeCommand.InsertPictureCommand command = new InsertShapeCommand.InsertPictureCommand(this.GetWorksheet().Shapes, fileName, left, top);
			bool executed = this.ExecuteCommand(command);
			if (executed)
			{
				command.InsertedShape().Select(true);
			}
			result = executed;
		}
		finally
		{
			this.ReleaseLock();
		}
		return result;
	}
	/// <summary>
	/// Inserts a 96-by-72 text box, selects it, and starts editing it through the command host.
	/// </summary>
	internal void AddSmartArt()
	{
		this.AcquireLock();
		try
		{
			double left;
			double top;
			this.GetInsertPosition(out left, out top, 5);
			double width = 96.0;
			double height = 72.0;
			InsertShapeCommand.InsertTextBoxCommand command = new InsertShapeCommand.InsertTextBoxCommand(this.GetWorksheet().Shapes, left, top, width, height);
			this.ExecuteCommand(command);
			command.InsertedShape().Select(true);
			this.GetCommandHost().BeginEdit(DataType.Error);
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// With a range selected, returns the active cell's top-left corner plus offset on both axes;
	/// for example, a cell at 48, 15 points with offset 5 gives 53, 20. Otherwise returns the
	/// minimum Left and Top over the selected shapes plus 10, ignoring offset. With no shapes, both
	/// values start at double.MaxValue, and adding 10 leaves them there.
	/// </summary>
	private void GetInsertPosition(out double left, out double top, int offset)
	{
		if (this.IsRangeSelected())
		{
			IWorksheetWindowInfo windowInfo = this.GetWindowInfo();
			IRange activeRange = this.GetRange();
			left = windowInfo.ColumnToPoints(activeRange.Column);
			top = windowInfo.RowToPoints(activeRange.Row);
			left = left + offset;
			top = top + offset;
			return;
		}
		IShapeRange shapes = this.GetSelectedShapes();
		left = double.MaxValue;
		top = double.MaxValue;
		for (int i = 0; i < shapes.Count; i++)
		{
			IShape shape = shapes[i];
			left = Math.Min(left, shape.Left);
			top = Math.Min(top, shape.Top);
		}
		left = left + 10.0;
		top = top + 10.0;
	}
	/// <summary>
	/// The cast requires the selected range to be a Worksheet2.CellArea; the shapes' locked state
	/// is set for that area under the lock.
	/// </summary>
	internal void SetLocked(bool locked)
	{
		this.AcquireLock();
		try
		{
			((Worksheet2.CellArea)this.GetSelectedRange()).SetShapesLocked(locked);
		}
		finally
		{
			this.ReleaseLock();
		}
	}
	/// <summary>
	/// GetFirstShape takes and releases the lock on its own, so the name command itself runs
	/// outside the lock.
	/// </summary>
	internal void SetName(string name)
	{
		ShapeCommands.SetNameCommand command = new ShapeCommands.SetNameCommand(this.GetFirstShape(), name);
		this.ExecuteCommand(command);
	}
	/// <summary>
	/// Within a chart/shape selection, IsImageSelected opens the Font target, an active chart opens
	/// the chart explorer, and any other shape opens the shape explorer. Without one,
	/// IsShapeSelection opens Font and otherwise the range explorer opens.
	/// </summary>
	internal void ShowFormatDialog(object owner)
	{
		if (this.IsChartOrShapeSelected())
		{
			if (this.IsImageSelected())
			{
				this.ShowFormat(owner, "Font", null, false, false);
				return;
			}
			if (this.CanAlign())
			{
				this.OpenExplorer(owner, "ChartExplorer");
				return;
			}
			this.OpenExplorer(owner, "ShapeExplorer");
			return;
		}
		else
		{
			if (this.IsShapeSelection())
			{
				this.ShowFormat(owner, "Font", null, false, false);
				return;
			}
			this.OpenExplorer(owner, "RangeExplorer");
			return;
		}
	}
	/// <summary>
	/// Routes to the chart, shape or range explorer using the same tests as ShowFormatDialog;
	/// target, page and both flags pass through unchanged.
	/// </summary>
	internal void ShowFormat(object owner, object target, string page, bool firstOption, bool secondOption)
	{
		if (this.IsChartOrShapeSelected())
		{
			if (this.CanAlign())
			{
				this.GetEditor().ShowChartExplorer(owner, target, page, firstOption, secondOption);
			}
			else
			{
				this.GetEditor().ShowShapeExplorer(owner, target, page, firstOption, secondOption);
			}
		}
		else
		{
			this.GetEditor().ShowRangeExplorer(owner, target, page, firstOption, secondOption);
		}
	}
	/// <summary>
	/// Uses the active chart's PageSetup when a chart is active, otherwise the worksheet's in the
	/// workbook explorer; the first flag is true in both cases.
	/// </summary>
	internal void ShowPageSetup(object owner)
	{
		if (this.CanAlign())
		{
			this.GetEditor().ShowChartExplorer(owner, this.GetChart().PageSetup, null, true, false);
		}
		else
		{
			this.GetEditor().ShowWorkbookExplorer(owner, this.GetWorksheet().PageSetup, null, true, false);
		}
	}
	/// <summary>
	/// Returns the manager's result; only AddChart and AddTextLabel act on it.
	/// </summary>
	private bool ExecuteCommand(Command command)
	{
		return this.GetCommandManager().Execute(command);
	}
	private void AcquireLock()
	{
		this.GetEditor().AcquireLock();
	}
	/// <summary>
	/// Pairs with AcquireLock, and every caller here releases in a finally block.
	/// </summary>
	private void ReleaseLock()
	{
		this.GetEditor().ReleaseLock5();
	}
	private IWindowBounds OpenExplorer(object owner, string name)
	{
		return this.GetEditor().ShowExplorer(owner, name);
	}
}
