namespace SpreadsheetGear
{
    /// <summary>
    /// Cell reference style; the values are those of the binary REFMODE record.
    /// </summary>
    public enum ReferenceStyle
    {
        R1C1 = 0,
        A1 = 1,
    }
}
