namespace SpreadsheetGear
{
    /// <summary>
    /// Sheet visibility; the values are those of the binary BOUNDSHEET record.
    /// </summary>
    public enum SheetVisibility
    {
        Visible = 0,
        Hidden = 1,
        VeryHidden = 2,
    }
}
