namespace SpreadsheetGear
{
    /// <summary>
    /// Date unit of a chronological data series.
    /// </summary>
    public enum DataSeriesDate
    {
        Day,
        Month,
        Weekday,
        Year,
    }
}
