internal partial class FormulaNodes
{
	/// <summary>
	/// An area on the formula's own sheet, as a value (kind AreaValue, the counterpart of
	/// DirectCellReference); a single value is taken from it by the reader.
	/// </summary>
	internal sealed class AreaValueReference : RefNode
	{
		internal AreaValueReference(int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative)
			: base(ArgumentTypes.FunctionKind.AreaValue, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative)
		{
		}
	}
}
