/// <summary>
/// The series elements that a chart group's type supports.
/// </summary>
[System.Flags]
internal enum ErrorBarFlags
{
	XYValues = 1,
	Explosion = 2,
	Smooth = 4,
	BubbleSize = 8,
	Bubble3D = 16,
	InvertIfNegative = 32,
	ErrorBars = 64,
	Marker = 128,
	Shape = 256,
	PictureOptions = 512,
	DataLabels = 1024,
	Trendlines = 2048,
	DataPoints = 4096
}
