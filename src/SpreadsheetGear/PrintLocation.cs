namespace SpreadsheetGear
{
    /// <summary>
    /// Where comments are printed.
    /// </summary>
    public enum PrintLocation
    {
        InPlace,
        NoComments,
        SheetEnd,
    }
}
