namespace SpreadsheetGear
{
    /// <summary>
    /// Vertical alignment of cell contents; the values are those of the binary XF record.
    /// </summary>
    public enum VAlign
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Justify = 3,
        Distributed = 4,
    }
}
