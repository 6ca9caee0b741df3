using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// A host event of a workbook set (WorkbookSetContext.ProcessEvent): its kind and the objects the
/// kind concerns. Each kind fills only the values it needs; the rest stay null or zero.
/// </summary>
internal class HostEventArgs : System.EventArgs
{
	/// <summary>
	/// The kind decides which of the fields below carry meaning. Unset reference fields stay null
	/// and unset enum fields stay at their zero value.
	/// </summary>
	private EventKind kind;
	private CalculationState calculationState;
	private IChart chart;
	private CellEventKind chartChange;
	private CellRange cells;
	private IRange range;
	/// <summary>
	/// Read and written only through GetCalcRequest and SetCalcRequest.
	/// </summary>
	private CalcRequest rangeChange;
	private IWorksheetShapes shapes;
	/// <summary>
	/// Read and written only through GetObjectChangeKind and SetObjectChangeKind.
	/// </summary>
	private ObjectChangeKind shapesChange;
	private ISheet sheet;
	private SheetChangeKind sheetChange;
	private IWorksheetWindowInfo worksheetWindowInfo;
	private ActivateKind activateKind;
	private IWorkbook workbook;
	private EditOperation editOperation;
	private IWorkbookWindowInfo workbookWindowInfo;
	/// <summary>
	/// Read and written only through GetWorkbookEventKind and SetWorkbookEventKind.
	/// </summary>
	private WorkbookEventKind workbookWindowChange;
	private IWorkbookSet workbookSet;
	private WorkbookSetChangeKind workbookSetChange;
	private IApplicationWindow window;

	internal EventKind GetKind()
	{
		return kind;
	}

	/// <summary>
	/// Setting the kind clears no other field. An instance refilled for a new kind keeps any values
	/// left from the earlier one.
	/// </summary>
	internal void SetKind(EventKind value)
	{
		kind = value;
	}

	internal CalculationState GetCalculationState()
	{
		return calculationState;
	}

	internal void SetCalculationState(CalculationState value)
	{
		calculationState = value;
	}

	internal IChart GetChart()
	{
		return chart;
	}

	internal void SetChart(IChart value)
	{
		chart = value;
	}

	internal CellEventKind GetChartChange()
	{
		return chartChange;
	}

	internal void SetChartChange(CellEventKind value)
	{
		chartChange = value;
	}

	/// <summary>
	/// The changed rows (RowsChanged, columns 0) or cells (CellsChanged) of GetSheet.
	/// </summary>
	internal CellRange GetCells()
	{
		return cells;
	}

	internal void SetCells(CellRange value)
	{
		cells = value;
	}

	internal IRange GetRange()
	{
		return range;
	}

	internal void SetRange(IRange value)
	{
		range = value;
	}

	internal CalcRequest GetCalcRequest()
	{
		return rangeChange;
	}

	internal void SetCalcRequest(CalcRequest value)
	{
		rangeChange = value;
	}

	internal IWorksheetShapes GetShapes()
	{
		return shapes;
	}

	internal void SetShapes(IWorksheetShapes value)
	{
		shapes = value;
	}

	internal ObjectChangeKind GetObjectChangeKind()
	{
		return shapesChange;
	}

	internal void SetObjectChangeKind(ObjectChangeKind value)
	{
		shapesChange = value;
	}

	internal ISheet GetSheet()
	{
		return sheet;
	}

	internal void SetSheet(ISheet value)
	{
		sheet = value;
	}

	internal SheetChangeKind GetSheetChangeKind()
	{
		return sheetChange;
	}

	internal void SetSheetChangeKind(SheetChangeKind value)
	{
		sheetChange = value;
	}

	/// <summary>
	/// GetSheet as a worksheet; null for other sheets.
	/// </summary>
	internal IWorksheet GetWorksheet()
	{
		// This is also null when no sheet was set. The 'as' cast never throws.
		return sheet as IWorksheet;
	}

	internal IWorksheetWindowInfo GetWorksheetWindowInfo()
	{
		return worksheetWindowInfo;
	}

	internal void SetWorksheetWindowInfo(IWorksheetWindowInfo value)
	{
		worksheetWindowInfo = value;
	}

	internal ActivateKind GetActivateKind()
	{
		return activateKind;
	}

	internal void SetActivateKind(ActivateKind value)
	{
		activateKind = value;
	}

	internal IWorkbook GetWorkbook()
	{
		return workbook;
	}

	internal void SetWorkbook(IWorkbook value)
	{
		workbook = value;
	}

	internal EditOperation GetEditOperation()
	{
		return editOperation;
	}

	internal void SetEditOperation(EditOperation value)
	{
		editOperation = value;
	}

	internal IWorkbookWindowInfo GetWorkbookWindowInfo()
	{
		return workbookWindowInfo;
	}

	internal void SetWorkbookWindowInfo(IWorkbookWindowInfo value)
	{
		workbookWindowInfo = value;
	}

	internal WorkbookEventKind GetWorkbookEventKind()
	{
		return workbookWindowChange;
	}

	internal void SetWorkbookEventKind(WorkbookEventKind value)
	{
		workbookWindowChange = value;
	}

	internal IWorkbookSet GetWorkbookSet()
	{
		return workbookSet;
	}

	internal void SetWorkbookSet(IWorkbookSet value)
	{
		workbookSet = value;
	}

	internal WorkbookSetChangeKind GetWorkbookSetChangeKind()
	{
		return workbookSetChange;
	}

	internal void SetWorkbookSetChangeKind(WorkbookSetChangeKind value)
	{
		workbookSetChange = value;
	}

	/// <summary>
	/// The view that raised the event (IApplicationWindow.RaiseEvent); null for the workbook set's
	/// notices.
	/// </summary>
	internal IApplicationWindow GetWindow()
	{
		return window;
	}

	internal void SetWindow(IApplicationWindow value)
	{
		window = value;
	}
}
