/// <summary>
/// A mutable pair of single-precision coordinates. The default value, also exposed as Empty, is (0,
/// 0), and IsEmpty reports that case.
/// </summary>
internal struct FloatPoint
{
	private float x;

	private float y;

	internal static readonly FloatPoint Empty;

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetX()
	{
		return this.x;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetX(float value)
	{
		this.x = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetY()
	{
		return this.y;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetY(float value)
	{
		this.y = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEmpty()
	{
		// This uses float equality, so negative zero also counts as empty, while a NaN coordinate
		// never does.
		return this.x == 0f && this.y == 0f;
	}

	internal FloatPoint(float x, float y)
	{
		this.x = x;
		this.y = y;
	}
}
