using SpreadsheetGear.Shapes;

/// <summary>
/// A shape's position when a move or resize drag starts: its edges in points and in view pixels,
/// and its flips. MoveShapes places the shapes from these, so an edge that did not move keeps
/// its exact point position.
/// </summary>
internal class RecordedShape
{
	private double left;
	private double top;
	private double right;
	private double bottom;
	private int leftPixel;
	private int topPixel;
	private int rightPixel;
	private int bottomPixel;
	private bool horizontalFlip;
	private bool verticalFlip;

	internal RecordedShape(IShape shape, int leftPixel, int topPixel, int rightPixel, int bottomPixel)
	{
		left = shape.Left;
		top = shape.Top;
		right = left + shape.Width;
		bottom = top + shape.Height;
		this.leftPixel = leftPixel;
		this.topPixel = topPixel;
		this.rightPixel = rightPixel;
		this.bottomPixel = bottomPixel;
		horizontalFlip = shape.HorizontalFlip;
		verticalFlip = shape.VerticalFlip;
	}

	internal double GetLeft()
	{
		return left;
	}

	internal double GetTop()
	{
		return top;
	}

	internal double GetRight()
	{
		return right;
	}

	internal double GetBottom()
	{
		return bottom;
	}

	internal int GetLeftPixel()
	{
		return leftPixel;
	}

	internal int GetTopPixel()
	{
		return topPixel;
	}

	internal int GetRightPixel()
	{
		return rightPixel;
	}

	internal int GetBottomPixel()
	{
		return bottomPixel;
	}

	internal bool GetHorizontalFlip()
	{
		return horizontalFlip;
	}

	internal bool GetVerticalFlip()
	{
		return verticalFlip;
	}
}
