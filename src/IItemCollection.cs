/// <summary>
/// A counted collection that returns a TextBody per index and can be refreshed and notified of
/// object changes.
/// </summary>
internal interface IItemCollection 
{
    void Refresh();
    TextBody GetShape(int index);
    void NotifyState(ObjectChangeKind kind);
    int Count { get; }
}
