internal partial class FormulaNodes
{
	/// <summary>
	/// Rewrites formulas that are copied from a source sheet to a target sheet (pasted cells,
	/// conditional formats, validations, names, charts and controls). Relative references keep
	/// their offsets (swapped in a transposed paste). When the copy follows the sheet (a whole
	/// sheet copied, or a cut), references to the cells of the source range go to the same cells
	/// of the target range, whatever the formula.
	/// </summary>
	internal class ChartEventArgs : ReferenceRewriter
	{
		private const int LastRow = 1048575;

		private const int LastColumn = 16383;

		private readonly Worksheet2 source;

		private readonly Worksheet2 target;

		private readonly bool transpose;

		private CellRange sourceRange;

		private CellRange targetRange;

		private readonly bool followsSheet;

		/// <summary>The paste option the caller records; references are rewritten alike.</summary>
		private readonly bool contextOption;

		internal ChartEventArgs(Worksheet2 source, Worksheet2 target, bool transpose, CellRange sourceRange, CellRange targetRange, bool followsSheet, bool contextOption)
			: base(target.GetCalcEngine(), target.parentWorkbook, source.GetCalcEngine() != target.GetCalcEngine())
		{
			this.source = source;
			this.target = target;
			this.transpose = transpose;
			this.sourceRange = sourceRange;
			this.targetRange = targetRange;
			this.followsSheet = followsSheet;
			this.contextOption = contextOption;
		}

		/// <summary>True when the whole source sheet goes to the target sheet.</summary>
		internal bool CopiesWholeSheet()
		{
			return this.followsSheet && this.sourceRange.IsFullColumn() && this.sourceRange.IsFullRow();
		}

		/// <summary>
		/// formula, which stood at sourceRow and sourceColumn of the source sheet, as it reads at
		/// targetRow and targetColumn of sheet (the target sheet for null); null for a formula
		/// that cannot be copied (TABLE).
		/// </summary>
		internal FormulaNodes.FormulaNode method_15(FormulaNodes.FormulaNode formula, int sourceRow, int sourceColumn, int targetRow, int targetColumn, CalcMode2 mode, Worksheet2 sheet, bool shared)
		{
			return this.Translate(formula, this.source, sourceRow, sourceColumn, sheet ?? this.target, targetRow, targetColumn, mode);
		}

		/// <summary>The formulas of a chart follow its sheet: the whole source sheet maps.</summary>
		internal override void method_11()
		{
			if (this.followsSheet && this.source != this.target)
			{
				this.sourceRange = new CellRange(0, 0, LastRow, LastColumn);
				this.targetRange = this.sourceRange;
			}
		}

		protected override bool PositionMode()
		{
			return this.followsSheet;
		}

		protected override bool Transposes()
		{
			return this.transpose;
		}

		protected override bool MapCell(ref Worksheet2 sheet, ref int row, ref int column)
		{
			if (sheet != this.source || !this.sourceRange.ContainsCell(row, column))
			{
				return true;
			}
			row += this.targetRange.Top() - this.sourceRange.Top();
			column += this.targetRange.FirstColumn() - this.sourceRange.FirstColumn();
			sheet = this.target;
			return row >= 0 && row <= LastRow && column >= 0 && column <= LastColumn;
		}

		protected override bool MapArea(ref Worksheet2 sheet, ref int top, ref int left, ref int bottom, ref int right)
		{
			if (sheet != this.source || !this.sourceRange.IsInside(top, left, bottom, right))
			{
				return true;
			}
			int rowShift = this.targetRange.Top() - this.sourceRange.Top();
			int columnShift = this.targetRange.FirstColumn() - this.sourceRange.FirstColumn();
			top += rowShift;
			bottom += rowShift;
			left += columnShift;
			right += columnShift;
			sheet = this.target;
			return top >= 0 && bottom <= LastRow && left >= 0 && right <= LastColumn;
		}

		protected override int UniformRows(Worksheet2 sheet, int row, int column)
		{
			if (sheet == this.source && this.sourceRange.ContainsColumn(column))
			{
				if (row < this.sourceRange.Top())
				{
					return this.sourceRange.Top() - row;
				}
				if (row <= this.sourceRange.Bottom())
				{
					return this.sourceRange.Bottom() - row + 1;
				}
			}
			return LastRow - row + 1;
		}

		/// <summary>A TABLE formula cannot be copied.</summary>
		internal override FormulaNodes.FormulaNode VisitCellRange(FormulaNodes.CellRangeNode node)
		{
			return null;
		}
	}
}
