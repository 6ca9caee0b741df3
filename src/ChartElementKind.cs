/// <summary>
/// The selectable elements of a chart.
/// </summary>
internal enum ChartElementKind
{
	None = 0,
	Axis = 1,
	AxisTitle = 2,
	ChartArea = 3,
	ChartTitle = 4,
	DataLabels = 5,
	AxisLabels = 6,
	RadarAxisLabels = 7,
	DownBars = 8,
	DropLines = 9,
	XErrorBars = 10,
	YErrorBars = 11,
	HiLoLines = 12,
	MajorGridlines = 13,
	MinorGridlines = 14,
	Series = 15,
	Legend = 16,
	LegendEntry = 17,
	Trendline = 18,
	PlotArea = 19,
	UpBars = 20,
	Shape = 21,
	DragHandle = 22,
	/// <summary>
	/// No member takes 23 or 24, so the values are not one dense range.
	/// </summary>
	TrendlineLabel = 25
}
