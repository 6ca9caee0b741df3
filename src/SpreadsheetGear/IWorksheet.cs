using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
	public interface IWorksheet : ISheet, IPrintable
	{
		IAutoFilter AutoFilter { get; }
		IRange Cells { get; }
		IHPageBreaks HPageBreaks { get; }
		INames Names { get; }
		IOutline Outline { get; }
		IPageSetup PageSetup { get; }
		bool ProtectContents { get; set; }
		IRange Range { get; }
		IShapes Shapes { get; }
		double StandardWidth { get; set; }
		IRange UsedRange { get; }
		IVPageBreaks VPageBreaks { get; }
		IWorksheetWindowInfo WindowInfo { get; }
		object EvaluateValue(string formula);
		void Protect(string password);
		void Select();
		void Unprotect(string password);
	}
}
