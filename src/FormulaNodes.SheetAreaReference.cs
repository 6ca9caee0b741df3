internal partial class FormulaNodes
{
	/// <summary>
	/// An area on an explicit sheet, the area counterpart of SheetCellReference: the sheet is
	/// part of equality and the hash, and reads go to that sheet. A relative part adds flag_1 and
	/// flag_5, or flag_6 in an array formula; an absolute part flag_2 and flag_6.
	/// </summary>
	internal class SheetAreaReference : RefNode
	{
		protected readonly Worksheet2 sheet;

		internal SheetAreaReference(ArgumentTypes.FunctionKind kind, Worksheet2 sheet, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative, CalcMode2 mode)
			: base(kind, ((firstRowRelative || firstColumnRelative || lastRowRelative || lastColumnRelative) ? (FunctionFlags.flag_1 | ((mode == CalcMode2.Array) ? FunctionFlags.flag_6 : FunctionFlags.flag_5)) : FunctionFlags.None) | ((!firstRowRelative || !firstColumnRelative || !lastRowRelative || !lastColumnRelative) ? (FunctionFlags.flag_2 | FunctionFlags.flag_6) : FunctionFlags.None), firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative)
		{
			this.sheet = sheet;
		}

		internal override bool MatchesNode(FormulaNode other)
		{
			return base.MatchesNode(other) && this.sheet == ((SheetAreaReference)other).sheet;
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2(this.sheet.GetBaseHashCode(), base.GetHashCode());
		}

		internal override WorksheetBase GetSheet(ref CalcEngine.EvalState state)
		{
			return this.sheet;
		}

		internal Worksheet2 BoundSheet()
		{
			return this.sheet;
		}
	}

	/// <summary>
	/// An area on an explicit sheet, as a value (kind AreaValue).
	/// </summary>
	internal sealed class SheetAreaValueReference : SheetAreaReference
	{
		internal SheetAreaValueReference(Worksheet2 sheet, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative, CalcMode2 mode)
			: base(ArgumentTypes.FunctionKind.AreaValue, sheet, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode)
		{
		}
	}
}
