using System;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

/// <summary>
/// The cell text of one visible row of a sheet view: one layout per cell that shows a value, kept
/// between passes and laid out again for the cells a pass marks as changed. Text that does not fit
/// its cell spills over the empty cells beside it.
/// </summary>
internal class RowRenderer : UIElement.ElementBase
{
	/// <summary>
	/// The rows of a sheet view, top to bottom, one per row the grid lays out.
	/// </summary>
	internal class RowCollection : UIElement.UIList<RowRenderer>.SurfaceList
	{
		private readonly SheetRenderer renderer;

		internal RowCollection(SheetRenderer renderer)
		{
			this.renderer = renderer;
		}

		internal override UIElement CreateUIElement()
		{
			return new RowRenderer();
		}

		/// <summary>
		/// Makes one row for each row of the grid's row track.
		/// </summary>
		internal void Begin(RenderState state)
		{
			this.SetCount(state.GetCellModel().GetRowTrack().GetCount());
			this.AssureItems();
		}

		/// <summary>
		/// Takes the rows past the track's end out of the context.
		/// </summary>
		internal void End(RenderState state)
		{
			this.RemoveUIElements(state.GetItem(), SortOrder2.RemoveEnd);
		}

		/// <summary>
		/// Draws the text of every row.
		/// </summary>
		internal void Paint(RenderState state)
		{
			RenderContext context = state.GetItem();
			this.SetUIElementSurface(context, true);
			for (int i = 0; i < this.Count; i++)
			{
				this[i].Paint(state);
			}
			this.ResetUIElementSurface(context, true);
		}

