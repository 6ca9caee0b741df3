namespace SpreadsheetGear
{
	public interface IPageSetup
	{
		bool BlackAndWhite { get; set; }
		double BottomMargin { get; set; }
		string CenterFooter { get; set; }
		string CenterHeader { get; set; }
		bool CenterHorizontally { get; set; }
		bool CenterVertically { get; set; }
		bool Draft { get; set; }
		int FirstPageNumber { get; set; }
		/// <summary>
		/// FitToPagesTall and FitToPagesWide pair with this flag; Zoom is a separate setting.
		/// </summary>
		bool FitToPages { get; set; }
		int FitToPagesTall { get; set; }
		int FitToPagesWide { get; set; }
		double FooterMargin { get; set; }
		double HeaderMargin { get; set; }
		string LeftFooter { get; set; }
		string LeftHeader { get; set; }
		double LeftMargin { get; set; }
		Order Order { get; set; }
		PageOrientation Orientation { get; set; }
		PaperSize PaperSize { get; set; }
		/// <summary>
		/// PrintArea and the print title properties are reference strings, not IRange objects.
		/// </summary>
		string PrintArea { get; set; }
		PrintLocation PrintComments { get; set; }
		PrintErrors PrintErrors { get; set; }
		bool PrintGridlines { get; set; }
		bool PrintHeadings { get; set; }
		bool PrintNotes { get; set; }
		/// <summary>
		/// Quality is split into PrintQuality and PrintQualityVertical.
		/// </summary>
		int PrintQuality { get; set; }
		int PrintQualityVertical { get; set; }
		string PrintTitleColumns { get; set; }
		string PrintTitleRows { get; set; }
		string RightFooter { get; set; }
		string RightHeader { get; set; }
		double RightMargin { get; set; }
		double TopMargin { get; set; }
		int Zoom { get; set; }
	}
}
