namespace SpreadsheetGear
{
	public interface ICharacters
	{
		/// <summary>
		/// A span of text from IRange.GetCharacters, given by start and length.
		/// </summary>
		int Count { get; }
		IFont Font { get; }
		string Text { get; set; }
		IWorkbookSet WorkbookSet { get; }
		void Delete();
		void Insert(string text);
	}
}
