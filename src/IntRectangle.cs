/*
 * An integer rectangle kept as an origin plus a size, with value equality, hashing, rounding from
 * FloatRectangle and set operations. Right and Bottom are the origin plus the size. Point tests
 * treat them as exclusive edges, while nesting tests treat them as inclusive. Intersect and Union
 * return new values, while IntersectWith, Inflate and Offset change the instance in place.
 */
using System;

public struct IntRectangle
{
	private int x;

	private int y;

	private int width;

	private int height;

	internal static readonly IntRectangle Empty;

	[System.Runtime.CompilerServices.SpecialName]
	public static bool Equality(IntRectangle left, IntRectangle right)
	{
		return left.GetX() == right.GetX() && left.GetY() == right.GetY() && left.GetWidth() == right.GetWidth() && left.GetHeight() == right.GetHeight();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public static bool Inequality(IntRectangle left, IntRectangle right)
	{
		return !IntRectangle.Equality(left, right);
	}

	public override bool Equals(object obj)
	{
		bool result;
		if (!(obj is IntRectangle))
		{
			result = false;
		}
		else
		{
			IntRectangle other = (IntRectangle)obj;
			result = (other.GetX() == this.GetX() && other.GetY() == this.GetY() && other.GetWidth() == this.GetWidth() && other.GetHeight() == this.GetHeight());
		}
		return result;
	}

	public static IntRectangle FromLTRB(int left, int top, int right, int bottom)
	{
		// The checked subtraction throws OverflowException when the width or height does not fit
		// in an int, for example right = int.MaxValue with left = -1.
		return new IntRectangle(left, top, checked(right - left), checked(bottom - top));
	}

	public override int GetHashCode()
	{
		// Y, Width and Height are rotated left by 13, 26 and 7 bits before the XOR, so equal
		// values in different fields do not cancel out; without the rotation, X = Y = 5 would XOR
		// to zero.
		return this.GetX() ^ (this.GetY() << 13 | (int)((uint)this.GetY() >> 19)) ^ (this.GetWidth() << 26 | (int)((uint)this.GetWidth() >> 6)) ^ (this.GetHeight() << 7 | (int)((uint)this.GetHeight() >> 25));
	}

	public static IntRectangle Round(FloatRectangle value)
	{
		// Each field is rounded on its own with Math.Round's default midpoint-to-even rule, so 2.5
		// becomes 2 and 3.5 becomes 4. The right edge is not rounded separately.
		return new IntRectangle((int)Math.Round((double)value.GetX()), (int)Math.Round((double)value.GetY()), (int)Math.Round((double)value.GetWidth()), (int)Math.Round((double)value.GetHeight()));
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetX()
	{
		return this.x;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetX(int value)
	{
		this.x = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetY()
	{
		return this.y;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetY(int value)
	{
		this.y = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetWidth()
	{
		return this.width;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetWidth(int value)
	{
		this.width = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetHeight()
	{
		return this.height;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetHeight(int value)
	{
		this.height = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetLeft()
	{
		return this.x;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetRight()
	{
		return this.x + this.width;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetTop()
	{
		return this.y;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public int GetBottom()
	{
		return this.y + this.height;
	}

	public bool Contains(int px, int py)
	{
		// Left and top edges are inclusive and right and bottom edges exclusive: (0, 0, 10, 10)
		// contains (9, 9) but not (10, 0).
		return this.GetX() <= px && px < this.GetRight() && this.GetY() <= py && py < this.GetBottom();
	}

	public bool ContainsRectangle(IntRectangle other)
	{
		// Every edge compares inclusively, so a rectangle contains itself.
		return this.GetX() <= other.GetX() && other.GetRight() <= this.GetRight() && this.GetY() <= other.GetY() && other.GetBottom() <= this.GetBottom();
	}

	public void Inflate(int dx, int dy)
	{
		this.SetX(this.GetX() - dx);
		this.SetY(this.GetY() - dy);
		this.SetWidth(this.GetWidth() + 2 * dx);
		this.SetHeight(this.GetHeight() + 2 * dy);
	}

	public void IntersectWith(IntRectangle other)
	{
		// Intersect is symmetric in its arguments; its result, possibly Empty, replaces all four
		// fields.
		IntRectangle intersection = IntRectangle.Intersect(other, this);
		this.SetX(intersection.GetX());
		this.SetY(intersection.GetY());
		this.SetWidth(intersection.GetWidth());
		this.SetHeight(intersection.GetHeight());
	}

	public static IntRectangle Intersect(IntRectangle a, IntRectangle b)
	{
		int left;
		if (a.GetX() > b.GetX())
		{
			left = a.GetX();
		}
		else
		{
			left = b.GetX();
		}
		int right;
		if (a.GetRight() < b.GetRight())
		{
			right = a.GetRight();
		}
		else
		{
			right = b.GetRight();
		}
		int top;
		if (a.GetY() > b.GetY())
		{
			top = a.GetY();
		}
		else
		{
			top = b.GetY();
		}
		int bottom;
		if (a.GetBottom() < b.GetBottom())
		{
			bottom = a.GetBottom();
		}
		else
		{
			bottom = b.GetBottom();
		}
		IntRectangle result;
		// Touching rectangles pass this test with equal edges and yield a zero-width or
		// zero-height result at the shared edge; for example, (0, 0, 5, 5) and (5, 0, 5, 5) give
		// (5, 0, 0, 5). Only a real gap returns Empty.
		if (right >= left && bottom >= top)
		{
			result = new IntRectangle(left, top, checked(right - left), checked(bottom - top));
		}
		else
		{
			result = IntRectangle.Empty;
		}
		return result;
	}

	public bool IntersectsWith(IntRectangle other)
	{
		// The strict comparisons mean rectangles that only share an edge do not intersect here,
		// even though Intersect returns a zero-size rectangle for them.
		return other.GetX() < this.GetRight() && this.GetX() < other.GetRight() && other.GetY() < this.GetBottom() && this.GetY() < other.GetBottom();
	}

	public void Offset(int dx, int dy)
	{
		this.x += dx;
		this.y += dy;
	}

	public static IntRectangle Union(IntRectangle a, IntRectangle b)
	{
		int left;
		if (a.GetX() < b.GetX())
		{
			left = a.GetX();
		}
		else
		{
			left = b.GetX();
		}
		int right;
		if (a.GetRight() > b.GetRight())
		{
			right = a.GetRight();
		}
		else
		{
			right = b.GetRight();
		}
		int top;
		if (a.GetY() < b.GetY())
		{
			top = a.GetY();
		}
		else
		{
			top = b.GetY();
		}
		int bottom;
		if (a.GetBottom() > b.GetBottom())
		{
			bottom = a.GetBottom();
		}
		else
		{
			bottom = b.GetBottom();
		}
		// Empty inputs are not skipped, so a union with Empty stretches the result to include (0,
		// 0).
		return new IntRectangle(left, top, checked(right - left), checked(bottom - top));
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsEmpty()
	{
		// This is true only when all four fields are zero; a zero-size rectangle elsewhere, such
		// as (3, 4, 0, 0), is not empty.
		return this.height == 0 && this.width == 0 && this.x == 0 && this.y == 0;
	}

	internal IntRectangle(int x, int y, int width, int height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}
}
