namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The floor of a 3-D chart.
	/// </summary>
	public interface IFloor
	{
		IChartFormat Format { get; }
	}
}
