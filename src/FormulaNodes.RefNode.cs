using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// An area reference on the formula's own sheet (A1:B3, $A:$A, 3:5), the area counterpart of
	/// CellReference2. A relative row or column is kept as an offset that is added to the row or
	/// column seed when the node is evaluated; an absolute one is used as it stands. The corners
	/// are put in order once the offsets are applied.
	/// </summary>
	internal class RefNode : FormulaSelector
	{
		private const int LastRowIndex = 1048575;

		private const int LastColumnIndex = 16383;

		protected readonly int firstRow;

		protected readonly int lastRow;

		protected readonly short firstColumn;

		protected readonly short lastColumn;

		internal readonly bool isFirstRowRelative;

		internal readonly bool isFirstColumnRelative;

		internal readonly bool isLastRowRelative;

		internal readonly bool isLastColumnRelative;

		/// <summary>
		/// As for a cell reference, any relative part adds flag_1 | flag_5 and any absolute part
		/// flag_2 | flag_5.
		/// </summary>
		internal RefNode(ArgumentTypes.FunctionKind kind, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative)
			: this(kind, ((firstRowRelative || firstColumnRelative || lastRowRelative || lastColumnRelative) ? (FunctionFlags.flag_1 | FunctionFlags.flag_5) : FunctionFlags.None) | ((!firstRowRelative || !firstColumnRelative || !lastRowRelative || !lastColumnRelative) ? (FunctionFlags.flag_2 | FunctionFlags.flag_5) : FunctionFlags.None), firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative)
		{
		}

		internal RefNode(ArgumentTypes.FunctionKind kind, FunctionFlags flags, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative)
			: base(kind, flags)
		{
			this.firstRow = firstRow;
			this.lastRow = lastRow;
			this.firstColumn = (short)firstColumn;
			this.lastColumn = (short)lastColumn;
			this.isFirstRowRelative = firstRowRelative;
			this.isFirstColumnRelative = firstColumnRelative;
			this.isLastRowRelative = lastRowRelative;
			this.isLastColumnRelative = lastColumnRelative;
		}

		internal override bool MatchesNode(FormulaNode other)
		{
			RefNode reference = (RefNode)other;
			return this.firstRow == reference.firstRow && this.lastRow == reference.lastRow && this.firstColumn == reference.firstColumn && this.lastColumn == reference.lastColumn && this.RelativeBits() == reference.RelativeBits() && this.GetFlags() == reference.GetFlags();
		}

		public override int GetHashCode()
		{
			int hash = Hashing.Mix2((int)this.GetNodeType(), this.RelativeBits());
			hash = Hashing.Mix2(hash, this.firstRow);
			hash = Hashing.Mix2(hash, this.firstColumn);
			hash = Hashing.Mix2(hash, this.lastRow);
			return Hashing.Mix2(hash, this.lastColumn);
		}

		private int RelativeBits()
		{
			return (this.isFirstRowRelative ? 1 : 0) | (this.isFirstColumnRelative ? 2 : 0) | (this.isLastRowRelative ? 4 : 0) | (this.isLastColumnRelative ? 8 : 0);
		}

		internal override bool IsReference()
		{
			return true;
		}

		/// <summary>The stored first row: an index, or for a relative row an offset.</summary>
		internal int FirstRow()
		{
			return this.firstRow;
		}

		internal int LastRow()
		{
			return this.lastRow;
		}

		internal int FirstColumn()
		{
			return this.firstColumn;
		}

		internal int LastColumn()
		{
			return this.lastColumn;
		}

		internal override bool IsMultiCell()
		{
			return true;
		}

		/// <summary>
		/// True unless every stored row and column is 0, as CellReference2.IsNotOrigin: a relative
		/// area then points somewhere other than the cell it is evaluated in.
		/// </summary>
		internal bool IsNotOrigin()
		{
			return (this.firstRow | this.lastRow | this.firstColumn | this.lastColumn) != 0;
		}

		/// <summary>
		/// True when a relative row of the area, evaluated in firstRow (the first row of a block of
		/// formulas that ends at endRow), falls above firstRow, so the block reads rows that come
		/// before it. A relative row moves down with the block, so rows after the first cannot
		/// reach higher and endRow does not change the answer.
		/// </summary>
		internal bool ReadsRowsAbove(int firstRow, int endRow)
		{
			return (this.isFirstRowRelative && ((this.firstRow + firstRow) & LastRowIndex) < firstRow) || (this.isLastRowRelative && ((this.lastRow + firstRow) & LastRowIndex) < firstRow);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			CellRange area = this.GetArea(ref state);
			writer.InitFromArea(this.GetSheet(ref state), ref area);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			CellRange area = this.GetArea(ref state);
			writer.InitFromArea(this.GetSheet(ref state), ref area);
		}

		/// <summary>
		/// The visitor rewrites the area when cells move.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			return visitor.VisitRefNode(this);
		}

		/// <summary>
		/// A reference carries no flags from operands, so there is nothing to recompute.
		/// </summary>
		internal override void Accept(CalcEngine engine)
		{
		}

		internal virtual WorksheetBase GetSheet(ref CalcEngine.EvalState state)
		{
			return state.get_Formula();
		}

		/// <summary>
		/// Registers the area, over the count rows of the formula block being resolved (the rows
		/// a relative part moves through), as a dependency of the formula on its sheet.
		/// </summary>
		internal override EvalResult Resolve(ref CalcEngine.EvalState state, int count, EvalMode mode)
		{
			this.SetDependencyBounds(ref state, count);
			Worksheet2 sheet = this.GetSheet(ref state) as Worksheet2;
			if (sheet != null && sheet.ApplyCellFilter(ref state, this, mode))
			{
				return EvalResult.None;
			}
			return EvalResult.flag_1 | EvalResult.flag_2;
		}

		/// <summary>
		/// Puts the area into the state's row and column bounds, widened as for a cell reference.
		/// </summary>
		protected void SetDependencyBounds(ref CalcEngine.EvalState state, int count)
		{
			CellRange area = this.GetArea(ref state);
			state.ReferenceDepth = area.Top();
			state.RowEnd = area.Bottom();
			if ((this.isFirstRowRelative || this.isLastRowRelative) && !state.get_IsIterating())
			{
				state.RowEnd += count - 1;
			}
			state.ArgumentCount = area.FirstColumn();
			state.ColumnEnd = area.LastColumn();
			if (!state.HasErrors)
			{
				state.ExpectedArgs = (state.ParenDepth = 1);
			}
			else
			{
				state.RowEnd += state.ParenDepth - 1;
				state.ColumnEnd += state.ExpectedArgs - 1;
			}
			if (state.RowEnd > LastRowIndex)
			{
				state.RowEnd = LastRowIndex;
			}
			if (state.ColumnEnd > LastColumnIndex)
			{
				state.ColumnEnd = LastColumnIndex;
			}
		}

		/// <summary>
		/// The area in the cell being evaluated, with its corners in order.
		/// </summary>
		internal CellRange GetArea(ref CalcEngine.EvalState state)
		{
			int top = this.RowIndex(ref state, this.firstRow, this.isFirstRowRelative);
			int bottom = this.RowIndex(ref state, this.lastRow, this.isLastRowRelative);
			int left = ColumnIndex(ref state, this.firstColumn, this.isFirstColumnRelative);
			int right = ColumnIndex(ref state, this.lastColumn, this.isLastColumnRelative);
			return new CellRange(Math.Min(top, bottom), Math.Min(left, right), Math.Max(top, bottom), Math.Max(left, right));
		}

		internal override void GetArea(int row, int column, out CellRange range)
		{
			int top = this.isFirstRowRelative ? (this.firstRow + row) & LastRowIndex : this.firstRow;
			int bottom = this.isLastRowRelative ? (this.lastRow + row) & LastRowIndex : this.lastRow;
			int left = this.isFirstColumnRelative ? (this.firstColumn + column) & LastColumnIndex : this.firstColumn;
			int right = this.isLastColumnRelative ? (this.lastColumn + column) & LastColumnIndex : this.lastColumn;
			range = new CellRange(Math.Min(top, bottom), Math.Min(left, right), Math.Max(top, bottom), Math.Max(left, right));
		}

		/// <summary>
		/// Until the final pass a relative row is the offset added to the row seed; in the final
		/// pass it is rebased on RowBase less ParseDepth, as for a cell reference.
		/// </summary>
		private int RowIndex(ref CalcEngine.EvalState state, int row, bool relative)
		{
			if (!relative)
				return row;
			if (!state.IsFinal)
				return (row + state.get_RowSeed()) & LastRowIndex;
			return (row + state.RowBase() - state.ParseDepth) & LastRowIndex;
		}

		private static int ColumnIndex(ref CalcEngine.EvalState state, int column, bool relative)
		{
			if (!relative)
				return column;
			return (column + state.get_ColumnSeed()) & LastColumnIndex;
		}

		/// <summary>
		/// Writes the area as the workbook writes ranges: whole rows (3:5) and whole columns
		/// (A:C) without their other part, relative parts in R1C1 as offsets from the cell.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			FormulaNode.WritePrefix(parent, ref buffer);
			int top = this.RowIndex(ref state, this.firstRow, this.isFirstRowRelative);
			int bottom = this.RowIndex(ref state, this.lastRow, this.isLastRowRelative);
			int left = ColumnIndex(ref state, this.firstColumn, this.isFirstColumnRelative);
			int right = ColumnIndex(ref state, this.lastColumn, this.isLastColumnRelative);
			state.Book.AppendRange(top, left, bottom, right, state.RowBase(), state.CurrentRow(), !this.isFirstRowRelative, !this.isFirstColumnRelative, !this.isLastRowRelative, !this.isLastColumnRelative, true, false, state.ReferenceMode, ref buffer);
			FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Writes the area token: the kind, the first and last row words and the first and last
		/// column words, each column word carrying bit 15 for a relative row and bit 14 for a
		/// relative column. While deferred (shared) output is pending, a relative part is written
		/// as its offset and the kind moves up by 8 (the N form of the token). An area that does
		/// not fit the limits of the format being written becomes an area error token.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			int rowLimit = state.Serializer.int_1;
			int columnLimit = state.Serializer.lastAddressableColumn;
			bool deferred = state.HasDeferred;
			int top = this.firstRow;
			int bottom = this.lastRow;
			int left = this.firstColumn;
			int right = this.lastColumn;
			if (!ToStoredIndex(ref top, rowLimit, LastRowIndex, this.isFirstRowRelative, state.get_RowSeed(), deferred) || !ToStoredIndex(ref bottom, rowLimit, LastRowIndex, this.isLastRowRelative, state.get_RowSeed(), deferred) || !ToStoredIndex(ref left, columnLimit, LastColumnIndex, this.isFirstColumnRelative, state.get_ColumnSeed(), deferred) || !ToStoredIndex(ref right, columnLimit, LastColumnIndex, this.isLastColumnRelative, state.get_ColumnSeed(), deferred))
			{
				state.Serializer.WriteKind(ArgumentTypes.FunctionKind.AreaError + ((int)this.GetNodeType() & 0x60) - 0x20);
				state.Serializer.WriteZeros(8);
				return;
			}
			ArgumentTypes.FunctionKind kind = this.GetNodeType();
			if (deferred && (this.RelativeBits() != 0))
				kind += 8;
			state.Serializer.WriteKind(kind);
			state.Serializer.WriteUInt16(top);
			state.Serializer.WriteUInt16(bottom);
			state.Serializer.WriteUInt16(left | (this.isFirstRowRelative ? 0x8000 : 0) | (this.isFirstColumnRelative ? 0x4000 : 0));
			state.Serializer.WriteUInt16(right | (this.isLastRowRelative ? 0x8000 : 0) | (this.isLastColumnRelative ? 0x4000 : 0));
		}

		/// <summary>
		/// Turns a stored row or column into the index the token holds. A relative part becomes
		/// the index in the cell being written, or, while deferred, its offset kept modulo the
		/// format's size; the index must not pass limit.
		/// </summary>
		private static bool ToStoredIndex(ref int value, int limit, int mask, bool relative, int seed, bool deferred)
		{
			if (relative)
			{
				if (deferred)
				{
					value &= limit;
					return true;
				}
				value = (value + seed) & mask;
			}
			return value <= limit;
		}
	}
}
