/// <summary>
/// Mutable pair of doubles; IsEmpty holds only when both are zero, as in Empty. ApplyTransform sets
/// the projection's angle, then rewrites x and y in place through it.
/// </summary>
internal struct DoublePoint
{
	private double x;

	private double y;

	internal static readonly DoublePoint Empty;

	internal DoublePoint(double x, double y)
	{
		this.x = x;
		this.y = y;
	}

	internal void ApplyTransform(ref Projection projection, double angle)
	{
		projection.SetAngle(angle);
		projection.TransformPoint(ref x, ref y);
	}

	internal double X()
	{
		return x;
	}

	internal void X(double value)
	{
		x = value;
	}

	internal double Y()
	{
		return y;
	}

	internal void Y(double value)
	{
		y = value;
	}

	internal bool IsEmpty()
	{
		return y == 0.0 && x == 0.0;
	}
}
