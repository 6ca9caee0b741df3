using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Deletes the selected cells, shifting the cells beside them left or up, or deletes whole rows
	/// or columns.
	/// </summary>
	class DeleteCellsDialog : ShiftCellsDialogBase
	{
		internal DeleteCellsDialog(IWorkbookSet workbookSet) : base(workbookSet, "DeleteCellsDialog", "Delete", "Left", "&left", "Up", "&up")
		{
		}

		/// <summary>
		/// Whole rows and columns reselect the original range afterwards, as the delete of a row
		/// or column selection does (SelectionCommands.DeleteSelection).
		/// </summary>
		internal override Command CreateCommand(CommandManager manager, IRange entire, IRange reselect)
		{
			Command command = manager.CreateCommandDelete(entire);
			CommandRange.Delete delete = command as CommandRange.Delete;
			if (delete != null)
				delete.ReselectRange = reselect;
			return command;
		}

		internal override Command CreateCommand(CommandManager manager, IRange range, bool across)
		{
			return manager.CreateCommandDelete(range, across ? DeleteShiftDirection.Left : DeleteShiftDirection.Up);
		}
	}
}
