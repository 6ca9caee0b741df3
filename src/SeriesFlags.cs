/// <summary>
/// The chart-group elements that a chart type supports.
/// </summary>
[System.Flags]
internal enum SeriesFlags
{
	/// <summary>
	/// Each member is its own bit, so one value can hold any combination of supported elements.
	/// </summary>
	None = 0,
	Bubble = 1,
	OfPie = 2,
	Smooth = 4,
	VaryColors = 8,
	Wireframe = 16,
	Overlap = 32,
	Grouping = 64,
	BarGrouping = 128,
	AxisIds = 256,
	ScatterStyle = 512,
	HiLoLines = 1024,
	HoleSize = 2048,
	Shape = 4096,
	RadarStyle = 8192,
	DropLines = 16384,
	GapWidth = 32768,
	Marker = 65536,
	UpDownBars = 131072,
	GapDepth = 262144,
	BandFormats = 524288,
	DataLabels = 1048576,
	SeriesLines = 2097152,
	FirstSliceAngle = 4194304,
	BarDirection = 8388608,
	RadarAxisLabels = 16777216
}
