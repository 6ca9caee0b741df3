/*
 * A workbook view that exposes its active workbook, sheet, worksheet, cell, range and shape
 * selection, and the application window behind it. The view can be activated and closed.
 */
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal interface IWorkbookView
{
    IRange ExposeActiveRange();
    ISheet ExposeActiveSheet();
    IWorkbook ExposeActiveWorkbook();
    IWorksheet ExposeActiveWorksheet();
    IRange ExposeRangeSelection();
    IShapeRange ExposeShapeSelection();
    bool IsClosed();
    IApplicationWindow ExposeView();
    void Activate();
    void Close();
}
