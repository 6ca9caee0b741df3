namespace SpreadsheetGear
{
	public interface IHPageBreak
	{
		IRange Location { get; }
		void Delete();
	}
}
