namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Positions of axis tick labels.
	/// </summary>
	public enum TickLabelPosition
	{
		None = 0,
		Low = 1,
		High = 2,
		NextToAxis = 3
	}
}
