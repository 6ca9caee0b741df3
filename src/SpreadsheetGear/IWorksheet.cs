using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
	/// <summary>
	/// Adds cells, shapes, protection and page breaks to ISheet and IPrintable. The Save members
	/// write the given FileFormat to a path, byte array or stream.
	/// </summary>
	public interface IWorksheet : ISheet, IPrintable
	{
		IAutoFilter AutoFilter { get; }
		bool AutoFilterMode { get; set; }
		IRange Cells { get; }
		bool DisplayAutomaticPageBreaks { get; set; }
		IHPageBreaks HPageBreaks { get; }
		IHyperlinks Hyperlinks { get; }
		INames Names { get; }
		IOutline Outline { get; }
		IPageSetup PageSetup { get; }
		bool ProtectContents { get; set; }
		IRange Range { get; }
		IShapes Shapes { get; }
		double StandardWidth { get; set; }
		bool TransitionExpEval { get; set; }
		bool TransitionFormEntry { get; set; }
		IRange UsedRange { get; }
		IVPageBreaks VPageBreaks { get; }
		IWorksheetWindowInfo WindowInfo { get; }
		void Protect(string password);
		void SaveAs(string path, FileFormat fileFormat);
		byte[] SaveToMemory(FileFormat fileFormat);
		void SaveToStream(System.IO.Stream stream, FileFormat fileFormat);
		void Unprotect(string password);
	}
}
