using SpreadsheetGear.Shapes;

/// <summary>
/// Takes the shapes a sheet lays out over a view: the cells each covers, then its pixel bounds
/// and the bounds of its anchor.
/// </summary>
internal interface IShapeLayout
{
    void AddPendingShape(IShape shape, CellRange area);
    void PlaceShape(ViewMetrics metrics, IShape shape, IntRectangle shapeBounds, IntRectangle anchorBounds);
}
