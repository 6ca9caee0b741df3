namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// One data point of a series.
	/// </summary>
	public interface IPoint
	{
		IDataLabel DataLabel { get; }
		/// <summary>
		/// Explosion, markers and InvertIfNegative mirror the ISeries properties for this one
		/// point.
		/// </summary>
		double Explosion { get; set; }
		IChartFormat Format { get; }
		bool HasDataLabel { get; set; }
		bool InvertIfNegative { get; set; }
		Color MarkerBackgroundColor { get; set; }
		Color MarkerForegroundColor { get; set; }
		double MarkerSize { get; set; }
		MarkerStyle MarkerStyle { get; set; }
		bool SecondaryPlot { get; set; }
	}
}
