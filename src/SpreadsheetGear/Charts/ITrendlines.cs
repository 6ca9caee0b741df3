namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The trendlines of a series.
	/// </summary>
	public interface ITrendlines
	{
		int Count { get; }
		ITrendline this[int index] { get; }
		ITrendline Add(TrendlineType type);
	}
}
