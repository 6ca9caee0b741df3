namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The walls of a 3-D chart.
	/// </summary>
	public interface IWalls
	{
		IChartFormat Format { get; }
	}
}
