/// <summary>
/// How an element is being drawn in the current pass.
/// </summary>
internal enum DrawStatus
{
	None = 0,
	Repaint = 1,
	Relayout = 2,
	const_3 = 3,
	Highlighted = 4,
	Resizing = 5,
	Editing = 6,
	Dragging = 7,
	Printing = 8,
	Partial = 9
}
