/// <summary>
/// Mutable pair of floats read and written through paired X and Y methods; IsEmpty holds only when
/// both are zero, matching Empty.
/// </summary>
internal struct FloatPoint2
{
	private float x;

	private float y;

	internal static readonly FloatPoint2 Empty;

	internal FloatPoint2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	internal float X()
	{
		return x;
	}

	internal void X(float value)
	{
		x = value;
	}

	internal float Y()
	{
		return y;
	}

	internal void Y(float value)
	{
		y = value;
	}

	internal bool IsEmpty()
	{
		return y == 0f && x == 0f;
	}
}
