namespace SpreadsheetGear
{
	/// <summary>
	/// ActiveSheet takes any ISheet. ActiveWorksheet takes only an IWorksheet.
	/// </summary>
	public interface IWorkbookWindowInfo
	{
		ISheet ActiveSheet { get; set; }
		IWorksheet ActiveWorksheet { get; set; }
		bool DisplayHorizontalScrollBar { get; set; }
		bool DisplayVerticalScrollBar { get; set; }
		bool DisplayWorkbookTabs { get; set; }
		double TabRatio { get; set; }
		IWorkbook Workbook { get; }
	}
}
