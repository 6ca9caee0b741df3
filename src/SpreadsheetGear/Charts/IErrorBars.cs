namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The error bars of a series.
	/// </summary>
	public interface IErrorBars
	{
		EndStyleCap EndStyle { get; set; }
		IChartFormat Format { get; }
	}
}
