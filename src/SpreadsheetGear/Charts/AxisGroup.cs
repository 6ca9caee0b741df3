namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Primary or secondary axis group.
	/// </summary>
	public enum AxisGroup
	{
		Primary = 0,
		Secondary = 1
	}
}
