namespace SpreadsheetGear
{
    public enum ValueType
    {
        /// <summary>
        /// Empty is 0, the default of a ValueType field.
        /// </summary>
        Empty,
        Number,
        Text,
        Error,
        Logical,
    }
}
