namespace SpreadsheetGear
{
	public interface IVPageBreak
	{
		PageBreakExtent Extent { get; }
		/// <summary>
		/// Location is settable, so a break can be moved without deleting it.
		/// </summary>
		IRange Location { get; set; }
		void Delete();
	}
}
