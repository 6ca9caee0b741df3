using SpreadsheetGear.Shapes;

/// <summary>
/// Resizes a shape between two corners and sets the cells it is anchored to.
/// </summary>
internal interface IShapeLayout
{
    void Resize(ViewMetrics dragInfo, IShape shape, IntRectangle startCorner, IntRectangle endCorner);
    void SetAnchoredCells(IShape shape, CellRange anchoredCells);
}
