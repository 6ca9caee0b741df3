/// <summary>
/// Worksheet shape items; the indexer is redeclared with new so that it returns ShapeImpl.
/// </summary>
internal interface IWorksheetShapes : IWorksheetItems
{
    new DrawingTypes.ShapeImpl this[int index] { get; }
    bool IsInternalControl { get; }
    Worksheet2 Worksheet { get; }
    void NotifyState(ObjectChangeKind kind);
}
