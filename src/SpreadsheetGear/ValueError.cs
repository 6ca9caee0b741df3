namespace SpreadsheetGear
{
    /// <summary>
    /// A cell error value.
    /// </summary>
    public enum ValueError
    {
        None = 0,
        Null = 1,
        Div0 = 2,
        Value = 3,
        Ref = 4,
        Name = 5,
        Num = 6,
        NA = 7,
    }
}
