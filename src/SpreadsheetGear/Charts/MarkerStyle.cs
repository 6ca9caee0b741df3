namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Marker styles of series and points.
	/// </summary>
	public enum MarkerStyle
	{
		Automatic = -1,
		None = 0,
		Square = 1,
		Diamond = 2,
		Triangle = 3,
		X = 4,
		Star = 5,
		Dot = 6,
		Dash = 7,
		Circle = 8,
		Plus = 9
	}
}
