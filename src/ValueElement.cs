/// <summary>
/// Adds a float scale and a start and end index to a bounded element. SetValues sets the edges and
/// these three at once. CopyFrom copies them after the base copy, and Initialize zeroes them after
/// the base reset, so the source passed to CopyFrom must be a ValueElement.
/// </summary>
internal class ValueElement : BoundedElement
{
	private float scale;

	private int startIndex;

	private int endIndex;

	internal float Scale()
	{
		return scale;
	}

	internal int StartIndex()
	{
		return startIndex;
	}

	internal int EndIndex()
	{
		return endIndex;
	}

	internal override ElementKind GetElementKind()
	{
		return ElementKind.Value;
	}

	internal override void CopyFrom(UIElement source)
	{
		base.CopyFrom(source);
		ValueElement element = source as ValueElement;
		scale = element.Scale();
		startIndex = element.StartIndex();
		endIndex = element.EndIndex();
	}

	internal override void Initialize()
	{
		base.Initialize();
		scale = 0f;
		endIndex = 0;
		startIndex = 0;
	}

	internal void SetValues(int left, int top, int right, int bottom, int start, int end, float factor)
	{
		SetBounds(left, top, right, bottom);
		scale = factor;
		startIndex = start;
		endIndex = end;
	}
}
