/// <summary>
/// Which pane a cell is brought into: const_0 the window's active pane, const_1 and const_2 the
/// panes the view keeps for them.
/// </summary>
internal enum ScrollAlignment
{
	const_0,
	const_1,
	const_2,
	Nearest,
	Center
}
