/// <summary>
/// Mutable integer pair with paired X and Y accessor methods; IsEmpty holds only when both are
/// zero, as for Empty.
/// </summary>
internal struct IntPoint
{
	private int x;

	private int y;

	internal static readonly IntPoint Empty;

	internal IntPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	internal int X()
	{
		return x;
	}

	internal void X(int value)
	{
		x = value;
	}

	internal int Y()
	{
		return y;
	}

	internal void Y(int value)
	{
		y = value;
	}

	internal bool IsEmpty()
	{
		return y == 0 && x == 0;
	}
}
