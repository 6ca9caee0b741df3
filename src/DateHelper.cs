using System;

/// <summary>
/// A date serial broken into its calendar parts, and the conversions between serials, calendar
/// dates and DateTime ticks. In the 1900 system serial 1 is 1 January 1900, serial 0 is the day
/// before it (shown as 0 January 1900) and serial 60 is the 29 February 1900 that the system
/// counts; in the 1904 system serial 0 is 1 January 1904.
/// </summary>
internal struct DateHelper
{
    /// <summary>
    /// One past the largest serial of each system, 31 December 9999.
    /// </summary>
    private const int SerialLimit1900 = 2958466;

    private const int SerialLimit1904 = 2957004;

    private static readonly DateTime Base1900 = new DateTime(1899, 12, 31);

    private static readonly DateTime Base1904 = new DateTime(1904, 1, 1);

    private double serial;

    private int serialDay;

    private int year;

    private int month;

    private int day;

    private int hour;

    private int minute;

    private int second;

    private int millisecond;

    private int weekday;

    /// <summary>Breaks serial into its parts, as SetSerial does.</summary>
    internal void FromValue(double serial, bool date1904)
    {
        SetSerial(serial, date1904);
    }

    /// <summary>Breaks serial into its parts, as SetSerial does.</summary>
    internal void FromSerial(double serial, bool date1904)
    {
        SetSerial(serial, date1904);
    }

    /// <summary>
    /// Breaks serial into its parts. The time of day is rounded to the millisecond.
    /// </summary>
    internal void SetSerial(double serial, bool date1904)
    {
        this.serial = serial;
        double whole = Math.Floor(serial);
        long millis = (long)Math.Round((serial - whole) * 86400000.0);
        if (millis >= 86400000L)
        {
            whole += 1.0;
            millis = 0L;
        }
        serialDay = (int)whole;
        millisecond = (int)(millis % 1000L);
        second = (int)(millis / 1000L % 60L);
        minute = (int)(millis / 60000L % 60L);
        hour = (int)(millis / 3600000L);
        if (!date1904 && serialDay == 0)
        {
            year = 1900;
            month = 1;
            day = 0;
        }
        else if (!date1904 && serialDay == 60)
        {
            year = 1900;
            month = 2;
            day = 29;
        }
        else
        {
            DateTime date = date1904 ? Base1904.AddDays(serialDay) : Base1900.AddDays(serialDay < 60 ? serialDay : serialDay - 1);
            year = date.Year;
            month = date.Month;
            day = date.Day;
        }
        // Serial 1 of the 1900 system is a Sunday, serial 0 of the 1904 system a Friday.
        int offset = date1904 ? 5 : 6;
        weekday = ((serialDay + offset) % 7 + 7) % 7 + 1;
    }

    internal double GetSerial()
    {
        return serial;
    }

    /// <summary>
    /// The whole-day part of the serial.
    /// </summary>
    internal int SerialDay()
    {
        return serialDay;
    }

    internal int Year()
    {
        return year;
    }

    /// <summary>
    /// The month, 1 to 12.
    /// </summary>
    internal int Month()
    {
        return month;
    }

    internal int Day()
    {
        return day;
    }

    internal int Hour()
    {
        return hour;
    }

    internal int Minute()
    {
        return minute;
    }

    internal int Second()
    {
        return second;
    }

    internal int Millisecond()
    {
        return millisecond;
    }

    /// <summary>
    /// The day of the week, 1 for Sunday to 7 for Saturday.
    /// </summary>
    internal int Weekday()
    {
        return weekday;
    }

    /// <summary>
    /// The quarter of the year, 1 to 4.
    /// </summary>
    internal int Quarter()
    {
        return (month - 1) / 3 + 1;
    }

    internal int MonthLength()
    {
        return DaysInMonth(month - 1, year);
    }

    internal bool IsLastDayOfMonth()
    {
        return day == MonthLength();
    }

    internal static bool IsLeapYear(int year)
    {
        return (year & 3) == 0 && (year % 100 != 0 || year % 400 == 0);
    }

