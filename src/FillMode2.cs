/// <summary>
/// The view's line kinds that the render context supplies a pen for.
/// </summary>
internal enum FillMode2
{
	Dashed = 0,
	const_1 = 1,
	const_2 = 2,
	Solid = 3,
	const_4 = 4,
	Dotted = 5,
	Frame = 6,
	Connector = 7,
	ActiveTabOutline = 8,
	const_9 = 9,
	TabOutline = 10
}
