using System;
using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// The rows and columns one pane shows: which sheet rows and columns lie in the pane's cell area,
/// starting at the view's scroll position, and at which pixel (client coordinates) each begins.
/// It answers hit tests and cell bounds, steps the scroll position, and records how the last
/// layout moved the cells (the change record) so that painting can shift pixels instead of
/// redrawing.
/// </summary>
internal class GridLayout
{
	/// <summary>
	/// The layout along one direction: rows (top to bottom) or columns (left to right).
	/// </summary>
	internal sealed class Axis
	{
		private readonly GridLayout owner;

		private readonly bool rows;

		private readonly GridParts.Track parts = new GridParts.Track();

		private readonly List<int> positions = new List<int>();

		private int start;

		private int lastFull = -1;

		private int origin;

		private int extent;

		private int size;

		private int min;

		private int max;

		internal Axis(GridLayout owner, bool rows)
		{
			this.owner = owner;
			this.rows = rows;
		}

		internal GridParts.Track GetParts()
		{
			return this.parts;
		}

		internal int GetStart()
		{
			return this.start;
		}

		internal int GetOrigin()
		{
			return this.origin;
		}

		internal int GetExtent()
		{
			return this.extent;
		}

		/// <summary>
		/// Pixels covered by the laid-out parts, the last one included even when the pane cuts it.
		/// </summary>
		internal int GetSize()
		{
			return this.size;
		}

		internal int GetFirst()
		{
			return this.parts.GetFirst();
		}

		internal int GetLast()
		{
			return this.parts.GetLast();
		}

		internal int GetLastFull()
		{
			return this.lastFull;
		}

		internal int GetMin()
		{
			return this.min;
		}

		internal int GetMax()
		{
			return this.max;
		}

		/// <summary>
		/// Whether answering for points or indexes outside the laid-out parts has to measure the
		/// sheet, which needs the workbook set lock: true unless the parts run from the first to the
		/// last index the view may show.
		/// </summary>
		internal bool RequiresLock()
		{
			return this.start > this.min || this.parts.IsEmpty() || this.GetLast() < this.max;
		}

		/// <summary>
		/// Lays out from the start index until the pane's extent is filled or the view's last index
		/// is reached. Hidden rows or columns (size 0) take no part. A printed page (a view that is
		/// not a screen) takes only parts that fit whole, but always at least one.
		/// </summary>
		internal void Layout(ViewMetrics metrics, int start, int min, int max, int origin, int extent, bool wholeOnly)
		{
			this.parts.Clear();
			this.positions.Clear();
			this.start = start;
			this.min = min;
			this.max = max;
			this.origin = origin;
			this.extent = extent;
			this.lastFull = -1;
			int end = origin + extent;
			int position = origin;
			for (int index = start; index <= max && position < end; index++)
			{
				int partSize = this.owner.GetSize(metrics, this.rows, index);
				if (partSize <= 0)
				{
					continue;
				}
				bool whole = position + partSize <= end;
				if (!whole && wholeOnly && !this.parts.IsEmpty())
				{
					break;
				}
				this.parts.Add(index, partSize);
				this.positions.Add(position);
				if (whole)
				{
					this.lastFull = index;
				}
				position += partSize;
			}
			this.size = position - origin;
		}

