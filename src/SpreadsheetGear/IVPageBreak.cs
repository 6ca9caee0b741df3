namespace SpreadsheetGear
{
	public interface IVPageBreak
	{
		IRange Location { get; }
		void Delete();
	}
}
