namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The chart area of a chart.
	/// </summary>
	public interface IChartArea
	{
		IFont Font { get; }
		IChartFormat Format { get; }
	}
}
