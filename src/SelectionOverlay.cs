/*
 * Draws a selection overlay made of up to two bands and a dotted line between two grid points onto
 * a render context. Callers store state through SetEndpoints and SetBands, and Render rebuilds
 * line and fill elements from that state only when the pending kind is Stale, clearing the
 * previous elements first. With frozen panes, each band becomes a single dashed line running to
 * the view's edge instead of an outlined, shaded rectangle.
 */
using SpreadsheetGear.Shapes;

internal class SelectionOverlay : UIElement.ElementBase
{
	#region Fields

	/// <summary>
	/// Supplies the sheet bounds used to place bands and the frozen flag that Render checks.
	/// </summary>
	private SheetContext sheetContext;

	/// <summary>
	/// Holds the shaded band fills; Reset clears it at the start of each render.
	/// </summary>
	private TabBarElement.TabBarElementList fillElements = new TabBarElement.TabBarElementList();
	/// <summary>
	/// Holds the band edges and the dotted endpoint line; Reset also clears it at the start of each
	/// render.
	/// </summary>
	private BoundedElement.LineRenderer lineRenderer = new BoundedElement.LineRenderer();

	private IntRectangle rowBand;
	private IntRectangle columnBand;

	private GridPoint startPoint;
	private GridPoint endPoint;

	/// <summary>
	/// Same value as the band width and height that SetBands writes.
	/// </summary>
	private const int BandSize = 5;

	#endregion

	#region Constructors

