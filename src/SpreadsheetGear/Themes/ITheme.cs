namespace SpreadsheetGear.Themes
{
	/// <summary>
	/// The theme of a workbook (IWorkbook.Theme).
	/// </summary>
	public interface ITheme
	{
	}
}
