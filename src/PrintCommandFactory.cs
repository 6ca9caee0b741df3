using System.Collections.Generic;

/// <summary>
/// Makes the Windows Forms print commands, which print, preview or show the print dialog.
/// </summary>
internal class PrintCommandFactory : ICommandFactory
{
	SpreadsheetGear.Commands.Command ICommandFactory.CreatePrintCommand(SpreadsheetGear.ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat, bool preview, bool showDialog)
	{
		return new SpreadsheetGear.Windows.Forms.CommandPrint(sheet, printWhat, preview, showDialog);
	}

	SpreadsheetGear.Commands.Command ICommandFactory.CreatePrintCommand(ICollection<SpreadsheetGear.IPrintable> printables, bool preview, bool showDialog)
	{
		return new SpreadsheetGear.Windows.Forms.CommandPrint(printables, preview, showDialog);
	}
}
