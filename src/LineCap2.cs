/// <summary>
/// Line end cap, with the values of the drawing-layer line end cap property.
/// </summary>
internal enum LineCap2
{
	Round = 0,
	Square = 1,
	Flat = 2
}
