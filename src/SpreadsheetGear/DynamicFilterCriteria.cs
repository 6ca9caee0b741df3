namespace SpreadsheetGear
{
    /// <summary>
    /// The criteria of a dynamic AutoFilter. Zero, which has no name, is the criterion that
    /// matches every row.
    /// </summary>
    public enum DynamicFilterCriteria
    {
        Today = 1,
        Yesterday = 2,
        Tomorrow = 3,
        ThisWeek = 4,
        LastWeek = 5,
        NextWeek = 6,
        ThisMonth = 7,
        LastMonth = 8,
        NextMonth = 9,
        ThisQuarter = 10,
        LastQuarter = 11,
        NextQuarter = 12,
        ThisYear = 13,
        LastYear = 14,
        NextYear = 15,
        YearToDate = 16,
        /// <summary>
        /// Quarters run from 17 to 20, so quarter q is 16 + q; quarter 3 is 19.
        /// </summary>
        AllDatesInPeriodQuarter1 = 17,
        AllDatesInPeriodQuarter2 = 18,
        AllDatesInPeriodQuarter3 = 19,
        AllDatesInPeriodQuarter4 = 20,
        /// <summary>
        /// Months run from 21 to 32, so month m is 20 + m; March is 23.
        /// </summary>
        AllDatesInPeriodJanuary = 21,
        AllDatesInPeriodFebruary = 22,
        AllDatesInPeriodMarch = 23,
        AllDatesInPeriodApril = 24,
        AllDatesInPeriodMay = 25,
        AllDatesInPeriodJune = 26,
        AllDatesInPeriodJuly = 27,
        AllDatesInPeriodAugust = 28,
        AllDatesInPeriodSeptember = 29,
        AllDatesInPeriodOctober = 30,
        AllDatesInPeriodNovember = 31,
        AllDatesInPeriodDecember = 32,
        AboveAverage = 33,
        BelowAverage = 34,
    }
}