    /// <summary>
    /// Leap years as the 1900 serial calendar counts them, with 1900 among them.
    /// </summary>
    internal static bool IsLeapYear1900(int year)
    {
        return year == 1900 || IsLeapYear(year);
    }

    /// <summary>
    /// The length of a month given zero-based, with February 1900 at 29 days as the serial
    /// calendar has it.
    /// </summary>
    internal static int DaysInMonth(int month, int year)
    {
        switch (month)
        {
            case 1:
                return IsLeapYear1900(year) ? 29 : 28;
            case 3:
            case 5:
            case 8:
            case 10:
                return 30;
            default:
                return 31;
        }
    }

    internal static bool IsValidSerial(double serial, bool date1904)
    {
        return serial >= 0.0 && serial < (date1904 ? SerialLimit1904 : SerialLimit1900);
    }

    /// <summary>
    /// True for a valid serial that has a date part, not only a time of day.
    /// </summary>
    internal static bool IsDateValue(double serial, bool date1904)
    {
        return serial >= 1.0 && IsValidSerial(serial, date1904);
    }

    /// <summary>
    /// True for a time of day alone: a serial from 0 up to but not including 1.
    /// </summary>
    internal static bool IsTimeValue(double serial, bool date1904)
    {
        return serial >= 0.0 && serial < 1.0;
    }

    /// <summary>
    /// The serial of a calendar date. Months and days outside their range carry into the next or
    /// previous month and year, so month 13 is January of the next year and day 0 the last day
    /// of the previous month. Returns -1 for a date the system cannot hold.
    /// </summary>
    internal static int ToSerial(int year, int month, int day, bool date1904)
    {
        int carry = (month > 0 ? month - 1 : month - 12) / 12;
        year += carry;
        month -= carry * 12;
        if (year < 1 || year > 9999)
        {
            return -1;
        }
        DateTime first = new DateTime(year, month, 1);
        long serial;
        if (date1904)
        {
            serial = (first - Base1904).Days;
        }
        else
        {
            serial = (first - Base1900).Days;
            // Dates from 1 March 1900 on are one higher for the counted 29 February.
            if (serial >= 60L)
            {
                serial++;
            }
        }
        serial += day - 1L;
        if (serial < 0L || serial >= (date1904 ? SerialLimit1904 : SerialLimit1900))
        {
            return -1;
        }
        return (int)serial;
    }

    /// <summary>
    /// Like ToSerial; with exact set, a day outside the month gives -1 instead of carrying.
    /// </summary>
    internal static int ToSerial(int year, int month, int day, bool date1904, bool exact)
    {
        if (exact && (month < 1 || month > 12 || day < 1 || day > DaysInMonth(month - 1, year)))
        {
            return -1;
        }
        return ToSerial(year, month, day, date1904);
    }

    /// <summary>
    /// The serial of the instant given in DateTime ticks, with the time of day as a fraction.
    /// </summary>
    internal static double SerialFromTicks(long ticks, bool date1904)
    {
        DateTime date = new DateTime(ticks);
        double days;
        if (date1904)
        {
            days = (date.Date - Base1904).Days;
        }
        else
        {
            days = (date.Date - Base1900).Days;
            if (days >= 60.0)
            {
                days += 1.0;
            }
        }
        return days + (double)date.TimeOfDay.Ticks / (double)TimeSpan.TicksPerDay;
    }

    /// <summary>
    /// Same as SerialFromTicks, under the name the licence check in WorkbookContext calls.
    /// </summary>
    internal static double smethod_9(long ticks, bool date1904)
    {
        return SerialFromTicks(ticks, date1904);
    }

    /// <summary>
    /// The DateTime ticks of a serial. Serial 60 of the 1900 system, which has no real date, is
    /// taken as 28 February 1900.
    /// </summary>
    internal static long TicksFromSerial(double serial, bool date1904)
    {
        double whole = Math.Floor(serial);
        long millis = (long)Math.Round((serial - whole) * 86400000.0);
        int days = (int)whole;
        DateTime date = date1904 ? Base1904.AddDays(days) : Base1900.AddDays(days < 60 ? days : days - 1);
        return date.Ticks + millis * TimeSpan.TicksPerMillisecond;
    }
}
