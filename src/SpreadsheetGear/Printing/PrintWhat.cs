namespace SpreadsheetGear.Printing
{
	/// <summary>
	/// What to print.
	/// </summary>
	public enum PrintWhat
	{
		Selection,
		Sheet,
		Workbook
	}
}
