using System.Collections.Generic;

/// <summary>
/// Creates print commands and reads printer settings.
/// </summary>
internal interface ICommandFactory
{
    bool IsPrintingAvailable();
    SpreadsheetGear.Commands.Command CreatePrintCommand(SpreadsheetGear.ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat, bool showDialog, bool preview);
    SpreadsheetGear.Commands.Command CreatePrintCommand(ICollection<SpreadsheetGear.IPrintable> printables, bool showDialog, bool preview);
    object GetPrinterSettings(string printerName);
    /// <summary>
    /// Returns false when no default printer is found.
    /// </summary>
    bool TryGetDefaultPrinter(out string printerName);
    void SetPaperSource(object settings, string port, int paperSource);
}
