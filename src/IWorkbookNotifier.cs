/*
 * Receives notifications about a workbook set: calculation state, selection, cells, ranges,
 * headers, shapes, charts, sheets, edit mode and operations, workbooks and their windows. Most
 * callbacks carry the object that changed along with a kind value that names the change.
 * SetSuspended takes one flag that switches the receiver's suspended state.
 */
using SpreadsheetGear;

internal interface IWorkbookNotifier
{
    WindowInfo GetWindowInfo();
    void SetSuspended(bool value);
    void OnCalculationStateChanged(CalculationState state);
    void OnChartChanged(SpreadsheetGear.Charts.IChart chart, CellEventKind kind);
    void OnSelectionChanged();
    void OnRangeChanged(IRange range, CalcRequest request);
    void OnShapesChanged(IWorksheetShapes shapes, ObjectChangeKind kind);
    void OnEditModeChanged(bool editing);
    void OnActiveCellChanged(IWorksheet worksheet, int row, int column);
    void OnSheetChanged(ISheet sheet, SheetChangeKind kind);
    /// <summary>
    /// first and last are indexes of rows or of columns, and the rows flag chooses which.
    /// </summary>
    void OnHeadersChanged(IWorksheet worksheet, int first, int last, bool rows);
    /// <summary>
    /// The two row and column pairs bound one block of cells, and formatOnly marks a change limited
    /// to formats.
    /// </summary>
    void OnCellsChanged(IWorksheet worksheet, int row1, int column1, int row2, int column2, bool formatOnly);
    void OnWorkbookStateChanged(IWorkbook workbook, WorkbookEmptyKind kind);
    void OnEditOperation(IWorkbook workbook, EditOperation operation);
    void OnWorkbookOpened(IWorkbook workbook);
    /// <summary>
    /// cancel is passed by reference, so a value the receiver assigns reaches the caller.
    /// </summary>
    void OnWorkbookClosing(IWorkbook workbook, ref bool cancel);
    void OnWorkbookClosed(IWorkbook workbook);
    void OnWorkbookActivated(IWorkbook workbook);
    void OnWorkbookSetChanged(WorkbookSetChangeKind kind);
    void OnWorkbookWindowChanged(IWorkbookWindowInfo windowInfo, WorkbookEventKind kind);
    void OnWorksheetWindowChanged(IWorksheetWindowInfo windowInfo, ActivateKind kind);
}
