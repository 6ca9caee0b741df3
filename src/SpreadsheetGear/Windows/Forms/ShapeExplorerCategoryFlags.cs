using System;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// The categories the shape explorer shows.
	/// </summary>
	[Flags]
	public enum ShapeExplorerCategoryFlags
	{
		None = 0x0,
		Alignment = 0x1,
		Font = 0x2,
		Fill = 0x4,
		Line = 0x8,
		Protection = 0x10,
		AutoShape = 0x20,
		Control = 0x40,
		All = Alignment | Font | Fill | Line | Protection | AutoShape | Control
	}
}
