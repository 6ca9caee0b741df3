/// <summary>
/// Sheet tab bar with compact layout off. It creates a FillTool for its sheet and tests a point
/// against a tab by drawing the tab's outline polygon on a canvas and returning HitTest.
/// </summary>
internal class EditableLayout : SheetTabBar
{
	internal EditableLayout(IApplicationWindow window)
		: base(window)
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override bool UsesCompactLayout()
	{
		return false;
	}

	internal override InteractionTool CreateModel()
	{
		return new FillTool(GetSheet());
	}

	internal override bool TryLayoutTab(SheetTab tab, ViewMetrics metrics, int x, int y)
	{
		DrawingSurface surface = metrics.CreateCanvas();
		try
		{
			surface.DrawPolygon(tab.GetOutline());
			return surface.HitTest(x, y);
		}
		finally
		{
			surface.Flush();
		}
	}
}
