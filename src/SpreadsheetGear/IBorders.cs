namespace SpreadsheetGear
{
	public interface IBorders
	{
		/// <summary>
		/// Has the same settings as IBorder, plus an indexer to reach each border by BordersIndex.
		/// </summary>
		IBorder this[BordersIndex index] { get; }
		Color Color { get; set; }
		bool ColorDefined { get; }
		int ColorIndex { get; set; }
		int Count { get; }
		LineStyle LineStyle { get; set; }
		bool LineStyleDefined { get; }
		Themes.ColorSchemeIndex ThemeColor { get; set; }
		double TintAndShade { get; set; }
		BorderWeight Weight { get; set; }
		bool WeightDefined { get; }
		IWorkbookSet WorkbookSet { get; }
	}
}
