using System;

namespace SpreadsheetGear
{
	public interface IWorkbook : IPrintable
	{
		/// <summary>
		/// ActiveSheet can be any sheet; ActiveWorksheet is typed IWorksheet.
		/// </summary>
		ISheet ActiveSheet { get; }
		IWorksheet ActiveWorksheet { get; }
		IColors Colors { get; }
		bool Date1904 { get; }
		DisplayDrawingObjects DisplayDrawingObjects { get; set; }
		FileFormat FileFormat { get; }
		string FullName { get; set; }
		bool IsModified { get; set; }
		/// <summary>
		/// Name is read-only, while FullName can be set.
		/// </summary>
		string Name { get; }
		INames Names { get; }
		bool PrecisionAsDisplayed { get; set; }
		bool ProtectStructure { get; set; }
		bool ProtectWindows { get; set; }
		bool ReadOnlyRecommended { get; set; }
		bool SaveLinkValues { get; set; }
		ISheets Sheets { get; }
		IStyles Styles { get; }
		Themes.ITheme Theme { get; }
		UpdateLinks UpdateLinks { get; set; }
		IWorkbookWindowInfo WindowInfo { get; }
		IWorkbookSet WorkbookSet { get; }
		IWorksheets Worksheets { get; }
		bool WriteReserved { get; }
		string WriteReservedBy { get; }
		void Close();
		/// <summary>
		/// Conversion belongs to the workbook, alongside its Date1904 setting.
		/// </summary>
		double DateTimeToNumber(DateTime dateTime);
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
		System.Data.DataSet GetDataSet(string reference, Data.GetDataFlags flags);
		/// <summary>
		/// Unlike the other SaveToStream overloads, this one returns a stream instead of writing to
		/// a given one.
		/// </summary>
		System.IO.Stream SaveToStream(FileFormat fileFormat);
		void Unprotect(string password);
	}
}
