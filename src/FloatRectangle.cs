/// <summary>
/// A mutable single-precision rectangle stored as an origin plus a size. Left and Top read the
/// origin, and Right and Bottom add the size, so every edge is derived from the four stored fields.
/// It can be built from an IntRectangle or from edge coordinates.
/// </summary>
public struct FloatRectangle
{
	private float x;

	private float y;

	private float width;

	private float height;

	internal static readonly FloatRectangle Empty;

	internal static FloatRectangle FromLTRB(float left, float top, float right, float bottom)
	{
		// Width and height are right minus left and bottom minus top, with no reordering, so
		// FromLTRB(10, 0, 4, 5) gives width -6.
		return new FloatRectangle(left, top, right - left, bottom - top);
	}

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
	internal float GetWidth()
	{
		return this.width;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetWidth(float value)
	{
		this.width = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetHeight()
	{
		return this.height;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetHeight(float value)
	{
		this.height = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetLeft()
	{
		return this.x;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetRight()
	{
		return this.x + this.width;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetTop()
	{
		return this.y;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetBottom()
	{
		return this.y + this.height;
	}

	internal void Inflate(float dx, float dy)
	{
		// Each side moves out by dx or dy, so the size grows by twice the amount: (10, 10, 5, 5)
		// inflated by (2, 1) becomes (8, 9, 9, 7). Negative amounts shrink it.
		this.SetX(this.GetX() - dx);
		this.SetY(this.GetY() - dy);
		this.SetWidth(this.GetWidth() + 2f * dx);
		this.SetHeight(this.GetHeight() + 2f * dy);
	}

	internal FloatRectangle(float x, float y, float width, float height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	/// <summary>
	/// Each integer field is widened to float.
	/// </summary>
	internal FloatRectangle(IntRectangle rectangle)
	{
		this.x = rectangle.GetX();
		this.y = rectangle.GetY();
		this.width = rectangle.GetWidth();
		this.height = rectangle.GetHeight();
	}
}
