using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// An area on the sheets of a sheet reference (Sheet2!A1:B3, Sheet1:Sheet3!A1:B3,
	/// [Book]Sheet1!A1:B3), the area counterpart of NamedReference. The sheet reference is part
	/// of equality and the hash and is held while the node is used. A relative part adds flag_1,
	/// flag_4 and flag_5 (flag_6 in an array formula); an absolute part flag_2, flag_4 and flag_6.
	/// </summary>
	internal class Area3DReference : RefNode
	{
		protected readonly ArrayFormulaBlock sheets;

		internal Area3DReference(ArgumentTypes.FunctionKind kind, ArrayFormulaBlock sheets, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative, CalcMode2 mode)
			: base(kind, ((firstRowRelative || firstColumnRelative || lastRowRelative || lastColumnRelative) ? (FunctionFlags.flag_1 | FunctionFlags.flag_4 | ((mode == CalcMode2.Array) ? FunctionFlags.flag_6 : FunctionFlags.flag_5)) : FunctionFlags.None) | ((!firstRowRelative || !firstColumnRelative || !lastRowRelative || !lastColumnRelative) ? (FunctionFlags.flag_2 | FunctionFlags.flag_4 | FunctionFlags.flag_6) : FunctionFlags.None), firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative)
		{
			this.sheets = sheets;
		}

		internal ArrayFormulaBlock Sheets()
		{
			return this.sheets;
		}

		internal override bool MatchesNode(FormulaNode other)
		{
			return base.MatchesNode(other) && this.sheets == ((Area3DReference)other).sheets;
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2(base.GetHashCode(), this.sheets.GetBaseHashCode());
		}

		internal override void AddRef()
		{
			if (this.GetUseCount() == 0u)
			{
				this.sheets.method_17();
			}
			base.AddRef();
		}

		internal override void vmethod_49(CalcEngine engine)
		{
			base.vmethod_49(engine);
			if (this.GetUseCount() == 0u)
			{
				this.sheets.Drop();
			}
		}

		/// <summary>
		/// The area on its sheet when the reference is to one live sheet, otherwise the area of
		/// the sheet span.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.InitWriter(ref state, writer);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.InitWriter(ref state, writer);
		}

		private void InitWriter(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			CellRange area = this.GetArea(ref state);
			state.ReferenceDepth = area.Top();
			state.RowEnd = area.Bottom();
			state.ArgumentCount = area.FirstColumn();
			state.ColumnEnd = area.LastColumn();
			writer.InitFromReferenceArea(this.sheets, ref state);
		}

		/// <summary>The sheet when the reference is to one live sheet, else null.</summary>
		internal override WorksheetBase GetSheet(ref CalcEngine.EvalState state)
		{
			ExternalLink.SelectionItem item = this.sheets.method_27();
			if (item != null && item == this.sheets.method_28())
			{
				return item.method_9();
			}
			return null;
		}

		internal override ArrayFormulaBlock GetSheet()
		{
			return this.sheets;
		}

		internal override EvalResult Resolve(ref CalcEngine.EvalState state, int count, EvalMode mode)
		{
			this.SetDependencyBounds(ref state, count);
			if (this.sheets.method_40(ref state, this, mode))
			{
				return EvalResult.None;
			}
			return EvalResult.flag_1 | EvalResult.flag_2;
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			FormulaNode.WritePrefix(parent, ref buffer);
			if (this.sheets.method_42(ref state, ref buffer))
			{
				base.WriteFormulaText(ref state, null, ref buffer);
			}
			FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Writes the kind, the sheet reference and the four row and column words; an area that
		/// does not fit the token is written as the sheet reference constant.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			int top = this.firstRow;
			int bottom = this.lastRow;
			int left = this.firstColumn;
			int right = this.lastColumn;
			if (ToTokenIndex(ref top, 65535, state.Serializer.int_1, this.isFirstRowRelative, state.get_RowSeed(), false) && ToTokenIndex(ref bottom, 65535, state.Serializer.int_1, this.isLastRowRelative, state.get_RowSeed(), false) && ToTokenIndex(ref left, 255, state.Serializer.lastAddressableColumn, this.isFirstColumnRelative, state.get_ColumnSeed(), false) && ToTokenIndex(ref right, 255, state.Serializer.lastAddressableColumn, this.isLastColumnRelative, state.get_ColumnSeed(), false))
			{
				state.Serializer.WriteKind(this.GetNodeType());
				state.Serializer.method_4(this.sheets);
				state.Serializer.WriteUInt16(top);
				state.Serializer.WriteUInt16(bottom);
				state.Serializer.WriteUInt16(left | (this.isFirstRowRelative ? 0x8000 : 0) | (this.isFirstColumnRelative ? 0x4000 : 0));
				state.Serializer.WriteUInt16(right | (this.isLastRowRelative ? 0x8000 : 0) | (this.isLastColumnRelative ? 0x4000 : 0));
				return;
			}
			state.EmitConstant(this.sheets);
		}
	}

	/// <summary>
	/// An area on the sheets of a sheet reference, as a value (kind Area3DValue).
	/// </summary>
	internal sealed class Area3DValueReference : Area3DReference
	{
		internal Area3DValueReference(ArrayFormulaBlock sheets, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative, CalcMode2 mode)
			: base(ArgumentTypes.FunctionKind.Area3DValue, sheets, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode)
		{
		}
	}
}
