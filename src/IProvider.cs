/// <summary>
/// Supplies a grid point.
/// </summary>
internal interface IProvider
{
    GridPoint GetPoint();
}
