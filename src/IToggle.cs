/// <summary>
/// An on/off switch whose states can be visited.
/// </summary>
internal interface IToggle
{
    bool Enabled { get; set; }
    void Visit(System.Action<CellSortKey> action);
}
