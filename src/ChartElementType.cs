/// <summary>
/// The chart-type elements of a DrawingML plot area (c:areaChart, c:bar3DChart ...).
/// </summary>
internal enum ChartElementType
{
	AreaChart,
	Area3DChart,
	BarChart,
	Bar3DChart,
	BubbleChart,
	DoughnutChart,
	LineChart,
	Line3DChart,
	OfPieChart,
	PieChart,
	Pie3DChart,
	RadarChart,
	ScatterChart,
	StockChart,
	SurfaceChart,
	Surface3DChart
}
