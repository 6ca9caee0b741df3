namespace SpreadsheetGear
{
	public interface ICharacters
	{
		IFont Font { get; }
		string Text { get; set; }
		void Delete();
	}
}
