/// <summary>
/// What changed on a shape or its text, as shape-change notices report it.
/// </summary>
internal enum ObjectChangeKind
{
	const_0 = 0,
	const_1 = 1,
	const_2 = 2,
	const_3 = 3,
	const_4 = 4,
	const_5 = 5,
	const_7 = 7,
	const_8 = 8,
	const_9 = 9
}
