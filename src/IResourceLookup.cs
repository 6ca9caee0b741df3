/// <summary>
/// Looks up names and resolves a source before the result is written as a BIFF record.
/// </summary>
internal interface IResourceLookup
{
    Month2 GetMonth();
    ChartContext GetChartContext();
    string GetName(int nameIndex);
    void Resolve(Source source, out Permissions permissions, out Density density);
    bool IsResolved();
    /// <summary>
    /// Check CanResolve before Resolve; IsResolved reports whether resolution has run.
    /// </summary>
    bool CanResolve(Source source);
    void Write(BiffRecordWriter writer);
}
