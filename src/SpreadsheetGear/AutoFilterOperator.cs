namespace SpreadsheetGear
{
    /// <summary>
    /// How the criteria of an AutoFilter are applied.
    /// </summary>
    public enum AutoFilterOperator
    {
        Values,
        Bottom10Percent,
        Top10Percent,
        CellColor,
        AutomaticFontColor,
        Top10Items,
        Bottom10Items,
        NoFill,
        FontColor,
        Custom,
        And,
        Dynamic,
        Or,
    }
}
