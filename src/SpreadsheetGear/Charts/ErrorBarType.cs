namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Error bar amount types.
	/// </summary>
	public enum ErrorBarType
	{
		Percent = 1,
		FixedValue = 2,
		StDev = 3,
		Custom = 4,
		StError = 5
	}
}