	internal SelectionOverlay(SheetContext context)
	{
		sheetContext = context;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Returns true only when both the start point and the end point are non-empty, and Render
	/// draws the dotted line only in that case.
	/// </summary>
	internal bool AreEndpointsEmpty()
	{
		return !this.startPoint.IsEmpty() && !this.endPoint.IsEmpty();
	}
	/// <summary>
	/// Returns true when the column band is non-empty, which is the case when SetBands last showed
	/// it.
	/// </summary>
	internal bool IsColumnBandEmpty()
	{
		return !this.columnBand.IsEmpty();
	}

	/// <summary>
	/// Returns true when the row band is non-empty, which is the case when SetBands last showed it.
	/// </summary>
	internal bool IsRowBandEmpty()
	{
		return !this.rowBand.IsEmpty();
	}

	#endregion

	/// <summary>
	/// If both points equal the stored ones, state is left unchanged and false is returned;
	/// otherwise both are stored and true is returned, so the result tells the caller whether
	/// anything moved.
	/// </summary>
	internal bool SetEndpoints(GridPoint start, GridPoint end)
	{
		if (!(GridPoint.Inequality(startPoint, start) || GridPoint.Inequality(endPoint, end)))
		{
			return false;
		}
		this.startPoint = start;
		this.endPoint = end;
		return true;
	}

	/// <summary>
	/// The column band sits at columnX, is 5 wide and spans the sheet's height; the row band sits
	/// at rowY, is 5 high and spans the sheet's width. For example, columnX 120 with top 20 and
	/// height 400 gives a band at (120, 20) sized 5 by 400. A hidden band becomes
	/// IntRectangle.Empty, and Render skips it.
	/// </summary>
	internal void SetBands(bool showColumnBand, bool showRowBand, int columnX, int rowY)
	{
		if (showColumnBand)
		{
			this.columnBand.SetX(columnX);
			this.columnBand.SetY(this.sheetContext.GetTop());
			this.columnBand.SetWidth(5);
			this.columnBand.SetHeight(this.sheetContext.GetHeight());
		}
		else
		{
			this.columnBand = IntRectangle.Empty;
		}
		if (showRowBand)
		{
			this.rowBand.SetX(this.sheetContext.GetLeft());
			this.rowBand.SetY(rowY);
			this.rowBand.SetWidth(this.sheetContext.GetWidth());
			this.rowBand.SetHeight(5);
		}
		else
		{
			this.rowBand = IntRectangle.Empty;
		}
	}

	/// <summary>
	/// Does nothing unless the pending kind is Stale.
	/// </summary>
	internal void Render(PendingState pendingState)
	{
		Track pendingKind = pendingState.PendingKind();
		if (pendingKind == Track.Stale)
		{
			RenderContext context = pendingState.PendingTarget();
			base.CompleteFrom(context, true);
			// Clears both element lists so that bands and lines from an earlier render are not
			// drawn twice.
			this.Reset();
			// With frozen panes each band is drawn as one dashed line running to the view's edge,
			// and the shaded fill is skipped.
			bool singleLine = this.sheetContext.IsFrozen();
			if (this.IsRowBandEmpty())
			{
				int left = this.rowBand.GetX();
				int top = this.rowBand.GetY();
				if (singleLine)
				{
					int right = this.sheetContext.GetBounds().GetRight();
					LineStyle2 liveLine = context.GetLineForKind(FillMode2.Dashed);
					// Frozen: one dashed horizontal line at the band's top, from its left to the
					// view's right edge.
					this.lineRenderer.AddElement(context, liveLine, left, top, right, top);
				}
				else
				{
					int right = this.rowBand.GetRight();
					int bottom = this.rowBand.GetBottom();
					LineStyle2 edgeLine = context.GetLineForKind(FillMode2.Solid);
					// Not frozen: solid top and bottom edges spanning the band's own width.
					this.lineRenderer.AddElement(context, edgeLine, left, top, right, top);
					this.lineRenderer.AddElement(context, edgeLine, left, bottom, right, bottom);
				}
			}
			if (this.IsColumnBandEmpty())
			{
				int left = this.columnBand.GetX();
				int top = this.columnBand.GetY();
				if (singleLine)
				{
					int bottom = this.sheetContext.GetBounds().GetBottom();
					LineStyle2 liveLine = context.GetLineForKind(FillMode2.Dashed);
					// Frozen: one dashed vertical line at the band's left, from its top to the
					// view's bottom edge.
					this.lineRenderer.AddElement(context, liveLine, left, top, left, bottom);
				}
				else
				{
					int right = this.columnBand.GetRight();
					int bottom = this.columnBand.GetBottom();
					LineStyle2 edgeLine = context.GetLineForKind(FillMode2.Solid);
					this.lineRenderer.AddElement(context, edgeLine, left, top, left, bottom);
					this.lineRenderer.AddElement(context, edgeLine, right, top, right, bottom);
				}
			}
			if (this.IsRowBandEmpty() && !singleLine)
			{
				BorderStyle2 rowFill = context.GetFillForKind(BorderKind.Shaded);
				// The fill starts one unit below the band's top and is one unit shorter, so it
				// sits below the top edge line.
				this.fillElements.AddElement(context, rowFill, this.rowBand.GetX(), this.rowBand.GetY() + 1, this.rowBand.GetWidth(), this.rowBand.GetHeight() - 1);
			}
			if (this.IsColumnBandEmpty() && !singleLine)
			{
				BorderStyle2 columnFill = context.GetFillForKind(BorderKind.Shaded);
				// The fill starts one unit right of the band's left and is one unit narrower, so
				// it sits beside the left edge line.
				this.fillElements.AddElement(context, columnFill, this.columnBand.GetX() + 1, this.columnBand.GetY(), this.columnBand.GetWidth() - 1, this.columnBand.GetHeight());
			}
			if (this.AreEndpointsEmpty())
			{
				LineStyle2 pointLine = context.GetLineForKind(FillMode2.Dotted);
				this.lineRenderer.AddFromPoints(context, pointLine, this.startPoint, this.endPoint);
			}
			this.Remove(context, SortOrder2.Ascending);
			base.DetachFrom(context, true);
		}
	}

	/// <summary>
	/// Clears both element lists to zero entries.
	/// </summary>
	internal override void Reset()
	{
		this.fillElements.Reset(0);
		this.lineRenderer.Reset(0);
	}

	/// <summary>
	/// Ignores the order argument and always passes Ascending to both lists.
	/// </summary>
	internal override void Remove(RenderContext context, SortOrder2 order)
	{
		this.fillElements.RemoveUIElements(context, SortOrder2.Ascending);
		this.lineRenderer.RemoveUIElements(context, SortOrder2.Ascending);
	}
}
