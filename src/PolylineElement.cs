/*
 * A UI element holding an ordered list of grid points. The nested factory lets a UIList create
 * instances, and Reset empties the point list after the base reset so that a reused element starts
 * with no points.
 */
using System.Collections.Generic;

internal class PolylineElement : UIElement
{
	internal class PolylineElementFactory : UIElement.UIList<PolylineElement>
	{
		internal override UIElement CreateUIElement()
		{
			UIElement result = new PolylineElement();
			return result;
		}
	}

	private List<GridPoint> points = new List<GridPoint>();

	[System.Runtime.CompilerServices.SpecialName]
	internal List<GridPoint> GetPoints()
	{
		// This returns the live list, so callers that change it change the element.
		return this.points;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override ElementKind GetElementKind()
	{
		return ElementKind.Polyline;
	}

	internal void AddPoint(int x, int y)
	{
		this.points.Add(new GridPoint(x, y));
	}

	internal override void CopyFrom(UIElement source)
	{
		base.CopyFrom(source);
	}

	internal override void Reset()
	{
		base.Reset();
		this.points.Clear();
	}
}
