/// <summary>
/// The mode of an in-cell edit: Ready when nothing is edited, Edit when the arrow keys move the
/// caret, Enter when they end the entry, and Point while a reference is being pointed at.
/// </summary>
internal enum EditMode
{
	Ready,
	Edit,
	Enter,
	Point
}
