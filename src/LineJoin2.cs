/// <summary>
/// Line join, with the values of the drawing-layer line join property.
/// </summary>
internal enum LineJoin2
{
	Bevel = 0,
	Miter = 1,
	Round = 2
}
