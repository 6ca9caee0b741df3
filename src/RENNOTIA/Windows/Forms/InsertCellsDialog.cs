using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Inserts cells at the selection, shifting the cells beside it right or down, or inserts whole
	/// rows or columns.
	/// </summary>
	class InsertCellsDialog : ShiftCellsDialogBase
	{
		internal InsertCellsDialog(IWorkbookSet workbookSet) : base(workbookSet, "InsertCellsDialog", "Insert", "Right", "r&ight", "Down", "&down")
		{
		}

		/// <summary>
		/// Whole rows and columns reselect the original range afterwards, as the insert of a row
		/// or column selection does (SelectionCommands.InsertSelection).
		/// </summary>
		internal override Command CreateCommand(CommandManager manager, IRange entire, IRange reselect)
		{
			Command command = manager.CreateCommandInsert(entire);
			CommandRange.Insert insert = command as CommandRange.Insert;
			if (insert != null)
				insert.ReselectRange = reselect;
			return command;
		}

		internal override Command CreateCommand(CommandManager manager, IRange range, bool across)
		{
			return manager.CreateCommandInsert(range, across ? InsertShiftDirection.Right : InsertShiftDirection.Down);
		}
	}
}
