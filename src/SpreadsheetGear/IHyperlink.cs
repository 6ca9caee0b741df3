namespace SpreadsheetGear
{
	public interface IHyperlink
	{
		/// <summary>
		/// All text fields are read-only; they are given once through IHyperlinks.Add.
		/// </summary>
		string Address { get; }
		string EmailSubject { get; }
		IRange Range { get; }
		string ScreenTip { get; }
		string SubAddress { get; }
		string TextToDisplay { get; }
		void Delete();
	}
}
