using SpreadsheetGear.Charts;

/// <summary>
/// Options panel for the title text of one axis and whether that title takes part in automatic
/// chart layout.
/// </summary>
internal class PanelChartAxisTitle : ChartTitlePanel
{
	private IAxis axis;

	public PanelChartAxisTitle() :
		this(null)
	{
	}

	internal PanelChartAxisTitle(WorkbookSetContext context) :
		base(context)
	{
		this.SetCaptions("&Include the axis title in automatic chart layout", "PanelChartAxisTitle");
	}

	/// <summary>
	/// Stores the axis whose title this panel edits and reloads the controls from it.
	/// </summary>
	internal void SetAxis(IAxis axis)
	{
		this.axis = axis;
		base.RunGuarded();
	}

	internal override string GetTitle()
	{
		return "Select or enter axis title options";
	}

	internal override bool HasEditableTitle()
	{
		return this.GetActiveValidator().HasActiveChart && this.axis != null && this.axis.HasTitle;
	}

	internal override string GetTitleText()
	{
		return ((AxisAdapter.AxisTitleWrapper)this.axis.AxisTitle).GetDisplayText(true);
	}

	internal override bool GetTitleIncludeInLayout()
	{
		return this.axis.AxisTitle.IncludeInLayout;
	}

	/// <summary>
	/// An empty text removes the title.
	/// </summary>
	internal override SpreadsheetGear.Commands.Command CreateTextCommand(string text)
	{
		return new ChartCommand.AxisTitleCommand(this.GetActiveValidator().ActiveChart, this.axis, text);
	}

	internal override SpreadsheetGear.Commands.Command CreateLayoutCommand(bool includeInLayout)
	{
		return new ChartCommand.AxisTitleLayoutCommand(this.GetActiveValidator().ActiveChart, this.axis, includeInLayout);
	}
}
