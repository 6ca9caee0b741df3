namespace SpreadsheetGear
{
    /// <summary>
    /// How cell errors are printed; the values are those of the binary SETUP record.
    /// </summary>
    public enum PrintErrors
    {
        AsDisplayed = 0,
        AsBlank = 1,
        AsDash = 2,
        AsNA = 3,
    }
}
