namespace SpreadsheetGear
{
	public interface IBorder
	{
		Color Color { get; set; }
		bool ColorDefined { get; }
		int ColorIndex { get; set; }
		LineStyle LineStyle { get; set; }
		bool LineStyleDefined { get; }
		Themes.ColorSchemeIndex ThemeColor { get; set; }
		double TintAndShade { get; set; }
		/// <summary>
		/// Uses BorderWeight, whose zero value is Hairline.
		/// </summary>
		BorderWeight Weight { get; set; }
		bool WeightDefined { get; }
		IWorkbookSet WorkbookSet { get; }
	}
}
