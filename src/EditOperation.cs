/// <summary>
/// What changed on a workbook, as workbook-change notices (IWorkbookNotifier.OnEditOperation) report
/// it.
/// </summary>
internal enum EditOperation
{
	/// <summary>
	/// Sheets were added, copied or deleted.
	/// </summary>
	SheetsChanged,
	/// <summary>
	/// Workbook protection or the encryption key changed.
	/// </summary>
	Protection,
	/// <summary>
	/// A workbook option or a style changed (precision as displayed, read-only recommended, link
	/// options).
	/// </summary>
	Options,
	/// <summary>
	/// The workbook's path, and so its full name, changed.
	/// </summary>
	FullName,
	DefinedNames,
	Palette,
	DrawingObjects,
	/// <summary>
	/// The workbook is about to be saved.
	/// </summary>
	BeforeSave
}
