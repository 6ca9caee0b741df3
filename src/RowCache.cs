/// <summary>
/// The fill handle of one pane: the small square at the bottom-right corner of a one-area
/// selection, and the range a drag of that handle has reached. Update takes the selection at each
/// paint; Draw paints the handle and the outline of the drag range.
/// </summary>
internal class RowCache
{
	private const int HandleSize = 7;

	private readonly SheetPainter painter;

	private CellRange source = Invalid();

	private CellRange drag = Invalid();

	private IntRectangle handle;

	internal RowCache(SheetPainter painter)
	{
		this.painter = painter;
	}

	/// <summary>
	/// The selection the handle belongs to; invalid when the selection has several areas.
	/// </summary>
	internal CellRange SourceRange()
	{
		return this.source;
	}

	/// <summary>
	/// The range the drag has reached; invalid while no drag is on.
	/// </summary>
	internal CellRange DragRange()
	{
		return this.drag;
	}

	/// <summary>
	/// Sets the range the drag has reached; returns whether it changed.
	/// </summary>
	internal bool SetDragRange(CellRange range)
	{
		if (this.drag.IsSameRangeRef(ref range))
		{
			return false;
		}
		this.drag = range;
		return true;
	}

	/// <summary>
	/// Ends a drag and takes the selection again.
	/// </summary>
	internal void ResetDrag()
	{
		this.drag = Invalid();
		this.Update();
	}

	internal IntRectangle GetSourceBounds()
	{
		if (!this.source.IsValid())
		{
			return IntRectangle.Empty;
		}
		return this.painter.GetSheetData().GetRangeBounds(this.source, true);
	}

	internal bool HitsFillHandle(int x, int y)
	{
		if (this.handle.IsEmpty())
		{
			return false;
		}
		IntRectangle target = this.handle;
		target.Inflate(1, 1);
		return target.Contains(x, y);
	}

	/// <summary>
	/// Takes the selection: a one-area selection gets a handle when its bottom-right cell is laid
	/// out in this pane.
	/// </summary>
	internal void Update()
	{
		ShapeLayoutInfo selection = ((IGridView)this.painter.GetOwner()).GetShapeLayoutInfo();
		this.handle = IntRectangle.Empty;
		if (selection == null || selection.GetAreaCount() != 1)
		{
			this.source = Invalid();
			return;
		}
		this.source = selection.GetAreas().GetItem(0);
		GridLayout layout = this.painter.GetSheetData();
		if (layout.Rows().FindPart(this.source.Bottom()) >= 0 && layout.Columns().FindPart(this.source.LastColumn()) >= 0)
		{
			IntRectangle bounds = layout.GetRangeBounds(this.source, false);
			this.handle = new IntRectangle(bounds.GetRight() - HandleSize / 2, bounds.GetBottom() - HandleSize / 2, HandleSize, HandleSize);
		}
	}

	/// <summary>
	/// Paints the outline of the drag range, then the handle over it.
	/// </summary>
	internal void Draw(RenderContext context)
	{
		if (this.drag.IsValid())
		{
			IntRectangle bounds = this.painter.GetSheetData().GetRangeBounds(this.drag, false);
			if (!bounds.IsEmpty())
			{
				context.StrokeRectangle(context.CreateLineWithWidth(SpreadsheetGear.SystemColors.WindowText, 2f), bounds);
			}
		}
		if (!this.handle.IsEmpty())
		{
			context.FillOutlineRect(context.CreateSolidFill(SpreadsheetGear.SystemColors.WindowText), context.CreateLine(SpreadsheetGear.SystemColors.Window), this.handle);
		}
	}

	private static CellRange Invalid()
	{
		return new CellRange(1, 1, 0, 0);
	}
}
