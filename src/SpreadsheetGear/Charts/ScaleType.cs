namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Value axis scale types.
	/// </summary>
	public enum ScaleType
	{
		Linear = 0,
		Logarithmic = 1
	}
}
