namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Time units of a date axis.
	/// </summary>
	public enum TimeUnit
	{
		Days = 0,
		Months = 1,
		Years = 2
	}
}
