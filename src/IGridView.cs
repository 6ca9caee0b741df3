using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// A grid view over a worksheet: scroll position, visible bounds, freeze, zoom and shape layout.
/// </summary>
internal interface IGridView
{
    bool ShowGridlines();
    bool ShowHeadings();
    int GetScrollRow();
    void SetScrollRow(int value);
    int GetScrollColumn();
    void SetScrollColumn(int value);

    bool IsFrozen();
    /// <summary>
    /// First and last visible row and column bound the area currently on screen.
    /// </summary>
    int GetFirstVisibleRow();
    int GetFirstVisibleColumn();
    int GetLastVisibleRow();
    int GetLastVisibleColumn();

    bool IsRightToLeft();

    SheetModel GetSheetModel();
    ShapeLayout GetShapeLayout();
    ShapeLayoutInfo GetShapeLayoutInfo();
    IWorksheet GetWorksheet();
    IWorksheetWindowInfo GetWindowInfo();
    int GetZoom();
    LockableControlShape CreateShape(ShapeBase.ShapeContainer dragType, IShape shape);
    LockableControlShape CopyShape(ShapeBase.ShapeContainer dragType, IShape shape);
    bool IsShapeSelectable(IShape shape);
    ViewMetrics GetViewMetrics();
    /// <summary>
    /// Returns the gridline colour, its index and whether the automatic colour is in use.
    /// </summary>
    void GetGridlineColor(out SpreadsheetGear.Color color, out int colorIndex, out bool automatic);
    void Invalidate();
}
