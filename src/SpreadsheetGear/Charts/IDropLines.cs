namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The drop lines of a chart group.
	/// </summary>
	public interface IDropLines
	{
		IChartFormat Format { get; }
	}
}
