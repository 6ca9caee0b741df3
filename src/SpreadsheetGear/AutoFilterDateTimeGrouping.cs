namespace SpreadsheetGear
{
    /// <summary>
    /// Specifies the level of grouping within the DateGroupItem objects for an AutoFilter.
    /// </summary>
    public enum AutoFilterDateTimeGrouping
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second
    }
}
