namespace SpreadsheetGear
{
	public interface ITab
	{
		/// <summary>
		/// Tab colour reached through ISheet.Tab; unlike IFont, there are no Defined flags.
		/// </summary>
		Color Color { get; set; }
		int ColorIndex { get; set; }
		Themes.ColorSchemeIndex ThemeColor { get; set; }
		double TintAndShade { get; set; }
	}
}
