namespace SpreadsheetGear
{
    /// <summary>
    /// Direction cells move when cells are deleted. Left is 0, as Worksheet2.DeleteCells tests,
    /// and each value equals that of the opposite InsertShiftDirection.
    /// </summary>
    public enum DeleteShiftDirection
    {
        Left = 0,
        Up = 1,
    }
}
