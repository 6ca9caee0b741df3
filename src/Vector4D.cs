/// <summary>
/// A mutable set of four double components with separate getters and setters. The default value,
/// exposed as Empty, has all four components at zero.
/// </summary>
internal struct Vector4D
{
	private double x;

	private double y;

	private double z;

	private double w;

	internal static readonly Vector4D Empty;

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetW()
	{
		return this.w;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetW(double value)
	{
		this.w = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsZero()
	{
		// The comparison is exact: negative zero counts as zero, while a NaN component or a tiny
		// value such as 1e-300 makes the vector non-zero.
		return this.x == 0.0 && this.y == 0.0 && this.z == 0.0 && this.w == 0.0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetX()
	{
		return this.x;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetX(double value)
	{
		this.x = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetZ()
	{
		return this.z;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetZ(double value)
	{
		this.z = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetY()
	{
		return this.y;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetY(double value)
	{
		this.y = value;
	}

	/// <summary>
	/// The arguments map to the fields in the order x, y, z, w.
	/// </summary>
	internal Vector4D(double x, double y, double z, double w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}
}
