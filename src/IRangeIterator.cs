/// <summary>
/// Walks cells of a range, reporting position, visibility and selection of the current cell.
/// </summary>
internal interface IRangeIterator
{
    RenderContext GetRenderContext();
    bool IsVisible();
    bool IsSelected();
    int GetRow();
    int GetColumn();
    void GetHandles(out IntRectangle startCorner, out int handleCount, out int shapeHandleCount);
    void Reset();
}
