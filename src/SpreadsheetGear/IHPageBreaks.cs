namespace SpreadsheetGear
{
	public interface IHPageBreaks
	{
		IHPageBreak this[int index] { get; }
		int Count { get; }
		/// <summary>
		/// Adds a break at the given range and returns it.
		/// </summary>
		IHPageBreak Add(IRange range);
	}
}
