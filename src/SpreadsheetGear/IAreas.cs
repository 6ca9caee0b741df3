namespace SpreadsheetGear
{
	public interface IAreas
	{
		/// <summary>
		/// Each item is an IRange in its own right, with all IRange members.
		/// </summary>
		IRange this[int index] { get; }
		int Count { get; }
		IWorkbookSet WorkbookSet { get; }
	}
}
