/// <summary>
/// Keeps two sets of rectangles for a selection: items, 6×6 grab squares placed at chosen corners
/// and edge midpoints of a rectangle, and handles, four 7-pixel strips framing an enlarged
/// rectangle. Reset clears the items and sets inset mode, AddHandles or AddHandlesWithFlags fill
/// them, and ComputeHandles overwrites the four strips. FindItemAt and FindHandleAt hit-test each
/// set, and DrawItems and DrawHandles paint them; the strips persist across Reset until recomputed.
/// </summary>
internal class SelectionHandles
{
	private System.Collections.Generic.List<LayoutRegion> items;

	private System.Collections.Generic.List<IntRectangle> handles;

	private bool useInset;

	internal SelectionHandles()
	{
		items = new System.Collections.Generic.List<LayoutRegion>();
		// Four empty placeholders let ComputeHandles assign by index 0 to 3 and let the finder and
		// painter loops run before any strips are computed.
		handles = new System.Collections.Generic.List<IntRectangle>(4);
		for (int i = 0; i < 4; i++)
		{
			handles.Add(IntRectangle.Empty);
		}
	}

	internal bool HasItems()
	{
		return items.Count > 0;
	}

	internal bool UseInset()
	{
		return useInset;
	}

	internal void UseInset(bool value)
	{
		useInset = value;
	}

	internal void AddHandlesWithFlags(IntRectangle bounds, DrawFlags flags, bool enabled)
	{
		// In inset mode the squares are placed on a rectangle grown by 4 on each side.
		if (UseInset())
		{
			bounds.Inflate(4, 4);
		}
		// Flags are tested in a fixed order, so items end up ordered from top-left to
		// bottom-right, the order in which FindItemAt tests them.
		if ((flags & DrawFlags.TopLeft) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.TopLeft, enabled));
		}
		if ((flags & DrawFlags.TopCenter) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.TopCenter, enabled));
		}
		if ((flags & DrawFlags.TopRight) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.TopRight, enabled));
		}
		if ((flags & DrawFlags.MiddleLeft) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.MiddleLeft, enabled));
		}
		if ((flags & DrawFlags.MiddleRight) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.MiddleRight, enabled));
		}
		if ((flags & DrawFlags.BottomLeft) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.BottomLeft, enabled));
		}
		if ((flags & DrawFlags.BottomCenter) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.BottomCenter, enabled));
		}
		if ((flags & DrawFlags.BottomRight) != 0)
		{
			items.Add(CreateHandle(bounds, HandlePosition.BottomRight, enabled));
		}
	}

	internal void AddHandles(IntRectangle bounds, DrawFlags flags)
	{
		AddHandlesWithFlags(bounds, flags, enabled: true);
	}

	internal IntRectangle FindHandleAt(int x, int y)
	{
		for (int i = 0; i < handles.Count; i++)
		{
			IntRectangle handle = handles[i];
			if (handle.Contains(x, y))
			{
				return handle;
			}
		}
		return IntRectangle.Empty;
	}

	internal LayoutRegion FindItemAt(int x, int y)
	{
		for (int i = 0; i < items.Count; i++)
		{
			LayoutRegion result = items[i];
			// Disabled squares are never hit; enabled ones get a 2-pixel margin on each side, so a
			// 6-pixel square tests as 10 pixels wide.
			if (!result.GetEnabled())
			{
				continue;
			}
			IntRectangle bounds = result.GetBounds();
			bounds.Inflate(2, 2);
			if (bounds.Contains(x, y))
			{
				return result;
			}
		}
		return LayoutRegion.Empty;
	}

	internal void Reset(bool inset)
	{
		items.Clear();
		UseInset(inset);
	}

	internal void DrawItems(RenderContext context)
	{
		// Fill and pen are created only when at least one square exists; each square is painted in
		// the window color and outlined in the window-text color.
		if (HasItems())
		{
			BorderStyle2 fill = context.CreateSolidFill(SpreadsheetGear.SystemColors.Window);
			LineStyle2 line = context.CreateLine(SpreadsheetGear.SystemColors.WindowText);
			for (int i = 0; i < items.Count; i++)
			{
				IntRectangle bounds = items[i].GetBounds();
				context.OutlineRectangle(fill, line, bounds);
			}
		}
	}

	internal void DrawHandles(RenderContext context)
	{
		// A 50 percent pattern of window and window-text colors fills all four strips,
		// placeholders included.
		BorderStyle2 fill = context.CreateGradientFill(FillKind.Percent50, SpreadsheetGear.SystemColors.Window, SpreadsheetGear.SystemColors.WindowText);
		for (int i = 0; i < handles.Count; i++)
		{
			context.FillRectangle(fill, handles[i]);
		}
	}

	internal void ComputeHandles(IntRectangle bounds)
	{
		// Grows the rectangle by 7, then lays 7-pixel strips along its left, right, top and bottom
		// edges, each spanning the full height or width.
		bounds.Inflate(7, 7);
		int left = bounds.GetX();
		int top = bounds.GetY();
		int right = bounds.GetRight();
		int bottom = bounds.GetBottom();
		int width = bounds.GetWidth();
		int height = bounds.GetHeight();
		handles[0] = new IntRectangle(left, top, 7, height);
		handles[1] = new IntRectangle(right + 1 - 7, top, 7, height);
		handles[2] = new IntRectangle(left, top, width, 7);
		handles[3] = new IntRectangle(left, bottom + 1 - 7, width, 7);
	}

	private LayoutRegion CreateHandle(IntRectangle bounds, HandlePosition position, bool enabled)
	{
		int x = bounds.GetX();
		int y = bounds.GetY();
		int right = bounds.GetRight();
		int bottom = bounds.GetBottom();
		// Integer midpoints truncate, e.g. x 10 and right 111 give 60.
		int centerX = (x + right) / 2;
		int centerY = (y + bottom) / 2;
		// Starts from the top-left corner, which TopLeft keeps because no case handles it, and
		// moves x or y to the middle or the far edge.
		switch (position)
		{
		case HandlePosition.TopCenter:
			x = centerX;
			break;
		case HandlePosition.TopRight:
			x = right;
			break;
		case HandlePosition.MiddleLeft:
			y = centerY;
			break;
		case HandlePosition.MiddleRight:
			x = right;
			y = centerY;
			break;
		case HandlePosition.BottomLeft:
			y = bottom;
			break;
		case HandlePosition.BottomCenter:
			x = centerX;
			y = bottom;
			break;
		case HandlePosition.BottomRight:
			x = right;
			y = bottom;
			break;
		}
		// Subtracting 3 centers the 6-pixel square on the chosen point, e.g. a point at x 60
		// yields a square starting at 57.
		x -= 3;
		y -= 3;
		return new LayoutRegion(new IntRectangle(x, y, 6, 6), position, enabled);
	}
}
