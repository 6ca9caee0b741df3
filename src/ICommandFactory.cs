using System.Collections.Generic;

/// <summary>
/// Creates print commands and reads printer settings.
/// </summary>
internal interface ICommandFactory
{
    bool IsPrintingAvailable();
    SpreadsheetGear.Commands.Command CreatePrintCommand(SpreadsheetGear.ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat, bool preview, bool showDialog);
    SpreadsheetGear.Commands.Command CreatePrintCommand(ICollection<SpreadsheetGear.IPrintable> printables, bool preview, bool showDialog);
    object GetPrinterSettings(string printerName);
    /// <summary>
    /// Returns false when no default printer is found.
    /// </summary>
    bool TryGetDefaultPrinter(out string printerName);
    void SetPaperSource(object settings, string port, int paperSource);
}
