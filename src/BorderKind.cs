/// <summary>
/// The view's fill kinds that the render context supplies a brush for.
/// </summary>
internal enum BorderKind
{
	Shaded = 0,
	Background = 1,
	Alert = 2,
	const_3 = 3,
	const_4 = 4,
	Button = 5,
	const_6 = 6,
	ChartBackground = 7,
	const_8 = 8,
	const_9 = 9,
	const_10 = 10,
	const_11 = 11,
	const_12 = 12,
	const_13 = 13,
	ActiveTab = 14,
	Tab = 15,
	TabBarBackground = 16,
	const_17 = 17,
	GridLine = 18,
	ControlFill = 19,
	NoteFill = 20
}
