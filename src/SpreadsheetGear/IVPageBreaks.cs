namespace SpreadsheetGear
{
	public interface IVPageBreaks
	{
		IVPageBreak this[int index] { get; }
		int Count { get; }
		/// <summary>
		/// Adds a break at the given range and returns it.
		/// </summary>
		IVPageBreak Add(IRange range);
	}
}
