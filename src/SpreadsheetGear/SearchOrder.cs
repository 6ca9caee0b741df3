namespace SpreadsheetGear
{
    /// <summary>
    /// Whether a search goes by rows or by columns.
    /// </summary>
    public enum SearchOrder
    {
        ByColumns,
        ByRows,
    }
}
