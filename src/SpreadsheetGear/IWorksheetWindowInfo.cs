using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
	public interface IWorksheetWindowInfo
	{
		IRange ActiveCell { get; }
		int ActiveCellAreaIndex { get; }
		IPane ActivePane { get; }
		bool DisplayFormulas { get; set; }
		bool DisplayGridlines { get; set; }
		bool DisplayHeadings { get; set; }
		bool DisplayOutline { get; set; }
		bool DisplayZeros { get; set; }
		bool FreezePanes { get; set; }
		Color GridlineColor { get; }
		int GridlineColorIndex { get; set; }
		IPanes Panes { get; }
		IRange RangeSelection { get; }
		int ScrollColumn { get; set; }
		int ScrollRow { get; set; }
		IShapeRange ShapeSelection { get; }
		int SplitColumns { get; set; }
		double SplitHorizontal { get; }
		int SplitRows { get; set; }
		double SplitVertical { get; }
		IWorksheet Worksheet { get; }
		int Zoom { get; set; }
		double ColumnToPoints(double col);
		double RowToPoints(double row);
		void SetSelection(IShapeRange selection, bool replace);
		void SetSelection(IRange selection, IRange activeCell, int activeCellAreaIndex);
	}
}
