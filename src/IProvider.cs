/// <summary>
/// Supplies the point in a view that a comment leader line points to.
/// </summary>
internal interface IProvider
{
    GridPoint GetAnchorPoint();
}
