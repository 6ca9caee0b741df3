namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The data label of a point or of a trendline.
	/// </summary>
	public interface IDataLabel
	{
		bool AutoText { get; set; }
		IFont Font { get; }
		IChartFormat Format { get; }
		string NumberFormat { get; set; }
		bool NumberFormatLinked { get; set; }
		int Orientation { get; set; }
		DataLabelPosition Position { get; set; }
		bool ShowBubbleSize { get; set; }
		bool ShowCategoryName { get; set; }
		bool ShowLegendKey { get; set; }
		bool ShowPercentage { get; set; }
		bool ShowValue { get; set; }
		string Text { get; set; }
	}
}
