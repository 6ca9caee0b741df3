namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// How the points of a pie of pie or bar of pie chart are split into the second plot.
	/// </summary>
	public enum ChartSplitType
	{
		Position = 0,
		Value = 1,
		PercentValue = 2,
		Custom = 3
	}
}
