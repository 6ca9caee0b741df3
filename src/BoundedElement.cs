/*
 * Places a UI element by a span of four edges: left and right are its x pair, top and bottom its y
 * pair. The nested line renderer takes pooled elements from its list, sets their edges and paints
 * each with a line style and no fill.
 */
using System;

internal class BoundedElement : UIElement
{
	internal class LineRenderer : UIElement.UIList<BoundedElement>
	{
		internal override UIElement CreateUIElement()
		{
			return new BoundedElement();
		}

		/// <summary>
		/// The element comes from the list's Add, then gets its edges, then is painted with a null
		/// fill and the given line.
		/// </summary>
		internal void AddElement(RenderContext context, LineStyle2 line, int left, int top, int right, int bottom)
		{
			BoundedElement element = Add();
			element.SetBounds(left, top, right, bottom);
			element.PaintWith(context, null, line);
		}

		/// <summary>
		/// Start maps to left and top, end to right and bottom, with no reordering; a line from
		/// (40,5) to (10,5) keeps left 40 and right 10.
		/// </summary>
		internal void AddFromPoints(RenderContext context, LineStyle2 line, GridPoint start, GridPoint end)
		{
			AddElement(context, line, start.GetX(), start.GetY(), end.GetX(), end.GetY());
		}
	}

	private Span bounds;

	internal Span Bounds()
	{
		return bounds;
	}

	internal override ElementKind GetElementKind()
	{
		return ElementKind.Bounded;
	}

	internal int GetLeft()
	{
		return bounds.GetX1();
	}

	internal void SetLeft(int value)
	{
		bounds.SetX1(value);
	}

	internal int GetRight()
	{
		return bounds.GetX2();
	}

	internal void SetRight(int value)
	{
		bounds.SetX2(value);
	}

	internal int GetTop()
	{
		return bounds.GetY1();
	}

	internal void SetTop(int value)
	{
		bounds.SetY1(value);
	}

	internal int GetBottom()
	{
		return bounds.GetY2();
	}

	internal void SetBottom(int value)
	{
		bounds.SetY2(value);
	}

	/// <summary>
	/// The source must be a BoundedElement or a subtype; its edges are copied after the base state.
	/// </summary>
	internal override void CopyFrom(UIElement source)
	{
		base.CopyFrom(source);
		BoundedElement element = source as BoundedElement;
		SetBounds(element.GetLeft(), element.GetTop(), element.GetRight(), element.GetBottom());
	}

	/// <summary>
	/// Base state is reset first, then the edges go back to the empty span.
	/// </summary>
	internal override void Initialize()
	{
		base.Initialize();
		bounds = Span.Empty;
	}

	internal void SetBounds(int left, int top, int right, int bottom)
	{
		bounds.SetAll(left, top, right, bottom);
	}

	internal void SetSize(int dx, int dy)
	{
		bounds.Translate(dx, dy);
	}
}
