namespace SpreadsheetGear.Themes
{
	/// <summary>
	/// The theme font a font follows; stored as is in the font scheme of a format record.
	/// </summary>
	public enum ThemeFont
	{
		None,
		Major,
		Minor
	}
}
