namespace SpreadsheetGear
{
    /// <summary>
    /// Whether a sort orders rows or columns.
    /// </summary>
    public enum SortOrientation
    {
        Rows,
        Columns,
    }
}
