/// <summary>
/// The chart-type categories offered by the chart type picker.
/// </summary>
internal enum ChartCategory
{
	Column,
	Bar,
	Line,
	Pie,
	XYScatter,
	Area,
	Radar,
	Bubble,
	Stock,
	/// <summary>
	/// The chart types that no picker page shows.
	/// </summary>
	Other
}
