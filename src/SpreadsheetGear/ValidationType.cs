namespace SpreadsheetGear
{
    /// <summary>
    /// Data validation type; the values are those of the binary DV record.
    /// </summary>
    public enum ValidationType
    {
        InputOnly = 0,
        WholeNumber = 1,
        Decimal = 2,
        List = 3,
        Date = 4,
        Time = 5,
        TextLength = 6,
        Custom = 7,
    }
}
