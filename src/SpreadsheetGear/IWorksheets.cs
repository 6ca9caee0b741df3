namespace SpreadsheetGear
{
	/// <summary>
	/// AddAfter and AddBefore take any ISheet as the anchor, not only a worksheet.
	/// </summary>
	public interface IWorksheets
	{
		IWorksheet this[int index] { get; }
		IWorksheet this[string name] { get; }
		int Count { get; }
		IWorkbookSet WorkbookSet { get; }
		IWorksheet Add();
		IWorksheet AddAfter(ISheet sheet);
		IWorksheet AddBefore(ISheet sheet);
		bool Contains(IWorksheet worksheet);
	}
}
