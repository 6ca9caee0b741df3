namespace SpreadsheetGear
{
	public interface IWorkbookWindowInfo
	{
		bool DisplayHorizontalScrollBar { get; set; }
		bool DisplayVerticalScrollBar { get; set; }
		bool DisplayWorkbookTabs { get; set; }
		IWorkbook Workbook { get; }
	}
}
