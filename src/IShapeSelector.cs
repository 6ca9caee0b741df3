using SpreadsheetGear.Shapes;

/// <summary>
/// The host a shape container draws for: its flags, the renderers it supplies for shapes, and
/// the enumeration of the sheet's shapes.
/// </summary>
internal interface IShapeSelector 
{
    void ClearChartFlags(BorderFlag flags);
    void ClearViewFlags(ViewFlags flags);
    LockableControlShape CreateCustomShape(ShapeBase.ShapeContainer container, IShape shape);
    LockableControlShape CreateFormControl(ShapeBase.ShapeContainer container, IShape shape);
    ViewMetrics BeginGraphics();
    void EndGraphics();
    bool IsShapeAllowed(IShape shape);
    ShapeLayout GetShapeLayout();
    BorderFlag GetChartFlags();
    /// <summary>
    /// With resetBackground, the sheet's background is marked as drawn.
    /// </summary>
    ViewFlags GetViewFlags(bool resetBackground);
    void GetLockState(IShape shape, out bool isLocked, out bool isHidden);
    void EnumerateShapes();
    bool ShouldPrint(IShape shape);
}
