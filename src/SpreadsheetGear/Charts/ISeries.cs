namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// A chart series.
	/// </summary>
	public interface ISeries
	{
		/// <summary>
		/// Settable here, while IChartGroup.AxisGroup is read-only.
		/// </summary>
		AxisGroup AxisGroup { get; set; }
		BarShape BarShape { get; set; }
		object BubbleSizes { get; set; }
		ChartType ChartType { get; set; }
		IDataLabels DataLabels { get; }
		IErrorBars ErrorBars { get; }
		double Explosion { get; set; }
		IChartFormat Format { get; }
		bool Has3DEffect { get; set; }
		bool HasDataLabels { get; set; }
		bool HasErrorBars { get; set; }
		bool HasLeaderLines { get; set; }
		bool InvertIfNegative { get; set; }
		ILeaderLines LeaderLines { get; }
		Color MarkerBackgroundColor { get; set; }
		Color MarkerForegroundColor { get; set; }
		double MarkerSize { get; set; }
		MarkerStyle MarkerStyle { get; set; }
		string Name { get; set; }
		IPoints Points { get; }
		bool Smooth { get; set; }
		ITrendlines Trendlines { get; }
		/// <summary>
		/// Values, XValues and BubbleSizes are typed object, so the compiler does not check what is
		/// assigned.
		/// </summary>
		object Values { get; set; }
		object XValues { get; set; }
		void Delete();
		/// <summary>
		/// One overload takes a single amount; the other takes separate plus and minus value
		/// strings.
		/// </summary>
		IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, double amount);
		IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, string plusValues, string minusValues);
	}
}
