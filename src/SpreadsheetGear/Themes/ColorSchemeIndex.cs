namespace SpreadsheetGear.Themes
{
	/// <summary>
	/// A color of the theme's color scheme. Values 0 and up are the scheme slots in the order of
	/// the color scheme (the readers and writers cast theme indexes straight to it).
	/// </summary>
	public enum ColorSchemeIndex
	{
		/// <summary>
		/// Not a theme color.
		/// </summary>
		None = -1,
		Text1 = 0,
		Background1 = 1,
		Text2 = 2,
		Background2 = 3,
		Accent1 = 4,
		Accent2 = 5,
		Accent3 = 6,
		Accent4 = 7,
		Accent5 = 8,
		Accent6 = 9
	}
}
