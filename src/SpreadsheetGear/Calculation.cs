namespace SpreadsheetGear
{
    /// <summary>
    /// Workbook set calculation mode; the values are those of the binary CALCMODE record.
    /// </summary>
    public enum Calculation
    {
        SemiAutomatic = -1,
        Manual = 0,
        Automatic = 1,
    }
}
