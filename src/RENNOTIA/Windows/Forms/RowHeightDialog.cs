using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Sets the height of the selected rows. The height must be a number from 0 to 409.
	/// </summary>
	class RowHeightDialog : SizeDialogBase
	{
		internal RowHeightDialog(IWorkbookSet workbookSet) : base(workbookSet, "RowHeightDialog", "Row Height", "&Row height:", 409)
		{
		}

		internal override string GetCurrentSize()
		{
			IRange range = SelectedRange;
			return range != null ? range.RowHeight.ToString() : "";
		}

		internal override Command CreateCommand(double size)
		{
			return new RangeCommands.RowHeightCommand(SelectedRange, size, false);
		}
	}
}
