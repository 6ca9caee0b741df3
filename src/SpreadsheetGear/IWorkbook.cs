using System;

namespace SpreadsheetGear
{
	public interface IWorkbook : IPrintable
	{
		IWorksheet ActiveWorksheet { get; }
		IColors Colors { get; }
		bool Date1904 { get; }
		DisplayDrawingObjects DisplayDrawingObjects { get; set; }
		FileFormat FileFormat { get; }
		string FullName { get; }
		bool IsModified { get; }
		string Name { get; }
		INames Names { get; }
		bool PrecisionAsDisplayed { get; set; }
		bool ProtectStructure { get; set; }
		bool ProtectWindows { get; set; }
		bool SaveLinkValues { get; set; }
		ISheets Sheets { get; }
		IStyles Styles { get; }
		Themes.ITheme Theme { get; }
		IWorkbookWindowInfo WindowInfo { get; }
		IWorkbookSet WorkbookSet { get; }
		IWorksheets Worksheets { get; }
		void Close();
		DateTime NumberToDateTime(double number);
		void Protect(string password, bool protectStructure, bool protectWindows);
		void Save();
		void SaveAs(string path, FileFormat fileFormat);
		void SaveAs(string path, FileFormat fileFormat, string password);
		byte[] SaveToMemory(FileFormat fileFormat);
		byte[] SaveToMemory(FileFormat fileFormat, string password);
		void SaveToStream(System.IO.Stream stream, FileFormat fileFormat);
		void SaveToStream(System.IO.Stream stream, FileFormat fileFormat, string password);
		System.Data.DataSet GetDataSet(Data.GetDataFlags flags);
		void Unprotect(string password);
	}
}
