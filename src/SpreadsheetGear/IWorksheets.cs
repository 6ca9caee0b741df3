namespace SpreadsheetGear
{
	public interface IWorksheets
	{
		IWorksheet this[int index] { get; }
		int Count { get; }
		IWorksheet Add();
		IWorksheet AddAfter(ISheet sheet);
		IWorksheet AddBefore(ISheet sheet);
	}
}
