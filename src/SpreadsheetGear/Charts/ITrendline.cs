namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// A trendline of a series.
	/// </summary>
	public interface ITrendline
	{
		double Backward { get; set; }
		IDataLabel DataLabel { get; }
		bool DisplayEquation { get; set; }
		bool DisplayRSquared { get; set; }
		IChartFormat Format { get; }
		double Forward { get; set; }
		int Index { get; }
		/// <summary>
		/// Intercept and Name each have an IsAuto flag; Order and Period are plain ints.
		/// </summary>
		double Intercept { get; set; }
		bool InterceptIsAuto { get; set; }
		string Name { get; set; }
		bool NameIsAuto { get; set; }
		int Order { get; set; }
		int Period { get; set; }
		TrendlineType Type { get; set; }
		void Delete();
	}
}