		/// <summary>
		/// Position in the parts list of the part with the index, or -1.
		/// </summary>
		internal int FindPart(int index)
		{
			int low = 0;
			int high = this.parts.GetCount() - 1;
			while (low <= high)
			{
				int middle = (low + high) / 2;
				int partIndex = this.parts.GetPart(middle).GetIndex();
				if (partIndex == index)
				{
					return middle;
				}
				if (partIndex < index)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Pixel of the part at a position in the parts list.
		/// </summary>
		internal int GetPartPosition(int part)
		{
			return this.positions[part];
		}

		/// <summary>
		/// Pixel at which the index begins. An index inside the laid-out span that is hidden begins
		/// where the next shown part does. Outside the span the position is measured from the sheet
		/// when extend is set, and else cut to the span's first or end pixel.
		/// </summary>
		internal int GetPosition(int index, bool extend, ref ViewMetrics metrics)
		{
			if (this.parts.IsEmpty() || index < this.GetFirst())
			{
				if (index >= this.start)
				{
					return this.origin;
				}
				if (!extend)
				{
					return this.origin;
				}
				return this.origin - this.owner.SumSizes(ref metrics, this.rows, index, this.start - 1);
			}
			int count = this.parts.GetCount();
			if (index > this.GetLast())
			{
				int end = this.origin + this.size;
				if (!extend || index == this.GetLast() + 1)
				{
					return end;
				}
				return end + this.owner.SumSizes(ref metrics, this.rows, this.GetLast() + 1, index - 1);
			}
			for (int part = 0; part < count; part++)
			{
				if (this.parts.GetPart(part).GetIndex() >= index)
				{
					return this.positions[part];
				}
			}
			return this.origin + this.size;
		}

		/// <summary>
		/// The index under a pixel. Pixels before or after the laid-out parts are measured from the
		/// sheet, never past the view's first or last index.
		/// </summary>
		internal int GetIndexAt(int pixel, ref ViewMetrics metrics)
		{
			int count = this.parts.GetCount();
			if (count > 0 && pixel >= this.origin)
			{
				for (int part = 0; part < count; part++)
				{
					GridParts item = this.parts.GetPart(part);
					if (pixel < this.positions[part] + item.GetSize())
					{
						return item.GetIndex();
					}
				}
				int index = this.GetLast();
				int position = this.origin + this.size;
				while (index < this.max)
				{
					int next = index + 1;
					int partSize = this.owner.GetSize(this.owner.Measure(ref metrics), this.rows, next);
					index = next;
					if (partSize > 0)
					{
						if (pixel < position + partSize)
						{
							return index;
						}
						position += partSize;
					}
				}
				return this.max;
			}
			else
			{
				int index = this.start;
				int position = this.origin;
				while (index > this.min && pixel < position)
				{
					index--;
					position -= this.owner.GetSize(this.owner.Measure(ref metrics), this.rows, index);
				}
				if (count == 0 && pixel >= this.origin)
				{
					return this.start;
				}
				return index;
			}
		}

		/// <summary>
		/// The start index that makes the index the last part shown whole, or the index itself when
		/// it does not fit whole.
		/// </summary>
		internal int GetStartForLast(ViewMetrics metrics, int index)
		{
			return this.GetStartBefore(metrics, index, this.owner.GetSize(metrics, this.rows, index), this.extent);
		}

		/// <summary>
		/// The start index that makes the index begin at the pixel, or as near below it as whole
		/// parts allow.
		/// </summary>
		internal int GetStartForPixel(ViewMetrics metrics, int index, int pixel)
		{
			return this.GetStartBefore(metrics, index, 0, pixel - this.origin);
		}

		private int GetStartBefore(ViewMetrics metrics, int index, int used, int available)
		{
			int result = index;
			int total = used;
			for (int previous = index - 1; previous >= this.min; previous--)
			{
				int partSize = this.owner.GetSize(metrics, this.rows, previous);
				if (partSize <= 0)
				{
					continue;
				}
				if (total + partSize > available)
				{
					break;
				}
				total += partSize;
				result = previous;
			}
			return result;
		}

		/// <summary>
		/// The index count shown parts away from the start, forward or back, skipping hidden ones
		/// and stopping at the view's first or last index.
		/// </summary>
		internal int Step(ViewMetrics metrics, int count, bool forward)
		{
			int index = this.start;
			while (count > 0)
			{
				int next = forward ? index + 1 : index - 1;
				if (next < this.min || next > this.max)
				{
					break;
				}
				index = next;
				if (this.owner.GetSize(metrics, this.rows, index) > 0)
				{
					count--;
				}
			}
			return index;
		}
	}

	private readonly SheetRenderer renderer;

	private readonly Axis rows;

	private readonly Axis columns;

	private readonly RowFlags change = new RowFlags();

	private IntRectangle clientBounds;

	internal GridLayout(SheetRenderer renderer)
	{
		this.renderer = renderer;
		this.rows = new Axis(this, true);
		this.columns = new Axis(this, false);
	}

	internal IGridView GetView()
	{
		return this.renderer.GetHostView();
	}

	internal Axis Rows()
	{
		return this.rows;
	}

	internal Axis Columns()
	{
		return this.columns;
	}

	/// <summary>
	/// The pane's cell area at the last layout.
	/// </summary>
	internal IntRectangle GetClientBounds()
	{
		return this.clientBounds;
	}

	internal int GetLeft()
	{
		return this.columns.GetOrigin();
	}

	internal int GetTop()
	{
		return this.rows.GetOrigin();
	}

	internal int GetWidth()
	{
		return this.columns.GetSize();
	}

	internal int GetHeight()
	{
		return this.rows.GetSize();
	}

	/// <summary>
	/// Pixel of the grid line after the last laid-out row.
	/// </summary>
	internal int GetBottom()
	{
		return this.GetTop() + this.GetHeight();
	}

	/// <summary>
	/// Pixel of the grid line after the last laid-out column.
	/// </summary>
	internal int GetRight()
	{
		return this.GetLeft() + this.GetWidth();
	}

	internal GridParts.Track GetColumnTrack()
	{
		return this.columns.GetParts();
	}

	internal GridParts.Track GetRowTrack()
	{
		return this.rows.GetParts();
	}

	/// <summary>
	/// First row laid out, or -1 when none is.
	/// </summary>
	internal int GetFirstRow()
	{
		return this.rows.GetFirst();
	}

	/// <summary>
	/// The row the layout starts at (the scroll row); it may be hidden.
	/// </summary>
	internal int GetStartRow()
	{
		return this.rows.GetStart();
	}

	internal int GetFirstColumn()
	{
		return this.columns.GetFirst();
	}

	internal int GetStartColumn()
	{
		return this.columns.GetStart();
	}

	/// <summary>
	/// Last row laid out, also when the pane cuts it; -1 when none is.
	/// </summary>
	internal int GetLastRow()
	{
		return this.rows.GetLast();
	}

	internal int GetLastColumn()
	{
		return this.columns.GetLast();
	}

	/// <summary>
	/// Last row the pane shows whole, or -1.
	/// </summary>
	internal int GetLastFullRow()
	{
		return this.rows.GetLastFull();
	}

	internal int GetLastFullColumn()
	{
		return this.columns.GetLastFull();
	}

	/// <summary>
	/// The row a following page starts at: after the last row shown whole, and never before the
	/// row after the start.
	/// </summary>
	internal int GetNextRow()
	{
		return Math.Max(this.rows.GetLastFull(), this.rows.GetStart()) + 1;
	}

	internal int GetNextColumn()
	{
		return Math.Max(this.columns.GetLastFull(), this.columns.GetStart()) + 1;
	}

	/// <summary>
	/// The last row shown whole, or the start row when none is.
	/// </summary>
	internal int GetEndRow()
	{
		return Math.Max(this.rows.GetLastFull(), this.rows.GetStart());
	}

	internal int GetEndColumn()
	{
		return Math.Max(this.columns.GetLastFull(), this.columns.GetStart());
	}

	/// <summary>
	/// How the last layout moved the cells; reset once painting has used it.
	/// </summary>
	internal RowFlags GetChange()
	{
		return this.change;
	}

	/// <summary>
	/// The rows and columns laid out; false when the pane shows none.
	/// </summary>
	internal bool GetVisibleRange(ref CellRange range)
	{
		if (this.rows.GetParts().IsEmpty() || this.columns.GetParts().IsEmpty())
		{
			return false;
		}
		range = new CellRange(this.GetFirstRow(), this.GetFirstColumn(), this.GetLastRow(), this.GetLastColumn());
		return true;
	}

	/// <summary>
	/// The part of the rectangle that lies over the laid-out cells.
	/// </summary>
	internal IntRectangle ClipToCells(IntRectangle bounds)
	{
		return IntRectangle.Intersect(bounds, new IntRectangle(this.GetLeft(), this.GetTop(), this.GetWidth(), this.GetHeight()));
	}

	/// <summary>
	/// The part of the rectangle that lies in the pane's cell area.
	/// </summary>
	internal IntRectangle ToClient(IntRectangle bounds)
	{
		return IntRectangle.Intersect(bounds, this.clientBounds);
	}

	/// <summary>
	/// Pixel bounds of the range, from the grid line before its first cell to the one after its
	/// last. With extend, edges outside the laid-out cells are measured from the sheet; without it
	/// they are cut to the laid-out cells, and a range that shows no laid-out cell gives an empty
	/// rectangle.
	/// </summary>
	internal IntRectangle GetRangeBounds(CellRange range, bool extend)
	{
		if (!extend && !this.IsVisible(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn()))
		{
			return IntRectangle.Empty;
		}
		ViewMetrics metrics = null;
		try
		{
			int left = this.columns.GetPosition(range.FirstColumn(), extend, ref metrics);
			int right = this.columns.GetPosition(range.LastColumn() + 1, extend, ref metrics);
			int top = this.rows.GetPosition(range.Top(), extend, ref metrics);
			int bottom = this.rows.GetPosition(range.Bottom() + 1, extend, ref metrics);
			return IntRectangle.FromLTRB(left, top, right, bottom);
		}
		finally
		{
			this.EndMeasure(metrics);
		}
	}

	internal IntRectangle GetRangeBounds(IRange range, bool extend)
	{
		return this.GetRangeBounds(new CellRange(range.Row, range.Column, range.Row + range.RowCount - 1, range.Column + range.ColumnCount - 1), extend);
	}

	/// <summary>
	/// Whether the cell's row and column are both laid out.
	/// </summary>
	internal bool ContainsCell(IRange cell)
	{
		return this.rows.FindPart(cell.Row) >= 0 && this.columns.FindPart(cell.Column) >= 0;
	}

	/// <summary>
	/// Whether the range shares a laid-out row and a laid-out column span with the layout.
	/// </summary>
	internal bool IsVisible(int top, int firstColumn, int bottom, int lastColumn)
	{
		if (this.rows.GetParts().IsEmpty() || this.columns.GetParts().IsEmpty())
		{
			return false;
		}
		return top <= this.GetLastRow() && bottom >= this.GetFirstRow() && firstColumn <= this.GetLastColumn() && lastColumn >= this.GetFirstColumn();
	}

	/// <summary>
	/// Whether a change to the heights of the rows would move or resize what the pane shows: the
	/// rows lie between the start row and the last laid-out row.
	/// </summary>
	internal bool ShowsRows(int firstRow, int lastRow)
	{
		int last = this.rows.GetParts().IsEmpty() ? this.rows.GetMax() : this.GetLastRow();
		return firstRow <= last && lastRow >= this.rows.GetStart();
	}

	/// <summary>
	/// Whether the current row heights differ from those laid out, counting rows that were hidden
	/// and shown since.
	/// </summary>
	internal bool HaveRowHeightsChanged(ViewMetrics metrics)
	{
		GridParts.Track parts = this.rows.GetParts();
		int part = 0;
		int last = parts.IsEmpty() ? this.rows.GetStart() : this.GetLastRow();
		for (int row = this.rows.GetStart(); row <= last; row++)
		{
			int height = this.GetSize(metrics, true, row);
			if (part < parts.GetCount() && parts.GetPart(part).GetIndex() == row)
			{
				if (height != parts.GetPart(part).GetSize())
				{
					return true;
				}
				part++;
			}
			else if (height > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Marks the laid-out part of the range for a redraw; with wholeRows the laid-out part of its
	/// rows, since text can overflow into neighbouring cells. Returns whether anything was marked.
	/// </summary>
	internal bool InvalidateCells(SheetModel model, int top, int firstColumn, int bottom, int lastColumn, bool wholeRows)
	{
		if (!this.IsVisible(top, firstColumn, bottom, lastColumn))
		{
			return false;
		}
		int clippedTop = Math.Max(top, this.GetFirstRow());
		int clippedBottom = Math.Min(bottom, this.GetLastRow());
		if (wholeRows)
		{
			model.MarkCellRange(clippedTop, this.GetFirstColumn(), clippedBottom, this.GetLastColumn());
		}
		else
		{
			model.MarkCellRange(clippedTop, Math.Max(firstColumn, this.GetFirstColumn()), clippedBottom, Math.Min(lastColumn, this.GetLastColumn()));
		}
		return true;
	}

	/// <summary>
	/// Marks the laid-out part of the rows for a redraw, across every laid-out column.
	/// </summary>
	internal void InvalidateRows(SheetModel model, int top, int bottom)
	{
		if (this.IsVisible(top, this.GetFirstColumn(), bottom, this.GetLastColumn()))
		{
			model.MarkCellRange(Math.Max(top, this.GetFirstRow()), this.GetFirstColumn(), Math.Min(bottom, this.GetLastRow()), this.GetLastColumn());
		}
	}

	/// <summary>
	/// Whether the point lies over the laid-out cells, grid line after the last cell included.
	/// </summary>
	internal bool IsInCells(int x, int y)
	{
		return x >= this.GetLeft() && x <= this.GetRight() && y >= this.GetTop() && y <= this.GetBottom() && this.GetWidth() > 0 && this.GetHeight() > 0;
	}

	/// <summary>
	/// The cell under the point; points outside the laid-out cells give the cell there on the
	/// sheet, within the rows and columns the view may show.
	/// </summary>
	internal CellPosition GetCellAt(int x, int y)
	{
		ViewMetrics metrics = null;
		try
		{
			return new CellPosition(this.rows.GetIndexAt(y, ref metrics), this.columns.GetIndexAt(x, ref metrics));
		}
		finally
		{
			this.EndMeasure(metrics);
		}
	}

	internal CellPosition GetCellAt(int x, int y, out IntRectangle bounds)
	{
		CellPosition cell = this.GetCellAt(x, y);
		bounds = this.GetRangeBounds(new CellRange(cell.Row(), cell.Column()), true);
		return cell;
	}

	/// <summary>
	/// The column before the index when it is hidden, as the part to unhide by dragging its edge;
	/// null when that column is shown.
	/// </summary>
	internal GridParts GetHiddenColumnBefore(ViewMetrics metrics, int index)
	{
		int column = index - 1;
		if (column >= this.GetView().GetFirstColumn() && this.GetSize(metrics, false, column) == 0)
		{
			return new GridParts(column, 0);
		}
		return null;
	}

	internal GridParts GetHiddenRowBefore(ViewMetrics metrics, int index)
	{
		int row = index - 1;
		if (row >= this.GetView().GetFirstRow() && this.GetSize(metrics, true, row) == 0)
		{
			return new GridParts(row, 0);
		}
		return null;
	}

	/// <summary>
	/// The scroll column that shows the column whole at the right of the pane.
	/// </summary>
	internal int GetScrollColumnFor(ViewMetrics metrics, int column)
	{
		return this.columns.GetStartForLast(metrics, column);
	}

	internal int GetScrollRowFor(ViewMetrics metrics, int row)
	{
		return this.rows.GetStartForLast(metrics, row);
	}

	/// <summary>
	/// The scroll column that puts the column at pixel x.
	/// </summary>
	internal int GetScrollColumnAt(ViewMetrics metrics, int column, int x)
	{
		return this.columns.GetStartForPixel(metrics, column, x);
	}

	internal int GetScrollRowAt(ViewMetrics metrics, int row, int y)
	{
		return this.rows.GetStartForPixel(metrics, row, y);
	}

	internal int ClampScrollColumn(int column)
	{
		return CommonHelpers.ClampToRange(this.GetView().GetFirstColumn(), column, this.GetView().GetLastColumn());
	}

	internal int ClampScrollRow(int row)
	{
		return CommonHelpers.ClampToRange(this.GetView().GetFirstRow(), row, this.GetView().GetLastRow());
	}

	/// <summary>
	/// Steps the view's scroll row (vertical) or column. None steps back and Step forward by the
	/// amount of shown rows or columns, or by a page with page set; Thumb goes to the amount. The
	/// axis is then marked for a new layout, which records the move.
	/// </summary>
	internal void Scroll(bool vertical, ScrollControllerBase.ScrollMode mode, bool page, int amount)
	{
		IGridView view = this.GetView();
		Axis axis = vertical ? this.rows : this.columns;
		int start = vertical ? view.GetScrollRow() : view.GetScrollColumn();
		int target;
		ViewMetrics metrics = view.BeginGraphics();
		try
		{
			switch (mode)
			{
				case ScrollControllerBase.ScrollMode.Thumb:
					target = amount;
					break;
				case ScrollControllerBase.ScrollMode.Step:
					if (page)
					{
						target = Math.Max(axis.GetLastFull(), start) + 1;
					}
					else
					{
						target = axis.Step(metrics, amount, true);
					}
					break;
				default:
					if (page)
					{
						target = start > axis.GetMin() ? axis.GetStartForLast(metrics, start - 1) : start;
					}
					else
					{
						target = axis.Step(metrics, amount, false);
					}
					break;
			}
		}
		finally
		{
			view.EndGraphics();
		}
		if (vertical)
		{
			target = this.ClampScrollRow(target);
			if (target != start)
			{
				view.SetScrollRow(target);
				// The column kind of the pane's redraw state belongs to the row direction.
				this.renderer.GetOptions().SetAxisKind(this, AlignKind.Left, true, target);
			}
		}
		else
		{
			target = this.ClampScrollColumn(target);
			if (target != start)
			{
				view.SetScrollColumn(target);
				this.renderer.GetOptions().SetAxisKind(this, AlignKind.Left, false, target);
			}
		}
	}

	/// <summary>
	/// Lays out the directions the pane's redraw state marks (both after a full invalidation, one
	/// after a scroll step) and records the change.
	/// </summary>
	internal void Update(ViewMetrics metrics)
	{
		CellCalcState state = this.renderer.GetOptions();
		this.Layout(metrics, state.HasSecondaryAxis(), state.HasPrimaryAxis());
		// Bottom marks the layout itself (it sets both directions); both are laid out now.
		state.ClearPrimaryFlags(BorderFlags.Bottom);
	}

	/// <summary>
	/// Lays out the rows only, when they are marked.
	/// </summary>
	internal void UpdateRows(ViewMetrics metrics)
	{
		this.Layout(metrics, this.renderer.GetOptions().HasSecondaryAxis(), false);
	}

	private void Layout(ViewMetrics metrics, bool layoutRows, bool layoutColumns)
	{
		if (!layoutRows && !layoutColumns)
		{
			return;
		}
		CellCalcState state = this.renderer.GetOptions();
		IGridView view = this.GetView();
		IntRectangle bounds = this.renderer.GetBounds();
		bool boundsChanged = !IntRectangle.Equality(bounds, this.clientBounds);
		bool rowStep = layoutRows && state.GetColumnKind() == AlignKind.Left;
		bool columnStep = layoutColumns && state.GetRowKind() == AlignKind.Left;
		Snapshot oldRows = new Snapshot(this.rows);
		Snapshot oldColumns = new Snapshot(this.columns);
		this.clientBounds = bounds;
		bool wholeOnly = !view.ShowsComments();
		if (layoutRows)
		{
			this.rows.Layout(metrics, view.GetScrollRow(), view.GetFirstRow(), view.GetLastRow(), bounds.GetY(), bounds.GetHeight(), wholeOnly);
			state.ResetColumnIndex();
		}
		if (layoutColumns)
		{
			this.columns.Layout(metrics, view.GetScrollColumn(), view.GetFirstColumn(), view.GetLastColumn(), bounds.GetX(), bounds.GetWidth(), wholeOnly);
			state.ResetRowIndex();
		}
		bool rowsMoved = !oldRows.Matches(this.rows);
		bool columnsMoved = !oldColumns.Matches(this.columns);
		CellRange visible = default(CellRange);
		bool any = this.GetVisibleRange(ref visible);
		if (!rowsMoved && !columnsMoved && !boundsChanged)
		{
			this.change.SetUnchanged();
		}
		else if (!boundsChanged && rowsMoved && !columnsMoved && rowStep && any)
		{
			this.RecordShift(true, oldRows, visible);
		}
		else if (!boundsChanged && columnsMoved && !rowsMoved && columnStep && any)
		{
			this.RecordShift(false, oldColumns, visible);
		}
		else
		{
			this.change.SetRedraw(visible, any);
		}
	}

	/// <summary>
	/// Records a scroll step along one direction. The parts both layouts show keep their pixels,
	/// moved by the distance between the old and the new start; what comes into view is drawn
	/// anew, and so is a part the old layout cut at the pane edge.
	/// </summary>
	private void RecordShift(bool vertical, Snapshot old, CellRange visible)
	{
		Axis axis = vertical ? this.rows : this.columns;
		int newStart = axis.GetFirst();
		int oldStart = old.First;
		int origin = axis.GetOrigin();
		int extent = axis.GetExtent();
		int distance;
		if (newStart > oldStart)
		{
			int oldPart = old.Find(newStart);
			distance = oldPart < 0 ? extent : old.Positions[oldPart] - origin;
		}
		else
		{
			int newPart = axis.FindPart(oldStart);
			distance = newPart < 0 ? extent : axis.GetPartPosition(newPart) - origin;
		}
		if (distance <= 0 || distance >= extent)
		{
			this.change.SetRedraw(visible, true);
			return;
		}
		int kept = extent - distance;
		IntRectangle source;
		IntRectangle destination;
		int copiedFrom;
		int copiedTo;
		if (newStart > oldStart)
		{
			copiedFrom = origin;
			copiedTo = origin + kept;
			source = vertical ? new IntRectangle(this.clientBounds.GetX(), origin + distance, this.clientBounds.GetWidth(), kept) : new IntRectangle(origin + distance, this.clientBounds.GetY(), kept, this.clientBounds.GetHeight());
			destination = vertical ? new IntRectangle(this.clientBounds.GetX(), origin, this.clientBounds.GetWidth(), kept) : new IntRectangle(origin, this.clientBounds.GetY(), kept, this.clientBounds.GetHeight());
		}
		else
		{
			copiedFrom = origin + distance;
			copiedTo = origin + extent;
			source = vertical ? new IntRectangle(this.clientBounds.GetX(), origin, this.clientBounds.GetWidth(), kept) : new IntRectangle(origin, this.clientBounds.GetY(), kept, this.clientBounds.GetHeight());
			destination = vertical ? new IntRectangle(this.clientBounds.GetX(), origin + distance, this.clientBounds.GetWidth(), kept) : new IntRectangle(origin + distance, this.clientBounds.GetY(), kept, this.clientBounds.GetHeight());
		}
		int exposedFirst = -1;
		int exposedLast = -1;
		int edgeFirst = -1;
		int edgeLast = -1;
		int keptFirst = -1;
		int keptLast = -1;
		GridParts.Track parts = axis.GetParts();
		for (int part = 0; part < parts.GetCount(); part++)
		{
			int index = parts.GetPart(part).GetIndex();
			int begin = axis.GetPartPosition(part);
			int end = begin + parts.GetPart(part).GetSize();
			if (end <= copiedFrom || begin >= copiedTo)
			{
				exposedFirst = exposedFirst < 0 ? index : exposedFirst;
				exposedLast = index;
			}
			else if (begin < copiedFrom || end > copiedTo || old.IsCut(index))
			{
				edgeFirst = edgeFirst < 0 ? index : edgeFirst;
				edgeLast = index;
			}
			else
			{
				keptFirst = keptFirst < 0 ? index : keptFirst;
				keptLast = index;
			}
		}
		this.change.SetShift(vertical, newStart - oldStart, keptFirst, keptLast, source, destination, Span(visible, vertical, exposedFirst, exposedLast), Span(visible, vertical, edgeFirst, edgeLast));
	}

	/// <summary>
	/// The visible range narrowed to the span of rows (vertical) or columns; an invalid range when
	/// the span is empty.
	/// </summary>
	private static CellRange Span(CellRange visible, bool vertical, int first, int last)
	{
		if (first < 0)
		{
			return new CellRange(1, 1, 0, 0);
		}
		if (vertical)
		{
			return new CellRange(first, visible.FirstColumn(), last, visible.LastColumn());
		}
		return new CellRange(visible.Top(), first, visible.Bottom(), last);
	}

	/// <summary>
	/// Size in pixels of a row (rows) or column; 0 when hidden.
	/// </summary>
	internal int GetSize(ViewMetrics metrics, bool rows, int index)
	{
		Worksheet2 sheet = (Worksheet2)this.GetView().GetWorksheet();
		// The worksheet's pixel-size accessors carry each other's names: the row height is read
		// through GetColumnWidthPixels and the column width through GetRowHeightPixels.
		if (rows)
		{
			return sheet.GetColumnWidthPixels(metrics, index);
		}
		return sheet.GetRowHeightPixels(metrics, index);
	}

	/// <summary>
	/// Summed pixel sizes of the rows or columns first to last, opening a metrics session when
	/// none is open yet.
	/// </summary>
	internal int SumSizes(ref ViewMetrics metrics, bool rows, int first, int last)
	{
		if (first > last)
		{
			return 0;
		}
		ViewMetrics session = this.Measure(ref metrics);
		Worksheet2 sheet = (Worksheet2)this.GetView().GetWorksheet();
		if (rows)
		{
			return sheet.SumRowHeightPixelsInRange(session, first, last);
		}
		return sheet.SumColumnWidthPixelsInRange(session, first, last);
	}

	internal ViewMetrics Measure(ref ViewMetrics metrics)
	{
		if (metrics == null)
		{
			metrics = this.GetView().BeginGraphics();
		}
		return metrics;
	}

	private void EndMeasure(ViewMetrics metrics)
	{
		if (metrics != null)
		{
			this.GetView().EndGraphics();
		}
	}

	/// <summary>
	/// The parts of one direction before a new layout.
	/// </summary>
	private sealed class Snapshot
	{
		internal readonly int First;

		internal readonly int LastFull;

		internal readonly int Origin;

		internal readonly List<int> Indexes = new List<int>();

		internal readonly List<int> Sizes = new List<int>();

		internal readonly List<int> Positions = new List<int>();

		internal Snapshot(Axis axis)
		{
			this.First = axis.GetFirst();
			this.LastFull = axis.GetLastFull();
			this.Origin = axis.GetOrigin();
			GridParts.Track parts = axis.GetParts();
			for (int part = 0; part < parts.GetCount(); part++)
			{
				this.Indexes.Add(parts.GetPart(part).GetIndex());
				this.Sizes.Add(parts.GetPart(part).GetSize());
				this.Positions.Add(axis.GetPartPosition(part));
			}
		}

		internal int Find(int index)
		{
			return this.Indexes.IndexOf(index);
		}

		/// <summary>
		/// Whether the index was laid out but cut by the pane edge.
		/// </summary>
		internal bool IsCut(int index)
		{
			return this.Find(index) >= 0 && index > this.LastFull;
		}

		internal bool Matches(Axis axis)
		{
			GridParts.Track parts = axis.GetParts();
			if (parts.GetCount() != this.Indexes.Count || axis.GetOrigin() != this.Origin)
			{
				return false;
			}
			for (int part = 0; part < this.Indexes.Count; part++)
			{
				if (parts.GetPart(part).GetIndex() != this.Indexes[part] || parts.GetPart(part).GetSize() != this.Sizes[part])
				{
					return false;
				}
			}
			return true;
		}
	}
}
