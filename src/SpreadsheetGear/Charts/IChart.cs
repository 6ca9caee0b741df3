namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// A chart: its series, chart groups, axes, titles and 3-D view.
	/// </summary>
	public interface IChart : IPrintable
	{
		bool AutoScaling { get; set; }
		IAxes Axes { get; }
		IWalls BackWall { get; }
		IChartArea ChartArea { get; }
		IChartGroups ChartGroups { get; }
		IChartTitle ChartTitle { get; }
		ChartType ChartType { get; set; }
		IDataTable DataTable { get; }
		double DepthPercent { get; set; }
		DisplayBlanksAs DisplayBlanksAs { get; set; }
		double Elevation { get; set; }
		IFloor Floor { get; }
		double GapDepth { get; set; }
		/// <summary>
		/// HasAxis returns an object rather than a bool, unlike HasLegend, HasTitle and
		/// HasDataTable.
		/// </summary>
		IHasAxis HasAxis { get; }
		bool HasDataTable { get; set; }
		bool HasLegend { get; set; }
		bool HasTitle { get; set; }
		double HeightPercent { get; set; }
		ILegend Legend { get; }
		IPageSetup PageSetup { get; }
		double Perspective { get; set; }
		IPlotArea PlotArea { get; }
		bool PlotVisibleOnly { get; set; }
		bool RightAngleAxes { get; set; }
		double Rotation { get; set; }
		ISeriesCollection SeriesCollection { get; }
		ISheet Sheet { get; }
		IWalls SideWall { get; }
		/// <summary>
		/// plotBy picks whether series are taken from the rows or the columns of source.
		/// </summary>
		void SetSourceData(IRange source, RowCol plotBy);
	}
}
