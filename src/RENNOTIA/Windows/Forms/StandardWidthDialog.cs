using System;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Sets the standard column width of the active worksheet. The width must be a number from 0
	/// to 255.
	/// </summary>
	class StandardWidthDialog : SizeDialogBase
	{
		internal StandardWidthDialog(IWorkbookSet workbookSet) : base(workbookSet, "StandardWidthDialog", "Standard Width", "&Standard column width:", 255)
		{
		}

		internal override string GetCurrentSize()
		{
			IWorksheet worksheet = ActiveWorksheet;
			return worksheet != null ? worksheet.StandardWidth.ToString() : "";
		}

		internal override Command CreateCommand(double size)
		{
			return new WorksheetCommand.SetStandardColumnWidthCommand(ActiveWorksheet, size);
		}
	}
}
