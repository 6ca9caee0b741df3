/// <summary>
/// Forwards scroll, layout and redraw requests from an application window to the scroll controller
/// of its current view. Each call walks from the window to the view controller, the current view
/// and then the scroll controller anew.
/// </summary>
internal class SheetViewHost
{
	private IApplicationWindow window;

	internal SheetViewHost(IApplicationWindow applicationWindow)
	{
		window = applicationWindow;
	}
	/// <summary>
	/// IsReady reads the controller's scroll-active flag; IsDirty and SetDirty read and write its
	/// enabled flag.
	/// </summary>
	internal bool IsReady()
	{
		return this.GetSheetView().IsScrollActive();
	}
	internal bool IsDirty()
	{
		return this.GetSheetView().IsEnabled();
	}
	internal void SetDirty(bool value)
	{
		this.GetSheetView().SetEnabled(value);
	}
	internal ScrollControllerBase GetSheetView()
	{
		return this.GetWorkbookState().GetScrollController();
	}
	internal ChartElementBase GetWorkbookState()
	{
		return this.GetSession().GetCurrentView();
	}
	internal ViewControllerBase GetSession()
	{
		return this.GetProvider().GetViewController();
	}
	internal IApplicationWindow GetProvider()
	{
		return this.window;
	}
	internal void RequestRedraw()
	{
		this.GetSheetView().RefreshIfNeeded();
	}
	internal void ApplyEdit(object sender, MeasuredValue value, bool first, bool second)
	{
		this.GetSheetView().HandleScroll(sender, value, first, second);
	}
	internal void ClearState()
	{
	}
	internal void LayoutRange(double tabRatio, int scrollBarWidth, int scrollBarHeight, bool showTabs, bool showHorizontal, bool showVertical)
	{
		this.GetSheetView().UpdateScrollFrame(tabRatio, scrollBarWidth, scrollBarHeight, showTabs, showHorizontal, showVertical);
	}
	internal bool ProcessRows(bool vertical, ScrollControllerBase.ScrollMode mode, bool force, int amount)
	{
		return this.GetSheetView().TryStepScroll(vertical, mode, force, amount);
	}
}
