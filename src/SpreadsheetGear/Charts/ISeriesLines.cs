namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The series lines of a chart group.
	/// </summary>
	public interface ISeriesLines
	{
		IChartFormat Format { get; }
	}
}
