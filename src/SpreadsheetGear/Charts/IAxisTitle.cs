namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The title of an axis.
	/// </summary>
	public interface IAxisTitle
	{
		IFont Font { get; }
		IChartFormat Format { get; }
		bool IncludeInLayout { get; set; }
		int Orientation { get; set; }
		string Text { get; set; }
	}
}
