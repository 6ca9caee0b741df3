/// <summary>
/// Forwards a key handler and sheet context to SheetKeyHandler, adding nothing.
/// </summary>
internal class ContextItemBinder : SheetKeyHandler
{
	internal ContextItemBinder(KeyHandlerBase keyHandler, SheetContext sheetContext) : base(keyHandler, sheetContext)
	{
	}
}
