namespace SpreadsheetGear
{
    /// <summary>
    /// Direction cells move when cells are inserted. Right is 0, as Worksheet2.InsertCells tests,
    /// and each value equals that of the opposite DeleteShiftDirection.
    /// </summary>
    public enum InsertShiftDirection
    {
        Right = 0,
        Down = 1,
    }
}
