using System;

namespace SpreadsheetGear.Commands
{
	/// <summary>
	/// The parts of a range that a range command saves for undo. The bits equal those of
	/// Worksheet2.CellArea.CellRangeSegment.UpdateOptions, which CommandRange casts them to.
	/// </summary>
	[Flags]
	public enum CommandRangeUndoFlags
	{
		None = 0x0,
		Formats = 0x1,
		Values = 0x2,
		Hyperlinks = 0x4,
		MergeState = 0x8,
		RowInfo = 0x10,
		ColumnInfo = 0x20,
		/// <summary>
		/// The saved range is grown by one cell on each side.
		/// </summary>
		FormatBorders = 0x40,
		FormulaFixups = 0x80,
		Validation = 0x100,
		Comments = 0x200,
		FormatConditions = 0x400,
		AutoFilters = 0x800
	}
}
