/// <summary>
/// Help panel for the plot area and the up and down bars nodes. The formatting itself is done on
/// the node's Fill and Line children, so there is nothing to apply here.
/// </summary>
class PanelChartAreaFormat : HelpOptionsPanel
{
	public PanelChartAreaFormat() : this(null)
	{
	}

	internal PanelChartAreaFormat(WorkbookSetContext context) : base(context, "Select Fill or Line to format this area", "Format", "To Format this Area:\r\n\r\n  Expand this node,\r\n\r\n  Choose \"Fill\" or \"Line\".\r\n\r\n  Set format options.", "PanelChartAreaFormat")
	{
	}
}
