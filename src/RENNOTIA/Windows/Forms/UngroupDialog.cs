using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Ungroups the rows or the columns of the selection.
	/// </summary>
	class UngroupDialog : RowsOrColumnsDialogBase
	{
		internal UngroupDialog(IWorkbookSet workbookSet) : base(workbookSet, "UngroupDialog", "Ungroup")
		{
		}

		internal override Command CreateCommand(IRange range, bool rows)
		{
			return new RangeCommands.UngroupCommand(range, rows);
		}
	}
}
