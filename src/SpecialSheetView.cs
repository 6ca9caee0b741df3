/// <summary>
/// The public sheet of a worksheet kept as a special sheet (one that is read and written but
/// not worked with as a grid); all behaviour comes from SheetBase and the interfaces it
/// implements.
/// </summary>
internal sealed class SpecialSheetView : SheetBase, SpreadsheetGear.IPrintable, SpreadsheetGear.ISheet
{
	internal SpecialSheetView(Worksheet2 worksheet) : base(worksheet)
	{
	}
}
