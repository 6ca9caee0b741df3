using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Sets the width of the selected columns. The width must be a number from 0 to 255.
	/// </summary>
	class ColumnWidthDialog : SizeDialogBase
	{
		internal ColumnWidthDialog(IWorkbookSet workbookSet) : base(workbookSet, "ColumnWidthDialog", "Column Width", "&Column width:", 255)
		{
		}

		internal override string GetCurrentSize()
		{
			IRange range = SelectedRange;
			return range != null ? range.ColumnWidth.ToString() : "";
		}

		internal override Command CreateCommand(double size)
		{
			return new RangeCommands.ColumnWidthCommand(SelectedRange, size, false);
		}
	}
}
