namespace SpreadsheetGear
{
    /// <summary>
    /// Conditional format type; the values are those of the binary CF record.
    /// </summary>
    public enum FormatConditionType
    {
        CellValue = 1,
        Expression = 2,
    }
}
