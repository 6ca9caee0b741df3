/// <summary>
/// Help panel for the chart area node. The formatting itself is done on the node's Font, Fill
/// and Line children, so there is nothing to apply here.
/// </summary>
class ChartAreaOptionsPanel : HelpOptionsPanel
{
	public ChartAreaOptionsPanel() : this(null)
	{
	}

	internal ChartAreaOptionsPanel(WorkbookSetContext context) : base(context, "Select Font, Fill or Line to format the chart area", "Chart Area", "To Format the Chart Area:\r\n\r\n  Expand this node,\r\n\r\n  Choose \"Font\", \"Fill\" or \"Line\".\r\n\r\n  Set format options.", "PanelChartArea")
	{
	}
}
