namespace SpreadsheetGear
{
	public interface ISheet
	{
		int Index { get; }
		string Name { get; set; }
		ITab Tab { get; }
		SheetType Type { get; }
		SheetVisibility Visible { get; set; }
		IWorkbook Workbook { get; }
		IWorkbookSet WorkbookSet { get; }
		/// <summary>
		/// The copy and move methods return an ISheet; EvaluateRanges and EvaluateValues return
		/// arrays.
		/// </summary>
		ISheet CopyAfter(ISheet sheet);
		ISheet CopyBefore(ISheet sheet);
		void Delete();
		IRange EvaluateRange(string formula);
		IRange[] EvaluateRanges(string formula);
		object EvaluateValue(string formula);
		object[] EvaluateValues(string formula);
		ISheet MoveAfter(ISheet sheet);
		ISheet MoveBefore(ISheet sheet);
		void Select();
	}
}
