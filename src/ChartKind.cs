/// <summary>
/// Chart type of a chart group or series, one per drawing kind (2-D and 3-D kept apart).
/// </summary>
internal enum ChartKind
{
	Area,
	Area3D,
	Bar,
	Bar3D,
	Column,
	Column3D,
	Doughnut,
	Line,
	Line3D,
	Pie,
	Pie3D,
	Radar,
	Scatter,
	Surface
}
