/// <summary>
/// The kind of chart group a series is written in; decides which series elements apply.
/// </summary>
internal enum SeriesChartGroup
{
	Area,
	Bar,
	Bubble,
	Line,
	Pie,
	Radar,
	Scatter,
	Surface
}
