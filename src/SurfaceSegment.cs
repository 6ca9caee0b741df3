/*
 * Holds a rectangle painted with one solid color or with a two-color fill of some kind. The nested
 * appender takes rectangles in order and widens the current segment when the next one continues
 * its row in the same style. When the widened or new segment sits directly under the one before
 * it, with the same columns and style, it is folded into that earlier segment. Runs of matching
 * rectangles thus end up as fewer, larger segments. Render asks the context for the matching fill
 * and paints with it.
 */
using SpreadsheetGear;

internal class SurfaceSegment : TabBarElement
{
	private bool isSolid;

	private Color primaryColor;

	private Color secondaryColor;

	private FillKind fillKind;

	internal Color SecondaryColor()
	{
		return secondaryColor;
	}

	internal Color PrimaryColor()
	{
		return primaryColor;
	}

	internal FillKind Mode()
	{
		return fillKind;
	}

	internal bool IsSolid()
	{
		return isSolid;
	}

	internal override ElementKind GetElementKind()
	{
		return ElementKind.Segment;
	}

	/// <summary>
	/// Extends only when top and bottom match, this segment's right edge reaches or passes the
	/// rectangle's left, the segment is solid and the ARGB values match. For example, left 0 and
	/// width 10 followed by a rectangle at x 10 of width 5 gives width 15.
	/// </summary>
	internal bool TryExtendSolid(Color color, ref IntRectangle rect)
	{
		if (Top() == rect.GetY() && Bottom() == rect.GetBottom() && Right() >= rect.GetX() && isSolid && primaryColor.ToArgb() == color.ToArgb())
		{
			SetWidth(rect.GetRight() - Left());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same test as the solid case, plus the segment must be non-solid with the same fill kind and
	/// both colors equal by ARGB.
	/// </summary>
	internal bool TryExtendFill(FillKind kind, Color color1, Color color2, ref IntRectangle rect)
	{
		if (Top() == rect.GetY() && Bottom() == rect.GetBottom() && Right() >= rect.GetX() && !isSolid && fillKind == kind && primaryColor.ToArgb() == color1.ToArgb() && secondaryColor.ToArgb() == color2.ToArgb())
		{
			SetWidth(rect.GetRight() - Left());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stacks vertically: the left and right edges must match and this bottom must reach the
	/// other's top. For example, top 0 height 20 with the other ending at 40 gives height 40.
	/// </summary>
	internal bool TryMergeSolid(Color color, SurfaceSegment other)
	{
		if (Left() == other.Left() && Right() == other.Right() && Bottom() >= other.Top() && isSolid && primaryColor.ToArgb() == color.ToArgb())
		{
			SetHeight(other.Bottom() - Top());
			return true;
		}
		return false;
	}

	internal bool TryMergeFill(FillKind kind, Color color1, Color color2, SurfaceSegment other)
	{
		if (Left() == other.Left() && Right() == other.Right() && Bottom() >= other.Top() && !isSolid && fillKind == kind && primaryColor.ToArgb() == color1.ToArgb() && secondaryColor.ToArgb() == color2.ToArgb())
		{
			SetHeight(other.Bottom() - Top());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reset runs first so no state from earlier use of this pooled element survives.
	/// </summary>
	internal void InitializeSolid(Color color, ref IntRectangle rect)
	{
		Reset();
		isSolid = true;
		primaryColor = color;
		SetLeft(rect.GetX());
		SetTop(rect.GetY());
		SetWidth(rect.GetWidth());
		SetHeight(rect.GetHeight());
	}

	internal void InitializeFill(FillKind kind, Color color1, Color color2, ref IntRectangle rect)
	{
		Reset();
		isSolid = false;
		fillKind = kind;
		primaryColor = color1;
		secondaryColor = color2;
		SetLeft(rect.GetX());
		SetTop(rect.GetY());
		SetWidth(rect.GetWidth());
		SetHeight(rect.GetHeight());
	}

	internal override void Render(RenderContext context)
	{
		// A fresh fill is created from the context on every render.
		BorderStyle2 fill = ((!isSolid) ? context.CreateGradientFill(fillKind, primaryColor, secondaryColor) : context.CreateSolidFill(primaryColor));
		PaintWith(context, fill, null);
	}

	internal class SegmentAppender : UIElement.UIList<SurfaceSegment>.SurfaceList.Render
	{
		private SurfaceSegment current;

		private SurfaceSegment previous;

		/// <summary>
		/// Example: row one yields segment S1 spanning 0 to 20. Row two's first cell, 0 to 10,
		/// cannot extend S1, so it becomes S2. Its columns differ from S1, so no merge. The next
		/// cell widens S2 to 20, which now matches S1's columns, so S1 absorbs S2.
		/// </summary>
		internal void AppendSolid(Color color, ref IntRectangle rect)
		{
			if (current == null || !current.TryExtendSolid(color, ref rect))
			{
				previous = current;
				current = Add();
				current.InitializeSolid(color, ref rect);
			}
			if (previous != null && previous != current && previous.TryMergeSolid(color, current))
			{
				current = previous;
				// Decrementing the count drops the last added element, which is the one just
				// absorbed into the previous segment.
				base.Count--;
			}
		}

		internal void AppendFill(FillKind kind, Color color1, Color color2, ref IntRectangle rect)
		{
			if (current == null || !current.TryExtendFill(kind, color1, color2, ref rect))
			{
				previous = current;
				current = Add();
				current.InitializeFill(kind, color1, color2, ref rect);
			}
			if (previous != null && previous != current && previous.TryMergeFill(kind, color1, color2, current))
			{
				current = previous;
				base.Count--;
			}
		}

		internal override UIElement CreateUIElement()
		{
			return new SurfaceSegment();
		}

		internal override void Reset(int capacity)
		{
			// Clearing both references keeps a new pass from extending or merging into segments
			// left over from the last one.
			base.Reset(capacity);
			current = null;
			previous = null;
		}
	}
}
