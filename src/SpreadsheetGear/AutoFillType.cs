namespace SpreadsheetGear
{
    /// <summary>
    /// Specifies how to fill auto range.
    /// </summary>
    public enum AutoFillType
    {
        FillCopy,
        FillDays,
        FillDefault,
        FillFormats,
        FillMonths,
        FillSeries,
        FillValues,
        FillWeekdays,
        FillYears,
        GrowthTrend,
        LinearTrend,
    }
}
