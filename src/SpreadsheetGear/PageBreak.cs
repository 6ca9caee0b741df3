namespace SpreadsheetGear
{
    /// <summary>
    /// Page break state of a range.
    /// </summary>
    public enum PageBreak
    {
        Manual,
        None,
    }
}
