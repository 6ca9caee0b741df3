/// <summary>
/// An integer point with value equality: the static comparisons and Equals all compare X and Y, and
/// the hash combines the same two values so that equal points hash alike.
/// </summary>
internal struct GridPoint
{
	private int x;

	private int y;

	internal static readonly GridPoint Empty;

	[System.Runtime.CompilerServices.SpecialName]
	public static bool Equality(GridPoint left, GridPoint right)
	{
		return left.GetX() == right.GetX() && left.GetY() == right.GetY();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public static bool Inequality(GridPoint left, GridPoint right)
	{
		return !GridPoint.Equality(left, right);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetX()
	{
		return this.x;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetX(int value)
	{
		this.x = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetY()
	{
		return this.y;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetY(int value)
	{
		this.y = value;
	}

	public override bool Equals(object obj)
	{
		bool result;
		// Only a boxed GridPoint can match; null or any other type yields false.
		if (obj is GridPoint)
		{
			GridPoint other = (GridPoint)obj;
			result = (this.GetX() == other.GetX() && this.GetY() == other.GetY());
		}
		else
		{
			result = false;
		}
		return result;
	}

	public override int GetHashCode()
	{
		return Hashing.Mix2(this.GetX(), this.GetY());
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEmpty()
	{
		return this.x == 0 && this.y == 0;
	}

	/// <summary>
	/// This changes the instance in place. If it is called on a copy, such as a value read from a
	/// list, the change is lost unless the copy is stored back.
	/// </summary>
	internal void Offset(int dx, int dy)
	{
		this.x += dx;
		this.y += dy;
	}

	internal GridPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}
