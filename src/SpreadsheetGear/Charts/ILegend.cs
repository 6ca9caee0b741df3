namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The legend of a chart.
	/// </summary>
	public interface ILegend
	{
		IFont Font { get; }
		IChartFormat Format { get; }
		double Height { get; set; }
		bool IncludeInLayout { get; set; }
		double Left { get; set; }
		LegendPosition Position { get; set; }
		double Top { get; set; }
		double Width { get; set; }
	}
}
