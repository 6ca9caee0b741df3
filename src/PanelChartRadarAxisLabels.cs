/// <summary>
/// Help panel for the radar axis labels node. The formatting itself is done on the node's Number,
/// Alignment and Font children, so there is nothing to apply here.
/// </summary>
class PanelChartRadarAxisLabels : HelpOptionsPanel
{
	public PanelChartRadarAxisLabels() : this(null)
	{
	}

	internal PanelChartRadarAxisLabels(WorkbookSetContext context) : base(context, "Select Number, Alignment or Font to format the radar labels", "Radar Labels", "To Format the Radar Labels:\r\n\r\n  Expand this node,\r\n\r\n  Choose \"Number\", \"Alignment\" or \"Font\".\r\n\r\n  Set format options.", "PanelChartRadarAxisLabels")
	{
	}
}
