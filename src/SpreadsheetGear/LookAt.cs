namespace SpreadsheetGear
{
    /// <summary>
    /// Whether a search matches whole cells or part of them.
    /// </summary>
    public enum LookAt
    {
        Whole,
        Part,
    }
}
