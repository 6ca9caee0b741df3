namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Data label positions. Mixed and Custom are read only.
	/// </summary>
	public enum DataLabelPosition
	{
		Mixed = -1,
		Automatic = 0,
		OutsideEnd = 1,
		InsideEnd = 2,
		Center = 3,
		InsideBase = 4,
		Above = 5,
		Below = 6,
		Left = 7,
		Right = 8,
		BestFit = 9,
		Custom = 10
	}
}
