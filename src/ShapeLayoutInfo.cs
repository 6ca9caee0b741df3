using SpreadsheetGear;

/// <summary>
/// A cell selection as a sheet view edits it before it is written to the window: the areas, the
/// active area, the active cell (as a rectangle, the merged area for a merged cell) and the pane it
/// was made in, kept inside the bounds of the sheet tab.
/// </summary>
internal class ShapeLayoutInfo
{
	private RangeIndex areas = new RangeIndex(1);

	private CellRange activeCell;

	private int activeAreaIndex;

	private int paneIndex;

	private bool highlighted;

	private CellRange bounds = new CellRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex);

	internal CellRange GetActiveCell()
	{
		return this.activeCell;
	}

	/// <summary>
	/// Sets the active cell; returns whether it changed.
	/// </summary>
	internal bool SetActiveCell(CellRange cell)
	{
		if (this.activeCell.IsSameRangeRef(ref cell))
		{
			return false;
		}
		this.activeCell = cell;
		return true;
	}

	internal int GetActiveAreaIndex()
	{
		return this.activeAreaIndex;
	}

	internal void SetActiveAreaIndex(int index)
	{
		this.activeAreaIndex = index;
	}

	internal int GetPaneIndex()
	{
		return this.paneIndex;
	}

	internal void SetPaneIndex(int index)
	{
		this.paneIndex = index;
	}

	internal bool HasSelection()
	{
		return this.areas.Count() > 0;
	}

	/// <summary>
	/// Whether the last paint drew the selection highlighted.
	/// </summary>
	internal bool IsHighlighted()
	{
		return this.highlighted;
	}

	internal void SetHighlighted(bool highlighted)
	{
		this.highlighted = highlighted;
	}

	/// <summary>
	/// Whether an area covers every cell of the bounds.
	/// </summary>
	internal bool IncludesAllCells()
	{
		for (int i = 0; i < this.areas.Count(); i++)
		{
			if (this.areas.GetItem(i).ContainsRange(this.bounds))
			{
				return true;
			}
		}
		return false;
	}

	internal RangeIndex GetAreas()
	{
		return this.areas;
	}

	internal int GetAreaCount()
	{
		return this.areas.Count();
	}

	internal void SetBounds(CellRange bounds)
	{
		this.bounds = bounds;
	}

	internal void AddArea(CellRange area)
	{
		this.areas.Add(area);
	}

	internal void Clear()
	{
		this.areas.Clear(1);
		this.activeCell = default(CellRange);
		this.activeAreaIndex = 0;
	}

	/// <summary>
	/// Makes the range the only area; returns whether the areas changed.
	/// </summary>
	internal bool SetArea(CellRange area)
	{
		if (this.areas.Count() == 1 && this.areas.GetItem(0).IsSameRangeRef(ref area))
		{
			return false;
		}
		this.areas.Clear(1);
		this.areas.Add(area);
		return true;
	}

	/// <summary>
	/// Replaces the active area with the range; returns whether it changed.
	/// </summary>
	internal bool ReplaceActiveArea(CellRange area)
	{
		return this.ReplaceArea(this.activeAreaIndex, area);
	}

	/// <summary>
	/// Replaces the last area with the range; returns whether it changed.
	/// </summary>
	internal bool ReplaceLastArea(CellRange area)
	{
		return this.ReplaceArea(this.areas.Count() - 1, area);
	}

	/// <summary>
	/// Loads the selection of the window: its areas cut to the bounds, the active cell (its merged
	/// area), the active area and the active pane.
	/// </summary>
	internal void LoadFromWindow(IWorksheetWindowInfo window)
	{
		this.areas.Clear(1);
		IRange selection = window.RangeSelection;
		for (int i = 0; i < selection.AreaCount; i++)
		{
			IRange area = selection.GetArea(i);
			CellRange range = new CellRange(area.Row, area.Column, area.Row + area.RowCount - 1, area.Column + area.ColumnCount - 1);
			if (range.Overlaps(this.bounds.Top(), this.bounds.FirstColumn(), this.bounds.Bottom(), this.bounds.LastColumn()))
			{
				range.SetBounds(System.Math.Max(range.Top(), this.bounds.Top()), System.Math.Max(range.FirstColumn(), this.bounds.FirstColumn()), System.Math.Min(range.Bottom(), this.bounds.Bottom()), System.Math.Min(range.LastColumn(), this.bounds.LastColumn()));
				this.areas.Add(range);
			}
		}
		IRange cell = window.ActiveCell.MergeArea;
		this.activeCell = new CellRange(cell.Row, cell.Column, cell.Row + cell.RowCount - 1, cell.Column + cell.ColumnCount - 1);
		this.activeAreaIndex = CommonHelpers.ClampToRange(0, window.ActiveCellAreaIndex, System.Math.Max(0, this.areas.Count() - 1));
		this.paneIndex = window.ActivePane.Index;
	}

	private bool ReplaceArea(int index, CellRange area)
	{
		int count = this.areas.Count();
		if (index < 0 || index >= count)
		{
			this.areas.Add(area);
			return true;
		}
		CellRange current = this.areas.GetItem(index);
		if (current.IsSameRangeRef(ref area))
		{
			return false;
		}
		CellRange[] items = new CellRange[count];
		for (int i = 0; i < count; i++)
		{
			items[i] = this.areas.GetItem(i);
		}
		items[index] = area;
		this.areas.Clear(count);
		for (int i = 0; i < count; i++)
		{
			this.areas.Add(items[i]);
		}
		return true;
	}
}
