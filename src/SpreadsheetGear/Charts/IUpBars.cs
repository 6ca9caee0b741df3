namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The up bars of a chart group.
	/// </summary>
	public interface IUpBars
	{
		IChartFormat Format { get; }
	}
}
