/// <summary>
/// Which selection handles to draw around a box; All, Outline, Resizable and Bounds are the eight handles.
/// </summary>
[System.Flags]
internal enum DrawFlags
{
	TopLeft = 1,
	TopCenter = 2,
	TopRight = 4,
	MiddleLeft = 8,
	MiddleRight = 16,
	BottomLeft = 32,
	BottomCenter = 64,
	BottomRight = 128,
	All = 255,
	Outline = 255,
	Resizable = 255,
	Bounds = 255,
	flag_9 = 512
}
