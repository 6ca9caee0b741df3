/*
 * Gives UI elements a rectangle of integer bounds with accessors, placement, offset and reset. The
 * sheet tab bar uses it for its own area and its scroll buttons, and TabBarElementList creates
 * placed, filled rectangles.
 */
using SpreadsheetGear;
using System;

internal class TabBarElement : UIElement
{
	internal class TabBarElementList : UIList<TabBarElement>
	{
		internal override UIElement CreateUIElement()
		{
			return new TabBarElement();
		}

		/// <summary>
		/// Takes an element from the list, places it, and paints it with the fill and no line.
		/// </summary>
		internal void AddElement(RenderContext context, BorderStyle2 fill, int x, int y, int width, int height)
		{
			TabBarElement element = this.Add();
			element.Place(x, y, width, height);
			element.PaintWith(context, fill, null);
		}
	}
	private IntRectangle bounds;

	[System.Runtime.CompilerServices.SpecialName]
	internal int Bottom()
	{
		return this.bounds.GetBottom();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Height()
	{
		return this.bounds.GetHeight();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetHeight(int height)
	{
		this.bounds.SetHeight(height);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEmpty()
	{
		return this.bounds.IsEmpty();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetMargin()
	{
		// Returns the left edge of the bounds.
		return this.bounds.GetLeft();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle GetBounds()
	{
		return this.bounds;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Right()
	{
		return this.bounds.GetRight();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetExtent()
	{
		// Returns the top edge of the bounds.
		return this.bounds.GetTop();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override ElementKind GetElementKind()
	{
		return ElementKind.Rectangle;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Width()
	{
		return this.bounds.GetWidth();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetWidth(int width)
	{
		this.bounds.SetWidth(width);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Left()
	{
		return this.bounds.GetX();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLeft(int left)
	{
		this.bounds.SetX(left);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Top()
	{
		return this.bounds.GetY();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetTop(int top)
	{
		this.bounds.SetY(top);
	}

	internal bool Contains(int x, int y)
	{
		return this.bounds.Contains(x, y);
	}

	internal override void CopyFrom(UIElement source)
	{
		// The source must be a TabBarElement; its bounds are copied through Place, so an
		// overriding Place also runs.
		base.CopyFrom(source);
		TabBarElement other = source as TabBarElement;
		this.Place(other.Left(), other.Top(), other.Width(), other.Height());
	}

	internal override void Reset()
	{
		// Bounds are cleared through the virtual ResetBounds after the base reset.
		base.Reset();
		this.ResetBounds();
	}

	internal virtual void ResetBounds()
	{
		this.bounds = IntRectangle.Empty;
	}

	internal override void Offset(int dx, int dy)
	{
		// Moves the base element and the bounds by the same amount so they stay together.
		base.Offset(dx, dy);
		this.bounds.Offset(dx, dy);
	}

	/// <summary>
	/// Virtual: NavigationButton overrides it to rebuild its arrow each time it is placed.
	/// </summary>
	internal virtual void Place(int x, int y, int width, int height)
	{
		this.SetLeft(x);
		this.SetTop(y);
		this.SetWidth(width);
		this.SetHeight(height);
	}

	internal void AssignBounds(IntRectangle bounds)
	{
		this.bounds = bounds;
	}

	internal void AssignBoundsFrom(FloatRectangle bounds)
	{
		// Rounds a float rectangle to integer bounds through IntRectangle.Round.
		this.bounds = IntRectangle.Round(bounds);
	}
}
