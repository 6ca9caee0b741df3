namespace SpreadsheetGear
{
    /// <summary>
    /// Horizontal alignment of cell contents; the values are those of the binary XF record.
    /// </summary>
    public enum HAlign
    {
        General = 0,
        Left = 1,
        Center = 2,
        Right = 3,
        Fill = 4,
        Justify = 5,
        CenterAcrossSelection = 6,
        Distributed = 7,
    }
}
