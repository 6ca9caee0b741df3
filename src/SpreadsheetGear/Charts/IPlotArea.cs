namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The plot area of a chart.
	/// </summary>
	public interface IPlotArea
	{
		IChartFormat Format { get; }
		double Height { get; set; }
		double Left { get; set; }
		ChartElementPosition Position { get; set; }
		double Top { get; set; }
		double Width { get; set; }
	}
}
