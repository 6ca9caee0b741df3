namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The high-low lines of a chart group.
	/// </summary>
	public interface IHiLoLines
	{
		IChartFormat Format { get; }
	}
}
