namespace SpreadsheetGear
{
    public enum SortOrder
    {
        /// <summary>
        /// Descending is 0, so an unset SortOrder means Descending.
        /// </summary>
        Descending,
        Ascending,
    }
}
