internal partial class FormulaNodes
{
	/// <summary>
	/// The kind of value a result holds. The reference kinds come last, from CellRef on.
	/// </summary>
	internal enum ArgumentKind
	{
		Empty2,
		Number2,
		/// <summary>Text.</summary>
		Name2,
		Boolean,
		ErrorValue,
		SheetCell,
		SheetArea,
		Union2,
		Reference,
		Array2,
		ArrayArea,
		CellRef,
		CellRangeRef,
		NameRef,
		NameRangeRef,
	}
}
