namespace SpreadsheetGear
{
    /// <summary>
    /// Order in which pages are numbered and printed.
    /// </summary>
    public enum Order
    {
        OverThenDown,
        DownThenOver,
    }
}
