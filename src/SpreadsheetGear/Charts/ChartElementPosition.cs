namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Whether a chart element is placed automatically or by its own position. Custom is read only.
	/// </summary>
	public enum ChartElementPosition
	{
		Automatic = 0,
		Custom = 1
	}
}
