using System.Collections.Generic;
using SpreadsheetGear.Shapes;

/// <summary>
/// What the shape editor of a sheet view asks of the view: hover and scroll during a drag, the
/// shapes and their selection, shape bounds, and moving shapes.
/// </summary>
internal interface IShapeEditor
{
    /// <summary>
    /// Writes the view's cell selection to the window, made in the pane last hit.
    /// </summary>
    void RefreshSelection();
    void SetHover(int x, int y);
    /// <summary>
    /// Scrolls one step toward a point outside the pane, as during a drag past its edge.
    /// </summary>
    void ScrollIntoView(int x, int y);
    ShapeBase FindShape(IShape shape);
    void ClearPending();
    /// <summary>
    /// Takes the lock and returns the view's metrics; EndMetrics releases them.
    /// </summary>
    ViewMetrics BeginMetrics();
    /// <summary>
    /// Returns the bounds of the cell a control shape is linked to in the pane (-1 for the current
    /// pane), with the length of its text.
    /// </summary>
    IntRectangle GetShapeBounds(IShape shape, int paneIndex, out int textLength);
    /// <summary>
    /// Captures the current position of each shape in the range so MoveShapes can compare
    /// against it.
    /// </summary>
    List<RecordedShape> RecordShapes(IShapeRange shapeRange);
    void GetLockState(IShape shape, out bool lockedPosition, out bool lockedSize);
    IShapes GetShapes();
    IShapeRange GetSelectedShapes();
    void EndMetrics();
    /// <summary>
    /// When replace is false, the range is added to the current selection.
    /// </summary>
    void Select(IShapeRange shapeRange, bool replace);
    void EnsureVisible(IShape shape);
    void FinishSelection(Targets targets);
    /// <summary>
    /// Moves shapes against their recorded positions by the offsets of the edges; returns whether
    /// the move was made.
    /// </summary>
    bool MoveShapes(IShapeRange shapeRange, List<RecordedShape> recorded, int offsetLeft, int offsetTop, int offsetRight, int offsetBottom, LayoutRegion region);
}
