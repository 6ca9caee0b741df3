namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Legend positions. Custom is read only.
	/// </summary>
	public enum LegendPosition
	{
		Bottom = 0,
		Corner = 1,
		Top = 2,
		Right = 3,
		Left = 4,
		Custom = 7
	}
}
