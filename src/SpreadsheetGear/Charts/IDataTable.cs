namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The data table of a chart.
	/// </summary>
	public interface IDataTable
	{
		IChartFormat Format { get; }
		bool HasBorderHorizontal { get; set; }
		bool HasBorderOutline { get; set; }
		bool HasBorderVertical { get; set; }
		bool ShowLegendKey { get; set; }
	}
}