		/// <summary>
		/// Whether a formula cell now shows other text than it was laid out with.
		/// </summary>
		internal bool RenderCells(RenderState state)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].cells.AnyDisplayChange(state))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Whether text spilling over its neighbours lies in a row the sheet marked as changed, so
		/// the spill must be laid out again.
		/// </summary>
		internal bool CollectScrollShapes(RenderState state)
		{
			RangeIndex dirty = state.GetDirtyList();
			for (int i = 0; i < this.Count; i++)
			{
				RowRenderer row = this[i];
				if (!dirty.ContainsRow(row.rowIndex))
				{
					continue;
				}
				for (int j = 0; j < row.cells.Count; j++)
				{
					if (row.cells[j].IsOverflowing2())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Whether some text runs past the right edge of the view's cells.
		/// </summary>
		internal bool RenderWindow(RenderState state)
		{
			IntRectangle bounds = this.renderer.GetBounds();
			int right = bounds.GetX() + bounds.GetWidth();
			for (int i = 0; i < this.Count; i++)
			{
				RowRenderer row = this[i];
				for (int j = 0; j < row.cells.Count; j++)
				{
					if (row.cells[j].GetBounds().GetRight() > right)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	private readonly CellLayout2.CellLayoutList cells;

	private int rowIndex = -1;

	private int top;

	private int height;

	internal RowRenderer()
	{
		this.cells = new CellLayout2.CellLayoutList();
	}

	internal int GetRowIndex()
	{
		return this.rowIndex;
	}

	/// <summary>
	/// Starts the row's pass; a row that now shows another sheet row or moved drops its layouts.
	/// </summary>
	internal void BeginRow(RenderState state, int rowIndex, int top, int height)
	{
		if (rowIndex != this.rowIndex || top != this.top || height != this.height)
		{
			this.cells.Reset(0);
		}
		this.rowIndex = rowIndex;
		this.top = top;
		this.height = height;
	}

	/// <summary>
	/// Lays out the text of a changed cell. The cell gives the format, the area is the cell or the
	/// merged area it starts; a merged area is laid out once, at its top-left cell.
	/// </summary>
	internal void AddCell(RenderState state, IRange cell, IRange area, int column, ref IntRectangle bounds)
	{
		this.RemoveCell(column);
		int row = area.Row;
		int first = area.Column;
		bool merged = area.RowCount > 1 || area.ColumnCount > 1;
		if (merged && (row != this.rowIndex || first != column))
		{
			return;
		}
		IValue value = state.GetValues()[row, first];
		if (value == null)
		{
			return;
		}
		Worksheet2 sheet = state.GetSheet();
		ViewMetrics metrics = state.GetLayoutInfo();
		int last = first + area.ColumnCount - 1;
		int width = bounds.GetWidth();
		int cellHeight = bounds.GetHeight();
		if (merged)
		{
			width = sheet.SumColumnWidthPixelsInRange(metrics, first, last);
			cellHeight = sheet.SumRowHeightPixelsInRange(metrics, row, row + area.RowCount - 1);
		}
		CellLayout2 layout = this.cells.Add();
		// A pooled layout keeps the state of its last cell until it is reset.
		layout.Reset();
		layout.SetStart(row, first);
		layout.Place(bounds.GetX(), bounds.GetY(), width, cellHeight);
		layout.IsMerged(merged);
		layout.IsShrinkToFit(((Worksheet2.CellArea)cell).ShrinkToFit);
		// A neighbour that shows a value keeps the text from spilling toward it.
		layout.IsIndented(HasContent(state, row, last + 1));
		layout.IsRightAligned(HasContent(state, row, first - 1));
		layout.ApplyAlignment(state, cell, value);
		layout.LayoutText(state, cell);
		if (!merged && layout.IsBottomEdge())
		{
			this.Spill(state, layout, row, first, last);
		}
	}

	/// <summary>
	/// Widens a layout whose text is wider than its cell over the empty cells it spills into:
	/// right for left-aligned text, left for right-aligned text, both ways for centred text.
	/// </summary>
	private void Spill(RenderState state, CellLayout2 layout, int row, int first, int last)
	{
		int need = (int)Math.Ceiling(layout.get_WidthLimit()) - layout.Width();
		if (need <= 0)
		{
			return;
		}
		HAlign align = layout.get_HorizontalAlign();
		bool toRight = align != HAlign.Right;
		bool toLeft = align == HAlign.Right || align == HAlign.Center || align == HAlign.CenterAcrossSelection;
		if (toRight && toLeft)
		{
			need = (need + 1) / 2;
		}
		Worksheet2 sheet = state.GetSheet();
		ViewMetrics metrics = state.GetLayoutInfo();
		int extraRight = 0;
		if (toRight)
		{
			for (int c = last + 1; extraRight < need && c <= SpreadsheetLimits.MaxColumnIndex && !HasContent(state, row, c); c++)
			{
				extraRight += sheet.GetColumnWidthPixels(metrics, c);
			}
		}
		int extraLeft = 0;
		if (toLeft)
		{
			for (int c = first - 1; extraLeft < need && c >= 0 && !HasContent(state, row, c); c--)
			{
				extraLeft += sheet.GetColumnWidthPixels(metrics, c);
			}
		}
		if (extraLeft + extraRight == 0)
		{
			return;
		}
		layout.Place(layout.Left() - extraLeft, layout.Top(), layout.Width() + extraLeft + extraRight, layout.Height());
		layout.IsOverflowing(true);
		layout.UpdateBounds(state);
	}

	private static bool HasContent(RenderState state, int row, int column)
	{
		if (column < 0 || column > SpreadsheetLimits.MaxColumnIndex)
		{
			return false;
		}
		return state.GetValues()[row, column] != null;
	}

	/// <summary>
	/// Drops the layout that starts at the column, if the row has one.
	/// </summary>
	private void RemoveCell(int column)
	{
		for (int i = 0; i < this.cells.Count; i++)
		{
			CellLayout2 layout = this.cells[i];
			// RowStart gives the column the layout starts at.
			if (layout.RowStart() == column)
			{
				for (int j = i + 1; j < this.cells.Count; j++)
				{
					this.cells[j - 1] = this.cells[j];
				}
				this.cells[this.cells.Count - 1] = null;
				this.cells.Count--;
				this.cells.AddRecyclable(layout);
				return;
			}
		}
	}

	/// <summary>
	/// Ends the row's pass: layouts dropped by the pass leave the context.
	/// </summary>
	internal void EndRow(RenderState state)
	{
		this.cells.RemoveUIElements(state.GetItem(), SortOrder2.RemoveEnd);
	}

	/// <summary>
	/// Draws the row's text; spilled text also tells the grid where no gridline belongs.
	/// </summary>
	internal void Paint(RenderState state)
	{
		RenderContext context = state.GetItem();
		state.BeginCell(this);
		this.cells.UpdateCells(state);
		for (int i = 0; i < this.cells.Count; i++)
		{
			CellLayout2 layout = this.cells[i];
			if (!layout.IsBorderCell())
			{
				layout.Render(context);
			}
		}
		state.EndCell();
	}
}
