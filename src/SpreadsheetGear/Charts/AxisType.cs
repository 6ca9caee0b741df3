namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Axis types.
	/// </summary>
	public enum AxisType
	{
		Category = 0,
		Value = 1,
		Series = 2
	}
}
