namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The title of a chart.
	/// </summary>
	public interface IChartTitle
	{
		IFont Font { get; }
		IChartFormat Format { get; }
		bool IncludeInLayout { get; set; }
		double Left { get; set; }
		int Orientation { get; set; }
		ChartElementPosition Position { get; set; }
		string Text { get; set; }
		double Top { get; set; }
	}
}
