using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// A workbook window that exposes its active workbook, sheet, cell and selection and hosts views.
/// </summary>
internal interface IWorkbookForm : ISynchronizedInvoke
{
    IRange ActiveCell { get; }
    ISheet ActiveSheet { get; }
    SelectionState GetSelectionState();
    IWorkbookView GetActiveView();
    IWorkbook ActiveWorkbook { get; }
    IApplicationWindow GetApplicationWindow();
    IWorkbookSet ActiveWorkbookSet { get; }
    IWorksheet ActiveWorksheet { get; }
    Pattern2 GetPattern();
    void SetPattern(Pattern2 value);
    IShapeHost GetShapeHost();
    IRange RangeSelection { get; }
    SpreadsheetGear.Shapes.IShapeRange ShapeSelection { get; }
    WorkbookSetContext GetWorkbookSetContext();
    Gap GetGap();
    void SetGap(Gap value);
    /// <summary>
    /// Attaches the form to the given application window.
    /// </summary>
    void Attach(IApplicationWindow dialogForm);
    void UpdateTitle();
    void UpdateMenus();
    /// <summary>
    /// Drops a file that could not be opened because it is missing from the form's list of
    /// recent files.
    /// </summary>
    void RemoveRecentFile(string fileName);
    void Close();
    List<IWorkbookView> GetViews();
    void RefreshViews();
    void SetShape(Shape2 value);
    void UpdateStatus();
    void SetStatusText(string value);
    void SetTitle(string value);
    void Refresh();
    void SetBounds(int x, int y, int width, int height);
    void Show();
    void Unprotect(string password);
    void OnHostChanged(object sender, HostEventArgs e);
    /// <summary>
    /// Paired with EndUpdate to batch changes.
    /// </summary>
    void BeginUpdate();
    void EndUpdate();
}
