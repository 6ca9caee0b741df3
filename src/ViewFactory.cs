/// <summary>
/// Supplies the scroll state, fallback command handler and fallback tool for the sheet view of a
/// workbook canvas.
/// </summary>
internal class ViewFactory : SheetMessageViewBase
{
	internal ViewFactory(ViewControllerBase controller)
		: base(controller)
	{
	}

	internal override ScrollControllerBase CreateSheetViewState()
	{
		return new ModeBehavior(GetScrollOwner());
	}

	internal override WorkbookCommandHandler CreateFallbackElement()
	{
		return new KeyStateAdapter(GetCommandOwner());
	}

	internal override InteractionTool CreateFallbackHandle()
	{
		return new RangeSelectTool(GetToolOwner());
	}
}
