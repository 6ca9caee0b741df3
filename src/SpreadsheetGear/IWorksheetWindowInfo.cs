using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
	/// <summary>
	/// Window state of one worksheet: selection, scroll position, splits, zoom and display options.
	/// </summary>
	public interface IWorksheetWindowInfo
	{
		IRange ActiveCell { get; }
		int ActiveCellAreaIndex { get; }
		IPane ActivePane { get; }
		bool DisplayFormulas { get; set; }
		bool DisplayGridlines { get; set; }
		bool DisplayHeadings { get; set; }
		bool DisplayOutline { get; set; }
		bool DisplayRightToLeft { get; }
		bool DisplayZeros { get; set; }
		bool FreezePanes { get; set; }
		Color GridlineColor { get; set; }
		int GridlineColorIndex { get; set; }
		IPanes Panes { get; }
		IRange RangeSelection { get; set; }
		int ScrollColumn { get; set; }
		int ScrollRow { get; set; }
		IShapeRange ShapeSelection { get; set; }
		int SplitColumns { get; set; }
		double SplitHorizontal { get; set; }
		int SplitRows { get; set; }
		double SplitVertical { get; set; }
		WindowView View { get; set; }
		IWorksheet Worksheet { get; }
		int Zoom { get; set; }
		/// <summary>
		/// Column and row positions are doubles, so fractional positions convert to and from
		/// points.
		/// </summary>
		double ColumnToPoints(double col);
		double PointsToColumn(double x);
		double PointsToRow(double y);
		double RowToPoints(double row);
		void SetSelection(IShapeRange selection, bool replace);
		void SetSelection(IRange selection, IRange activeCell, int activeCellAreaIndex);
	}
}
