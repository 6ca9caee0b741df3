/*
 * Sheet type that only passes its worksheet to SheetBase.
 */
using System.Security;

internal class PrintableSheet : SheetBase, SpreadsheetGear.IPrintable, SpreadsheetGear.ISheet, SpreadsheetGear.IModule
{
	internal PrintableSheet(Worksheet2 worksheet) : base(worksheet)
	{
	}
}
