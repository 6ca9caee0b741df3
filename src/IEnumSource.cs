/// <summary>
/// A chart element that reports its kind, adds its selection handles and hit-tests a point.
/// </summary>
internal interface IEnumSource
{
    ChartElementKind GetElementKind();

    void AddHandles(SelectionHandles handles);

    bool HitTest(int x, int y);
}
