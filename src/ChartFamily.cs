/// <summary>
/// Chart family of a chart group: the chart-type records that share one layout (bar covers column).
/// </summary>
internal enum ChartFamily
{
	Area,
	Bar,
	OfPie,
	Line,
	Pie,
	Radar,
	Scatter,
	Surface,
	Column,
	Stock
}
