using System;
using SpreadsheetGear;

/// <summary>
/// A year, month, day, hour, minute or second of the AutoFilter's date tree. Two items are equal
/// when their grouping is the same and their dates agree down to that grouping, so an item can
/// be looked up among the selected date groups.
/// </summary>
internal class AutoFilterDateTimeGroupItem
{
	private AutoFilterDateTimeGrouping grouping;
	private DateTime dateTime;

	internal AutoFilterDateTimeGroupItem(AutoFilterDateTimeGrouping grouping, DateTime dateTime)
	{
		this.grouping = grouping;
		this.dateTime = Truncate(dateTime, grouping);
	}

	internal AutoFilterDateTimeGrouping DateTimeGrouping
	{
		get { return grouping; }
	}

	/// <summary>
	/// The start of the period, e.g. 1 March 2010 0:00 for the month of March 2010.
	/// </summary>
	internal DateTime DateTime
	{
		get { return dateTime; }
	}

	public override bool Equals(object obj)
	{
		AutoFilterDateTimeGroupItem other = obj as AutoFilterDateTimeGroupItem;
		return other != null && other.grouping == grouping && other.dateTime == dateTime;
	}

	public override int GetHashCode()
	{
		return dateTime.GetHashCode() ^ ((int)grouping << 28);
	}

	private static DateTime Truncate(DateTime value, AutoFilterDateTimeGrouping grouping)
	{
		switch (grouping)
		{
			case AutoFilterDateTimeGrouping.Year:
				return new DateTime(value.Year, 1, 1);
			case AutoFilterDateTimeGrouping.Month:
				return new DateTime(value.Year, value.Month, 1);
			case AutoFilterDateTimeGrouping.Day:
				return value.Date;
			case AutoFilterDateTimeGrouping.Hour:
				return new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0);
			case AutoFilterDateTimeGrouping.Minute:
				return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
			default:
				return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
		}
	}
}
