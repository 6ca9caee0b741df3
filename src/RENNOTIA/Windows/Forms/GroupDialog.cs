using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Groups the rows or the columns of the selection.
	/// </summary>
	class GroupDialog : RowsOrColumnsDialogBase
	{
		internal GroupDialog(IWorkbookSet workbookSet) : base(workbookSet, "GroupDialog", "Group")
		{
		}

		internal override Command CreateCommand(IRange range, bool rows)
		{
			return new RangeCommands.GroupCommand(range, rows);
		}
	}
}
