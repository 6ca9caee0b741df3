namespace SpreadsheetGear
{
	public interface IPanes
	{
		/// <summary>
		/// Read-only collection reached by index only, not by name.
		/// </summary>
		IPane this[int index] { get; }
		int Count { get; }
	}
}
