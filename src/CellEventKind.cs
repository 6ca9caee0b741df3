/// <summary>
/// What part of a chart changed, as chart-change notices report it; the view repaints or lays out by it.
/// </summary>
internal enum CellEventKind
{
	Format = 0,
	ChartColors = 1,
	ChartGroup = 2,
	ChartLines = 3,
	const_4 = 4,
	Marker = 5,
	ErrorBars = 6,
	const_7 = 7,
	const_8 = 8,
	const_9 = 9,
	const_10 = 10,
	const_11 = 11,
	const_12 = 12,
	const_13 = 13,
	const_14 = 14,
	Trendline = 15,
	SeriesData = 16,
	Series = 17
}
