internal partial class FormulaNodes
{
	/// <summary>
	/// Rewrites every formula of the workbook set after a block of cells was moved (cut and
	/// pasted) from a source sheet to a destination: references to the cells of the block follow
	/// them, references to cells that the block covered give #REF!. The moved formulas were
	/// copied with their relative offsets; they are taken at the place they came from, so that
	/// references out of the block keep their cells.
	/// </summary>
	internal sealed class MoveOperation : ReferenceRewriter
	{
		private const int LastRow = 1048575;

		private const int LastColumn = 16383;

		private readonly Worksheet2 source;

		private readonly CellRange sourceRange;

		private readonly Worksheet2 destination;

		private readonly CellRange destinationRange;

		internal MoveOperation(Worksheet2 source, int sourceTop, int sourceLeft, int sourceBottom, int sourceRight, Worksheet2 destination, int destinationTop, int destinationLeft, int destinationBottom, int destinationRight)
			: base(destination.GetCalcEngine(), destination.parentWorkbook, false)
		{
			this.source = source;
			this.sourceRange = new CellRange(sourceTop, sourceLeft, sourceBottom, sourceRight);
			this.destination = destination;
			this.destinationRange = new CellRange(destinationTop, destinationLeft, destinationBottom, destinationRight);
		}

		/// <summary>Rewrites the formulas.</summary>
		internal void Execute()
		{
			this.RewriteAll();
		}

		private int RowShift()
		{
			return this.destinationRange.Top() - this.sourceRange.Top();
		}

		private int ColumnShift()
		{
			return this.destinationRange.FirstColumn() - this.sourceRange.FirstColumn();
		}

		protected override bool PositionMode()
		{
			return true;
		}

		protected override bool MapCell(ref Worksheet2 sheet, ref int row, ref int column)
		{
			if (sheet == this.source && this.sourceRange.ContainsCell(row, column))
			{
				row += this.RowShift();
				column += this.ColumnShift();
				sheet = this.destination;
				return row >= 0 && row <= LastRow && column >= 0 && column <= LastColumn;
			}
			return sheet != this.destination || !this.destinationRange.ContainsCell(row, column);
		}

		protected override bool MapArea(ref Worksheet2 sheet, ref int top, ref int left, ref int bottom, ref int right)
		{
			if (sheet == this.source && this.sourceRange.IsInside(top, left, bottom, right))
			{
				top += this.RowShift();
				bottom += this.RowShift();
				left += this.ColumnShift();
				right += this.ColumnShift();
				sheet = this.destination;
				return top >= 0 && bottom <= LastRow && left >= 0 && right <= LastColumn;
			}
			return sheet != this.destination || !this.destinationRange.IsInside(top, left, bottom, right);
		}

		protected override int UniformRows(Worksheet2 sheet, int row, int column)
		{
			int next = LastRow + 1;
			if (sheet == this.source && this.sourceRange.ContainsColumn(column))
			{
				next = NextBound(row, this.sourceRange, next);
			}
			if (sheet == this.destination && this.destinationRange.ContainsColumn(column))
			{
				next = NextBound(row, this.destinationRange, next);
			}
			return next - row;
		}

		private static int NextBound(int row, CellRange range, int next)
		{
			if (row < range.Top())
			{
				return System.Math.Min(next, range.Top());
			}
			if (row <= range.Bottom())
			{
				return System.Math.Min(next, range.Bottom() + 1);
			}
			return next;
		}

		/// <summary>A formula of the block stood at the same place of the source.</summary>
		protected override void FormulaOrigin(ref Worksheet2 sheet, ref int row, ref int column)
		{
			if (sheet == this.destination && this.destinationRange.ContainsCell(row, column))
			{
				row -= this.RowShift();
				column -= this.ColumnShift();
				sheet = this.source;
			}
		}

		/// <summary>A TABLE formula keeps its cells.</summary>
		internal override FormulaNodes.FormulaNode VisitCellRange(FormulaNodes.CellRangeNode node)
		{
			return node;
		}
	}
}
