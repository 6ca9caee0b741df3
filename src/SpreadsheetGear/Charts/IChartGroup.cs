namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// A group of series of one chart type on one axis group.
	/// </summary>
	public interface IChartGroup
	{
		/// <summary>
		/// Read-only here; a series changes its group through the settable ISeries.AxisGroup.
		/// </summary>
		AxisGroup AxisGroup { get; }
		double BubbleScale { get; set; }
		IChart Chart { get; }
		double DoughnutHoleSize { get; set; }
		IDownBars DownBars { get; }
		IDropLines DropLines { get; }
		double FirstSliceAngle { get; set; }
		double GapWidth { get; set; }
		bool Has3DShading { get; set; }
		/// <summary>
		/// Each Has flag pairs with a getter for the same element, such as HasDropLines and
		/// DropLines.
		/// </summary>
		bool HasDropLines { get; set; }
		bool HasHiLoLines { get; set; }
		bool HasRadarAxisLabels { get; set; }
		bool HasSeriesLines { get; set; }
		bool HasUpDownBars { get; set; }
		IHiLoLines HiLoLines { get; }
		int Index { get; }
		double Overlap { get; set; }
		ITickLabels RadarAxisLabels { get; }
		double SecondPlotSize { get; set; }
		ISeriesCollection SeriesCollection { get; }
		ISeriesLines SeriesLines { get; }
		bool ShowNegativeBubbles { get; set; }
		SizeRepresents SizeRepresents { get; set; }
		ChartSplitType SplitType { get; set; }
		double SplitValue { get; set; }
		IUpBars UpBars { get; }
		bool VaryByCategories { get; set; }
	}
}
