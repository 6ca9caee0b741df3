namespace SpreadsheetGear
{
    /// <summary>
    /// Sheet type; the values are those of the binary BOUNDSHEET record.
    /// </summary>
    public enum SheetType
    {
        Worksheet = 0,
        Excel4MacroSheet = 1,
        Chart = 2,
        VisualBasicModule = 6,
    }
}
