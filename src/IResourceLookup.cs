/// <summary>
/// The owner of a series record: a series, an error bar set or a trendline. It names the record,
/// gives its chart group and axis options, and writes the link record that ties it to the owner.
/// </summary>
internal interface IResourceLookup
{
    Month2 GetLayoutKind();
    ChartContext GetChartGroup();
    string GetName(int nameIndex);
    void GetAxisOptions(Source source, out Permissions permissions, out Density density);
    bool IsSeries();
    /// <summary>
    /// Check IsSourceAllowed before reading a reference of that source.
    /// </summary>
    bool IsSourceAllowed(Source source);
    void WriteLink(BiffRecordWriter writer);
}
