namespace SpreadsheetGear.Advanced.Cells
{
	/// <summary>
	/// The type of a cell value.
	/// </summary>
	public enum ValueType
	{
		Number,
		Logical,
		Error,
		Text
	}
}
