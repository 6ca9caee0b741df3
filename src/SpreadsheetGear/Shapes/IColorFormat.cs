namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// A color of a fill, line or gradient stop.
	/// </summary>
	public interface IColorFormat
	{
		Color RGB { get; set; }

		bool RGBDefined { get; }

		/// <summary>
		/// Palette index: 0 to 63 from the workbook, 64 window text, 65 window.
		/// </summary>
		int SchemeColor { get; set; }

		bool SchemeColorDefined { get; }

		SpreadsheetGear.Themes.ColorSchemeIndex ThemeColor { get; set; }

		/// <summary>
		/// From -1.0 (darker) to 1.0 (lighter).
		/// </summary>
		double TintAndShade { get; set; }
	}
}
