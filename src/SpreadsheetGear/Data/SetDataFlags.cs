using System;

namespace SpreadsheetGear.Data
{
	/// <summary>
	/// Options for copying a DataTable into a worksheet.
	/// </summary>
	[Flags]
	public enum SetDataFlags
	{
		NoColumnHeaders = 0x1,
		InsertCells = 0x2,
		AllText = 0x4,
		WrapToNewWorksheet = 0x8,
		/// <summary>
		/// Wraps at 65536 rows instead of 1048576.
		/// </summary>
		WrapToNewWorksheet64K = 0x10,
		WrapNoColumnHeaders = 0x20
	}
}
