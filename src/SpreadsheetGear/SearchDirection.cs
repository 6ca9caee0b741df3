namespace SpreadsheetGear
{
    public enum SearchDirection
    {
        /// <summary>
        /// Implicit values: Next is 0 and therefore the default.
        /// </summary>
        Next,
        Previous,
    }
}
