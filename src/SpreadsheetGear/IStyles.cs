namespace SpreadsheetGear
{
	/// <summary>
	/// No members; reached through IWorkbook.Styles.
	/// </summary>
	public interface IStyles
	{
	}
}
