namespace SpreadsheetGear
{
	public interface IName
	{
		string Comment { get; set; }
		int Index { get; }
		string Name { get; set; }
		string RefersTo { get; set; }
		IRange RefersToRange { get; }
		bool Visible { get; }
		void Delete();
	}
}
