namespace SpreadsheetGear
{
    /// <summary>
    /// Selects one border of a range.
    /// </summary>
    public enum BordersIndex
    {
        EdgeTop = 0,
        EdgeLeft = 1,
        EdgeBottom = 2,
        EdgeRight = 3,
        InsideVertical = 4,
        InsideHorizontal = 5,
        DiagonalDown = 6,
        DiagonalUp = 7,
    }
}
