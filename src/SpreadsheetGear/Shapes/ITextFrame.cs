namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// The text of a shape or shape range.
	/// </summary>
	public interface ITextFrame
	{
		/// <summary>
		/// Every settable property here pairs with a Defined flag read alongside it.
		/// </summary>
		bool AutoMargins { get; set; }

		bool AutoMarginsDefined { get; }

		bool AutoSize { get; set; }

		bool AutoSizeDefined { get; }

		ICharacters Characters { get; }

		HAlign HorizontalAlignment { get; set; }

		bool HorizontalAlignmentDefined { get; }

		bool LockText { get; set; }

		bool LockTextDefined { get; }

		double MarginBottom { get; set; }

		bool MarginBottomDefined { get; }

		double MarginLeft { get; set; }

		bool MarginLeftDefined { get; }

		double MarginRight { get; set; }

		bool MarginRightDefined { get; }

		double MarginTop { get; set; }

		bool MarginTopDefined { get; }

		TextOrientation Orientation { get; set; }

		bool OrientationDefined { get; }

		VAlign VerticalAlignment { get; set; }

		bool VerticalAlignmentDefined { get; }

		/// <summary>
		/// Takes a start and a length. Characters has no arguments.
		/// </summary>
		ICharacters GetCharacters(int start, int length);
	}
}
