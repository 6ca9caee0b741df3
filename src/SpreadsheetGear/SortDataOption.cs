namespace SpreadsheetGear
{
    /// <summary>
    /// How text is compared when sorting.
    /// </summary>
    public enum SortDataOption
    {
        Normal,
        TextAsNumbers,
    }
}
