namespace SpreadsheetGear
{
    /// <summary>
    /// Data validation alert style; the values are those of the binary DV record.
    /// </summary>
    public enum ValidationAlertStyle
    {
        Stop = 0,
        Warning = 1,
        Information = 2,
    }
}
