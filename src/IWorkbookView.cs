using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// One view onto a workbook inside an application window.
/// </summary>
internal interface IWorkbookView
{
    IRange GetActiveCell();
    ISheet GetActiveSheet();
    IWorkbook GetActiveWorkbook();
    IWorksheet GetActiveWorksheet();
    IRange GetRangeSelection();
    IShapeRange GetShapeSelection();
    string Text { get; set; }
    bool IsActive();
    IApplicationWindow GetWindow();
    void Activate();
    void Close();
    void Dispose();
}
