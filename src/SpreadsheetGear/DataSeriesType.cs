namespace SpreadsheetGear
{
    /// <summary>
    /// Type of a data series fill.
    /// </summary>
    public enum DataSeriesType
    {
        AutoFill,
        Chronological,
        DataSeriesLinear,
        Growth,
    }
}
