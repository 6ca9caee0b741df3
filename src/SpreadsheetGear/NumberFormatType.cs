namespace SpreadsheetGear
{
    /// <summary>
    /// The kind of number format of a cell.
    /// </summary>
    public enum NumberFormatType
    {
        Percent,
        Date,
        DateTime,
        Text,
        Time,
        Number,
        None,
        General,
        Currency,
        Scientific,
        Fraction,
    }
}
