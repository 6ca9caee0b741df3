namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The chart groups of a chart.
	/// </summary>
	public interface IChartGroups
	{
		IChartGroup this[int index] { get; }
		int Count { get; }
	}
}
