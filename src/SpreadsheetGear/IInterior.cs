namespace SpreadsheetGear
{
	public interface IInterior
	{
		/// <summary>
		/// The fill and the pattern each have their own colour, index, theme colour and tint, set
		/// separately.
		/// </summary>
		Color Color { get; set; }
		bool ColorDefined { get; }
		int ColorIndex { get; set; }
		Pattern Pattern { get; set; }
		Color PatternColor { get; set; }
		bool PatternColorDefined { get; }
		int PatternColorIndex { get; set; }
		bool PatternDefined { get; }
		Themes.ColorSchemeIndex PatternThemeColor { get; set; }
		double PatternTintAndShade { get; set; }
		Themes.ColorSchemeIndex ThemeColor { get; set; }
		double TintAndShade { get; set; }
	}
}
