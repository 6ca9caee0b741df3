namespace SpreadsheetGear
{
    /// <summary>
    /// How drawing objects are displayed; the values are those of the binary HIDEOBJ record.
    /// </summary>
    public enum DisplayDrawingObjects
    {
        DisplayShapes = 0,
        Placeholders = 1,
        Hide = 2,
    }
}
