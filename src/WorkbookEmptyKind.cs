/// <summary>
/// The sheet change a workbook announces before making it.
/// </summary>
internal enum WorkbookEmptyKind
{
    /// <summary>A sheet is added, new or copied.</summary>
    SheetAdded = 0,
    /// <summary>A sheet is deleted or moved.</summary>
    SheetsChanged = 1
}
