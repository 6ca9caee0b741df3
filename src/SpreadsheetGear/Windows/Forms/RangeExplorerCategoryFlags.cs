using System;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// The categories the range explorer shows.
	/// </summary>
	[Flags]
	public enum RangeExplorerCategoryFlags
	{
		/// <summary>
		/// Single bits, so values combine with |. None is 0.
		/// </summary>
		None = 0x0,
		NumberFormat = 0x1,
		Alignment = 0x2,
		Font = 0x4,
		Borders = 0x8,
		Interior = 0x10,
		Protection = 0x20,
		Hyperlink = 0x40,
		Validation = 0x80,
		FormatConditions = 0x100,
		/// <summary>
		/// All is the OR of the nine single bits, 0x1FF. A new category must be added here too.
		/// </summary>
		All = NumberFormat | Alignment | Font | Borders | Interior | Protection | Hyperlink | Validation | FormatConditions
	}
}
