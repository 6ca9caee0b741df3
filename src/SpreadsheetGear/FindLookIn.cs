namespace SpreadsheetGear
{
    /// <summary>
    /// Whether a search looks at formulas or values.
    /// </summary>
    public enum FindLookIn
    {
        Values,
        Formulas,
    }
}
