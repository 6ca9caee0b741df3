/// <summary>
/// An on/off switch that also passes CellSortKey values to a visitor action.
/// </summary>
internal interface IToggle
{
    bool IsOn();

    void SetOn(bool value);

    void Visit(System.Action<CellSortKey> action);
}
