/// <summary>
/// What changed in a workbook set.
/// </summary>
internal enum WorkbookSetChangeKind
{
    /// <summary>Calculation settings.</summary>
    Calculation = 0,
    ReferenceStyle = 1,
    /// <summary>The set is closing.</summary>
    Disposed = 2
}
