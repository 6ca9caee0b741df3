/// <summary>
/// How a pane's last layout moved its cells (GridLayout.GetChange): not at all, a scroll step along
/// one direction whose kept pixels can be shifted, or a change that needs a full redraw. Painting
/// reads it and resets it.
/// </summary>
internal class RowFlags
{
	/// <summary>
	/// The rows (or columns) a scroll step kept on screen and how far, in rows or columns, it
	/// moved.
	/// </summary>
	internal class RowShift
	{
		private bool shifted;

		private int first;

		private int last;

		private int delta;

		internal void Set(int first, int last, int delta)
		{
			this.shifted = delta != 0 && first >= 0;
			this.first = first;
			this.last = last;
			this.delta = delta;
		}

		internal void Clear()
		{
			this.shifted = false;
			this.first = -1;
			this.last = -1;
			this.delta = 0;
		}

		internal bool HasShift()
		{
			return this.shifted;
		}

		internal int First()
		{
			return this.first;
		}

		internal int Last()
		{
			return this.last;
		}

		/// <summary>
		/// Positive when the view moved toward the end of the sheet.
		/// </summary>
		internal int Delta()
		{
			return this.delta;
		}
	}

	private readonly RowShift rowShift = new RowShift();

	private readonly RowShift columnShift = new RowShift();

	private bool changed;

	private bool shifted;

	private bool vertical;

	private IntRectangle source;

	private IntRectangle destination;

	private CellRange exposed;

	private CellRange edge;

	internal void Reset()
	{
		this.changed = false;
		this.shifted = false;
		this.rowShift.Clear();
		this.columnShift.Clear();
		this.source = IntRectangle.Empty;
		this.destination = IntRectangle.Empty;
	}

	internal bool IsChanged()
	{
		return this.changed;
	}

	/// <summary>
	/// Whether the kept pixels can be shifted instead of redrawn.
	/// </summary>
	internal bool IsShifted()
	{
		return this.shifted;
	}

	internal bool IsRowShift()
	{
		return this.shifted && this.vertical;
	}

	internal bool IsColumnShift()
	{
		return this.shifted && !this.vertical;
	}

	internal RowShift GetRowShift()
	{
		return this.rowShift;
	}

	internal RowShift GetColumnShift()
	{
		return this.columnShift;
	}

	/// <summary>
	/// Where the kept pixels were, in client coordinates.
	/// </summary>
	internal IntRectangle GetSource()
	{
		return this.source;
	}

	/// <summary>
	/// Where the kept pixels go.
	/// </summary>
	internal IntRectangle GetDestination()
	{
		return this.destination;
	}

	/// <summary>
	/// Without edge, the cells to draw anew: those a shift brought into view, or every cell shown
	/// after any other change. With edge, the cells of a shift that were cut at the pane edge
	/// before it and so need drawing whole; shifted asks for them only for a pixel shift, and
	/// without it a change has no edge cells. Returns false when there are no such cells, and the
	/// range is then empty, so a caller that tests cells against it finds none.
	/// </summary>
	internal bool GetChangedRange(ref CellRange range, bool edge, bool shifted)
	{
		range = new CellRange(1, 1, 0, 0);
		if (!this.changed)
		{
			return false;
		}
		if (edge)
		{
			if (!shifted || !this.shifted)
			{
				return false;
			}
			range = this.edge;
		}
		else
		{
			range = this.exposed;
		}
		return range.IsValid();
	}

	internal void SetUnchanged()
	{
		this.Reset();
	}

	internal void SetRedraw(CellRange visible, bool any)
	{
		this.Reset();
		this.changed = true;
		this.exposed = any ? visible : new CellRange(1, 1, 0, 0);
	}

	internal void SetShift(bool vertical, int delta, int keptFirst, int keptLast, IntRectangle source, IntRectangle destination, CellRange exposed, CellRange edge)
	{
		this.Reset();
		this.changed = true;
		this.shifted = true;
		this.vertical = vertical;
		if (vertical)
		{
			this.rowShift.Set(keptFirst, keptLast, delta);
		}
		else
		{
			this.columnShift.Set(keptFirst, keptLast, delta);
		}
		this.source = source;
		this.destination = destination;
		this.exposed = exposed;
		this.edge = edge;
	}
}
