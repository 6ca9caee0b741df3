namespace SpreadsheetGear
{
    /// <summary>
    /// Border line style.
    /// </summary>
    public enum LineStyle
    {
        /// <summary>
        /// Each member has an explicit value. None is 0, the default of the enum.
        /// </summary>
        None = 0,
        DashDotDot = 1,
        DashDot = 2,
        Dot = 3,
        Dash = 4,
        SlantDashDot = 5,
        Continuous = 6,
        Double = 7,
    }
}
