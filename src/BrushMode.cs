/// <summary>
/// How a gradient brush is laid over the shape bounds.
/// </summary>
internal enum BrushMode
{
	Absolute,
	Relative,
	Reverse,
	Radial,
	Default,
	Alternate
}
