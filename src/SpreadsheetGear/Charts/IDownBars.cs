namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The down bars of a chart group.
	/// </summary>
	public interface IDownBars
	{
		IChartFormat Format { get; }
	}
}
