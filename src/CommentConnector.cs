/// <summary>
/// The leader line from a comment box to the cell it belongs to, with an arrow head at the cell
/// end.
/// </summary>
internal class CommentConnector : UIElement
{
	private Span line;

	private int arrowSize;

	internal override ElementKind GetElementKind()
	{
		return ElementKind.Bounded;
	}

	/// <summary>
	/// The line runs from the anchor (x1, y1) to the box (x2, y2). It is drawn before the box's
	/// own offset is applied, so it stays in view coordinates; the offset (minus the box's
	/// corner) is not applied to it.
	/// </summary>
	internal void SetLine(int x1, int y1, int x2, int y2, int offsetX, int offsetY, int arrowSize)
	{
		line = new Span(x1, y1, x2, y2);
		this.arrowSize = arrowSize;
	}

	internal Span GetLine()
	{
		return line;
	}

	internal int GetArrowSize()
	{
		return arrowSize;
	}

	/// <summary>
	/// Takes the drawn line away.
	/// </summary>
	internal void Invalidate(RenderContext context, SortOrder2 mode)
	{
		line = Span.Empty;
		Remove(context, mode);
	}
}
