internal partial class FormulaNodes
{
	/// <summary>
	/// Rewrites every formula of the workbook set after cells of a sheet were inserted or
	/// deleted: the cells from top and left to bottom and right moved by rowOffset rows (only
	/// the columns left to right) or by columnOffset columns (only the rows top to bottom).
	/// References follow the cells; references to deleted cells, or to cells pushed off the
	/// sheet, give #REF!. An area grows or shrinks when cells are inserted or deleted inside it
	/// and keeps whole rows or columns as they are. The cells have moved when this runs.
	/// </summary>
	internal sealed class RangeAction : ReferenceRewriter
	{
		private const int LastRow = 1048575;

		private const int LastColumn = 16383;

		private readonly Worksheet2 sheet;

		private readonly int top;

		private readonly int left;

		private readonly int bottom;

		private readonly int right;

		private readonly int rowOffset;

		private readonly int columnOffset;

		internal RangeAction(Worksheet2 sheet, int top, int left, int bottom, int right, int rowOffset, int columnOffset)
			: base(sheet.GetCalcEngine(), sheet.parentWorkbook, false)
		{
			this.sheet = sheet;
			this.top = top;
			this.left = left;
			this.bottom = bottom;
			this.right = right;
			this.rowOffset = rowOffset;
			this.columnOffset = columnOffset;
		}

		/// <summary>Rewrites the formulas.</summary>
		internal void method_15()
		{
			if (this.rowOffset != 0 || this.columnOffset != 0)
			{
				this.RewriteAll();
			}
		}

		private bool ByRows()
		{
			return this.rowOffset != 0;
		}

		/// <summary>Whether a cell at row and column lies in the band of cells that move.</summary>
		private bool InBand(int row, int column)
		{
			return this.ByRows() ? (column >= this.left && column <= this.right) : (row >= this.top && row <= this.bottom);
		}

		/// <summary>Moves an index along the shifted direction; false when its cell is gone.</summary>
		private bool Shift(ref int index)
		{
			int start = this.ByRows() ? this.top : this.left;
			int offset = this.ByRows() ? this.rowOffset : this.columnOffset;
			int last = this.ByRows() ? LastRow : LastColumn;
			if (index < start)
			{
				return true;
			}
			if (offset < 0 && index < start - offset)
			{
				return false;
			}
			index += offset;
			return index <= last;
		}

		/// <summary>Moves the first and last index of an area; false when nothing is left.</summary>
		private bool ShiftSpan(ref int first, ref int last)
		{
			int start = this.ByRows() ? this.top : this.left;
			int offset = this.ByRows() ? this.rowOffset : this.columnOffset;
			int end = this.ByRows() ? LastRow : LastColumn;
			if (first == 0 && last == end)
			{
				return true;
			}
			if (offset > 0)
			{
				if (first >= start)
				{
					first += offset;
				}
				if (last >= start)
				{
					last = System.Math.Min(last + offset, end);
				}
				return first <= end;
			}
			int deletedEnd = start - offset - 1;
			if (first >= start)
			{
				first = (first <= deletedEnd) ? start : first + offset;
			}
			if (last >= start)
			{
				last = (last <= deletedEnd) ? start - 1 : last + offset;
			}
			return first <= last;
		}

		protected override bool PositionMode()
		{
			return true;
		}

		protected override bool MapCell(ref Worksheet2 sheet, ref int row, ref int column)
		{
			if (sheet != this.sheet || !this.InBand(row, column))
			{
				return true;
			}
			return this.ByRows() ? this.Shift(ref row) : this.Shift(ref column);
		}

		protected override bool MapArea(ref Worksheet2 sheet, ref int top, ref int left, ref int bottom, ref int right)
		{
			if (sheet != this.sheet)
			{
				return true;
			}
			if (this.ByRows())
			{
				return (left < this.left || right > this.right) || this.ShiftSpan(ref top, ref bottom);
			}
			return (top < this.top || bottom > this.bottom) || this.ShiftSpan(ref left, ref right);
		}

		protected override int UniformRows(Worksheet2 sheet, int row, int column)
		{
			int next = LastRow + 1;
			if (sheet == this.sheet)
			{
				if (this.ByRows())
				{
					if (column >= this.left && column <= this.right)
					{
						int[] bounds = { this.top, this.top - this.rowOffset, LastRow - this.rowOffset + 1 };
						foreach (int bound in bounds)
						{
							if (bound > row && bound < next)
							{
								next = bound;
							}
						}
					}
				}
				else if (column >= this.left)
				{
					next = (row < this.top) ? this.top : ((row <= this.bottom) ? this.bottom + 1 : next);
				}
			}
			return next - row;
		}

		/// <summary>A formula that stands where cells moved stood before at the cell they came from.</summary>
		protected override void FormulaOrigin(ref Worksheet2 sheet, ref int row, ref int column)
		{
			if (sheet != this.sheet || !this.InBand(row, column))
			{
				return;
			}
			if (this.ByRows() && row >= this.top)
			{
				row -= this.rowOffset;
			}
			else if (!this.ByRows() && column >= this.left)
			{
				column -= this.columnOffset;
			}
		}

		/// <summary>
		/// A formula over inserted cells (a format or validation that spreads over them) had no
		/// place before and is kept as it reads.
		/// </summary>
		internal override FormulaNodes.FormulaNode Visit(Worksheet2 sheet, int row, int column, int rowCount, bool inArea, CalcMode2 mode, FormulaNodes.FormulaNode formula)
		{
			if (inArea && sheet == this.sheet && this.InBand(row, column))
			{
				if (this.ByRows() && this.rowOffset > 0 && row >= this.top && row < this.top + this.rowOffset)
				{
					this.RowCount = System.Math.Max(1, System.Math.Min(rowCount, this.top + this.rowOffset - row));
					return formula;
				}
				if (!this.ByRows() && this.columnOffset > 0 && column >= this.left && column < this.left + this.columnOffset)
				{
					this.RowCount = System.Math.Max(1, System.Math.Min(rowCount, this.bottom - row + 1));
					return formula;
				}
			}
			return base.Visit(sheet, row, column, rowCount, inArea, mode, formula);
		}

		/// <summary>A TABLE formula keeps its cells.</summary>
		internal override FormulaNodes.FormulaNode VisitCellRange(FormulaNodes.CellRangeNode node)
		{
			return node;
		}
	}
}
