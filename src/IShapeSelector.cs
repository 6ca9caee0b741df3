using SpreadsheetGear.Shapes;

/// <summary>
/// Creates, copies and selects shapes within a view, governed by border and view flags.
/// </summary>
internal interface IShapeSelector 
{
    void SetBorderFlag(BorderFlag type);
    void SetViewFlags(ViewFlags value);
    LockableControlShape CreateShape(ShapeBase.ShapeContainer dragType, IShape copyShape);
    LockableControlShape CopyShape(ShapeBase.ShapeContainer dragType, IShape copyShape);
    ViewMetrics GetViewMetrics();
    bool IsShapeSelectable(IShape pickShape);
    ShapeLayout GetShapeLayout();
    BorderFlag GetBorderFlag();
    /// <summary>
    /// With enabledAloneOnly, only flags enabled on their own are returned.
    /// </summary>
    ViewFlags GetViewFlags(bool enabledAloneOnly);
    void GetSelectionState(IShape shape, out bool uiCurrentlySelected, out bool uiRequiresSelection);
    void ClearSelection();
    bool CanCopy(IShape copyShape);
    void Invalidate();
}
