namespace SpreadsheetGear
{
    /// <summary>
    /// Where outline summary columns are.
    /// </summary>
    public enum SummaryColumn
    {
        Right,
        Left,
    }
}
