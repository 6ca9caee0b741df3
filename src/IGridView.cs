using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// A grid view over a worksheet: scroll position, visible bounds, zoom and shape layout.
/// </summary>
internal interface IGridView
{
    bool ShowFormulas();
    bool ShowZeros();
    int GetScrollColumn();
    void SetScrollColumn(int value);
    int GetScrollRow();
    void SetScrollRow(int value);
    bool IsRowUnfrozen();
    /// <summary>
    /// First and last row and column bound the area the view shows.
    /// </summary>
    int GetLastColumn();
    int GetLastRow();
    int GetFirstColumn();
    int GetFirstRow();
    /// <summary>
    /// Whether popped-up comments show over the grid (a screen view, not a printed page).
    /// </summary>
    bool ShowsComments();
    SheetModel GetSheetModel();
    ShapeLayout GetLayout();
    ShapeLayoutInfo GetShapeLayoutInfo();
    IWorksheet GetWorksheet();
    IWorksheetWindowInfo GetWindowInfo();
    int GetZoom();
    LockableControlShape CreateCustomShape(ShapeBase.ShapeContainer container, IShape shape);
    LockableControlShape CreateFormControl(ShapeBase.ShapeContainer container, IShape shape);
    /// <summary>
    /// Whether a shape of the hidden kinds (drop-downs of filters and validation) shows here.
    /// </summary>
    bool IsShapeAllowed(IShape shape);
    ViewMetrics BeginGraphics();
    /// <summary>
    /// Returns the gridline colour, its index and whether gridlines show.
    /// </summary>
    void GetGridlineColor(out SpreadsheetGear.Color color, out int colorIndex, out bool showGridlines);
    void EndGraphics();
}
