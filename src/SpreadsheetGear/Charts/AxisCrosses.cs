namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Where an axis is crossed by the other axis.
	/// </summary>
	public enum AxisCrosses
	{
		Automatic = 0,
		Custom = 1,
		Maximum = 2,
		Minimum = 3
	}
}
