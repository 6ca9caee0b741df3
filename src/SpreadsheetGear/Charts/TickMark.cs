namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Axis tick mark kinds.
	/// </summary>
	public enum TickMark
	{
		None = 0,
		Inside = 1,
		Outside = 2,
		Cross = 3
	}
}
