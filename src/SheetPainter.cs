/// <summary>
/// Paints one pane of the sheet: its rows through the owning pane's layout, with the selection and
/// pending marked ranges drawn first when the host view asks. Render runs between CompleteFrom and
/// DetachFrom. It updates the row cache, draws the selection fill and borders, the cached cells and
/// the marked ranges under the cell-area rectangle, and then renders the rows within the pane's
/// viewport. The range set is reused on each paint to build the selection fill region.
/// </summary>
internal class SheetPainter : UIElement.ElementBase
{
	private CellHitInfo owner;
	private RowCache cellWriter;
	private RangeSet rangeSet;

	internal SheetPainter(CellHitInfo hitInfo)
	{
		this.owner = hitInfo;
		this.cellWriter = new RowCache(this);
		this.rangeSet = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal RowCache GetCellWriter()
	{
		return this.cellWriter;
	}
	/// <summary>
	/// Example: a clipped viewport at 0,0 of 100×50 becomes 1,1 of 99×49.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle GetCellBounds()
	{
		IntRectangle result = this.GetSheetData().ClipToCells(this.GetCurrentCell());
		result.SetX(result.GetX() + 1);
		result.SetY(result.GetY() + 1);
		result.SetWidth(result.GetWidth() - 1);
		result.SetHeight(result.GetHeight() - 1);
		return result;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal FormatStyle GetFormatting()
	{
		return this.GetOwner().GetLayout();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal CellHitInfo GetOwner()
	{
		return this.owner;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal GridLayout GetSheetData()
	{
		return this.GetOwner().GetRangeView();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle GetCurrentCell()
	{
		return this.GetOwner().GetViewport();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal IApplicationWindow GetRenderer()
	{
		return this.GetHostView().GetHost();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal SheetContext GetHostView()
	{
		return this.GetOwner().GetView();
	}
	/// <summary>
	/// Highlighted ranges are inflated by 5, 5 when the renderer uses thick selection.
	/// </summary>
	internal IntRectangle GetCellArea(CellRange range, bool highlighted)
	{
		IntRectangle result = this.GetSheetData().GetRangeBounds(range, false);
		if (highlighted && this.GetRenderer().GetThickSelection())
		{
			result.Inflate(5, 5);
		}
		return result;
	}
	internal override void Render(RenderContext context)
	{
		this.CompleteFrom(context, true);
		context.Begin();
		this.GetCellWriter().Update();
		ShapeLayoutInfo selection = this.GetHostView().EnsureCellSelection();
		// Highlighting needs both RequiresRefresh and IsTargetCompatible. SetHighlighted records
		// the outcome even when nothing was drawn.
		bool showSelection = this.GetHostView().RequiresRefresh();
		bool highlight = showSelection && this.GetHostView().IsTargetCompatible();
		// The selection is drawn within the cell area, inside its top-left grid line.
		if (showSelection)
		{
			context.RemoveRect(this.GetCellBounds());
			if (highlight)
			{
				this.DrawSelection(context, selection);
				this.GetCellWriter().Draw(context);
			}
			this.DrawMarkedRanges(context);
			context.ClearRects();
		}
		selection.SetHighlighted(highlight);
		context.AddRect(this.GetCurrentCell());
		this.GetFormatting().RenderRows(context);
		context.ClearRects();
		this.DetachFrom(context, true);
	}
	private void DrawRangeBorders(RenderContext context, ShapeLayoutInfo info, bool highlighted)
	{
		RangeIndex ranges = info.GetAreas();
		for (int i = 0; i < info.GetAreaCount(); i++)
		{
			CellRange range = ranges.GetItem(i);
			IntRectangle bounds = this.GetCellArea(range, highlighted);
			if (highlighted)
			{
				context.ApplyLine(bounds, context.GetLineForKind(FillMode2.const_4));
			}
			else
			{
				context.DrawBorderPair(bounds, context.GetFillForKind(BorderKind.const_9), context.GetFillForKind(BorderKind.const_10));
			}
		}
	}
	private void DrawMarkedRanges(RenderContext context)
	{
		ShapeLayoutInfo info = this.GetHostView().PendingSelection();
		this.DrawRangeBorders(context, info, false);
	}
	/// <summary>
	/// Outline mode draws only highlighted borders. Otherwise the selected areas go into rangeSet,
	/// minus the active cell when the pane has focus, and each non-empty rectangle, one unit wider
	/// and taller, is clipped onto the surface before a single fill. Afterwards, one area gets a
	/// highlighted border, while several areas get a rectangle inset by 2 around the active cell.
	/// </summary>
	private void DrawSelection(RenderContext context, ShapeLayoutInfo selection)
	{
		if (this.GetRenderer().GetOutlineSelection())
		{
			this.DrawRangeBorders(context, selection, true);
			return;
		}
		RangeIndex ranges = selection.GetAreas();
		CellRange activeRange = selection.GetActiveCell();
		bool hasFocus = this.GetOwner().HasActivePaneFocus();
		int count = ranges.Count();
		this.rangeSet.Clear();
		for (int i = 0; i < count; i++)
		{
			this.rangeSet.Add(ranges.GetItem(i));
		}
		if (hasFocus)
		{
			this.rangeSet.Subtract(activeRange);
		}
		DrawingSurface surface = context.CreateSurface();
		try
		{
			surface.Clear();
			RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(this.rangeSet);
			while (enumerator.MoveNext())
			{
				CellRange range;
				enumerator.GetCurrent(out range);
				IntRectangle bounds = this.GetCellArea(range, false);
				if (!bounds.IsEmpty())
				{
					int size = bounds.GetWidth();
					bounds.SetWidth(size + 1);
					size = bounds.GetHeight();
					bounds.SetHeight(size + 1);
					surface.SetClipRect(bounds);
				}
			}
			BorderStyle2 fill = context.GetFillForKind(BorderKind.const_8);
			context.FillSurface(fill, surface);
		}
		finally
		{
			surface.Flush();
		}
		if (count == 1)
		{
			this.DrawRangeBorders(context, selection, true);
			return;
		}
		if (count > 1)
		{
			IntRectangle activeBounds = this.GetCellArea(activeRange, false);
			if (!activeBounds.IsEmpty())
			{
				activeBounds.Inflate(-2, -2);
				context.StrokeRectangle(context.CreateLine(SpreadsheetGear.SystemColors.WindowText), activeBounds);
			}
		}
	}
}
