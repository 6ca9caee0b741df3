namespace SpreadsheetGear
{
    /// <summary>
    /// Conditional format operator; the values are those of the binary CF record.
    /// </summary>
    public enum FormatConditionOperator
    {
        Between = 1,
        NotBetween = 2,
        Equal = 3,
        NotEqual = 4,
        Greater = 5,
        Less = 6,
        GreaterEqual = 7,
        LessEqual = 8,
    }
}
