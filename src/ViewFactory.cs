/// <summary>
/// Builds the sheet view's parts: a ModeBehavior scroll controller on the view host, a
/// KeyStateAdapter over the key handler and a RangeSelectTool over the input handler.
/// </summary>
internal class ViewFactory : SheetMessageViewBase
{
	internal ViewFactory(ViewControllerBase controller)
		: base(controller)
	{
	}

	internal override ScrollControllerBase CreateScrollController()
	{
		return new ModeBehavior(GetViewHost());
	}

	internal override WorkbookCommandHandler CreateFallbackElement()
	{
		return new KeyStateAdapter(GetKeyHandler());
	}

	internal override InteractionTool CreateFallbackHandle()
	{
		return new RangeSelectTool(GetInputHandler());
	}
}
