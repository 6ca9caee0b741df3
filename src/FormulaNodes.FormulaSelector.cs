internal partial class FormulaNodes
{
	/// <summary>
	/// A formula that stands for one area of a sheet, such as the area a _FilterDatabase name
	/// refers to.
	/// </summary>
	internal abstract class FormulaSelector : FormulaNodes.FormulaNode
	{
		protected FormulaSelector(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags) : base(kind, flags, 0)
		{
		}

		/// <summary>
		/// The area, with relative rows and columns taken from the cell at row and column.
		/// </summary>
		internal abstract void GetArea(int row, int column, out CellRange range);
	}
}
