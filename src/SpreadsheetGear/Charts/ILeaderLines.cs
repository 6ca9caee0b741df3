namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The leader lines of a series.
	/// </summary>
	public interface ILeaderLines
	{
		IChartFormat Format { get; }
	}
}
