namespace SpreadsheetGear
{
    /// <summary>
    /// Workbook file format.
    /// </summary>
    public enum FileFormat
    {
        Excel8,
        OpenXMLWorkbook,
        CSV,
        UnicodeText,
        OpenXMLWorkbookMacroEnabled,
    }
}
