namespace SpreadsheetGear
{
    /// <summary>
    /// Whether a page break is full or partial.
    /// </summary>
    public enum PageBreakExtent
    {
        Full,
        Partial,
    }
}
