/// <summary>
/// Which of the eight sizing handles around a selected shape.
/// </summary>
internal enum HandlePosition
{
	None,
	TopLeft,
	TopCenter,
	TopRight,
	MiddleLeft,
	MiddleRight,
	BottomLeft,
	BottomCenter,
	BottomRight
}
