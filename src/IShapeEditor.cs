using System.Collections.Generic;
using SpreadsheetGear.Shapes;

/// <summary>
/// Moves, resizes and selects shapes on a sheet through a begin, drag, end sequence.
/// </summary>
internal interface IShapeEditor
{
    void Reset();
    /// <summary>
    /// Starts a drag at client coordinates; Drag and EndDrag follow it.
    /// </summary>
    void BeginDrag(int x, int y);
    void Drag(int x, int y);
    ShapeBase FindShape(IShape shape);
    void EndDrag();
    ViewMetrics GetViewMetrics();
    /// <summary>
    /// Returns the bounds of one handle of the shape; the matching shape handle comes back through
    /// shapeHandle.
    /// </summary>
    IntRectangle GetHandleBounds(IShape shape, int handle, out int shapeHandle);
    /// <summary>
    /// Captures the current position of each shape in the range so TryMoveShapes can compare
    /// against it.
    /// </summary>
    List<RecordedShape> RecordShapes(IShapeRange shapeRange);
    /// <summary>
    /// Reports whether the shape is selected in the view and whether it must stay selected.
    /// </summary>
    void GetSelectionState(IShape shape, out bool uiSelected, out bool uiRequiredSelected);
    IShapes GetShapes();
    IShapeRange GetSelectedShapes();
    void ClearSelection();
    /// <summary>
    /// When addToSelection is false, the range replaces the current selection.
    /// </summary>
    void Select(IShapeRange shapeRange, bool addToSelection);
    void SelectShape(IShape shape);
    void SetTargets(Targets targets);
    /// <summary>
    /// Moves shapes against their recorded positions, limited by the given deviation and tolerance
    /// maximums; returns whether the move was made.
    /// </summary>
    bool TryMoveShapes(IShapeRange shapeRange, List<RecordedShape> shapeInfos, int xDeviationMax, int yDeviationMax, int shapeTolDeviationMax, int shapeHandleTolDeviationMax, LayoutRegion splitterInfo);
}
