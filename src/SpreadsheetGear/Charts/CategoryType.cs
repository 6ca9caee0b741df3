namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Category axis scale types.
	/// </summary>
	public enum CategoryType
	{
		AutomaticScale = 0,
		CategoryScale = 1,
		TimeScale = 2
	}
}
