namespace SpreadsheetGear
{
    /// <summary>
    /// Interior fill pattern; 0 to 18 are the pattern codes of the binary XF record.
    /// </summary>
    public enum Pattern
    {
        Automatic = -4105,
        None = 0,
        Solid = 1,
        Gray50 = 2,
        Gray75 = 3,
        Gray25 = 4,
        Horizontal = 5,
        Vertical = 6,
        Down = 7,
        Up = 8,
        Checker = 9,
        SemiGray75 = 10,
        LightHorizontal = 11,
        LightVertical = 12,
        LightDown = 13,
        LightUp = 14,
        Grid = 15,
        CrissCross = 16,
        Gray16 = 17,
        Gray8 = 18,
    }
}
