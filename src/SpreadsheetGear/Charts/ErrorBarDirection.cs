namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Error bar directions.
	/// </summary>
	public enum ErrorBarDirection
	{
		X = 0,
		Y = 1
	}
}
