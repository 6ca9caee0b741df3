namespace SpreadsheetGear
{
	public interface IFont
	{
		/// <summary>
		/// Most settings pair with a read-only Defined flag; ColorIndex, ThemeColor and
		/// TintAndShade have none of their own.
		/// </summary>
		bool Bold { get; set; }
		bool BoldDefined { get; }
		Color Color { get; set; }
		bool ColorDefined { get; }
		int ColorIndex { get; set; }
		bool Italic { get; set; }
		bool ItalicDefined { get; }
		string Name { get; set; }
		bool NameDefined { get; }
		bool OutlineFont { get; set; }
		bool OutlineFontDefined { get; }
		bool Shadow { get; set; }
		bool ShadowDefined { get; }
		double Size { get; set; }
		bool SizeDefined { get; }
		bool Strikethrough { get; set; }
		bool StrikethroughDefined { get; }
		bool Subscript { get; set; }
		bool SubscriptDefined { get; }
		bool Superscript { get; set; }
		bool SuperscriptDefined { get; }
		Themes.ColorSchemeIndex ThemeColor { get; set; }
		double TintAndShade { get; set; }
		UnderlineStyle Underline { get; set; }
		bool UnderlineDefined { get; }
		IWorkbookSet WorkbookSet { get; }
	}
}
