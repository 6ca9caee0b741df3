namespace SpreadsheetGear
{
    /// <summary>
    /// Where outline summary rows are.
    /// </summary>
    public enum SummaryRow
    {
        Below,
        Above,
    }
}
