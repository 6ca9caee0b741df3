/*
 * Both overloads return a Command that prints and take the same preview and showDialog flags; one
 * targets a sheet with a PrintWhat, the other any collection of printables.
 */
using System.Collections.Generic;

/// <summary>
/// Creates print commands.
/// </summary>
internal interface ICommandFactory
{
    SpreadsheetGear.Commands.Command CreatePrintCommand(SpreadsheetGear.ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat, bool preview, bool showDialog);
    SpreadsheetGear.Commands.Command CreatePrintCommand(ICollection<SpreadsheetGear.IPrintable> printables, bool preview, bool showDialog);
}
