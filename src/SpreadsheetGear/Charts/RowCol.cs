namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Whether series are taken from the columns or the rows of a source range.
	/// </summary>
	public enum RowCol
	{
		Columns = 0,
		Rows = 1
	}
}
