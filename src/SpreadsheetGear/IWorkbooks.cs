namespace SpreadsheetGear
{
	/// <summary>
	/// Workbooks open from a file, a byte array or a stream, each with or without a password.
	/// </summary>
	public interface IWorkbooks
	{
		IWorkbook this[int index] { get; }
		IWorkbook this[string name] { get; }
		int Count { get; }
		IWorkbookSet WorkbookSet { get; }
		IWorkbook Add();
		void Close();
		bool Contains(IWorkbook workbook);
		IWorkbook Open(string filename);
		IWorkbook Open(string filename, string password);
		IWorkbook OpenFromMemory(byte[] buffer);
		IWorkbook OpenFromMemory(byte[] buffer, string password);
		IWorkbook OpenFromStream(System.IO.Stream stream);
		IWorkbook OpenFromStream(System.IO.Stream stream, string password);
	}
}
