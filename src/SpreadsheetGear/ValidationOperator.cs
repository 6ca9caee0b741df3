namespace SpreadsheetGear
{
    /// <summary>
    /// Data validation operator; the values are those of the binary DV record. Default is Between.
    /// </summary>
    public enum ValidationOperator
    {
        Between = 0,
        Default = Between,
        NotBetween = 1,
        Equal = 2,
        NotEqual = 3,
        Greater = 4,
        Less = 5,
        GreaterEqual = 6,
        LessEqual = 7,
    }
}
