namespace SpreadsheetGear
{
	public interface IFilters
	{
		/// <summary>
		/// Read-only list of IFilter, reached through IAutoFilter.Filters.
		/// </summary>
		IFilter this[int index] { get; }
		int Count { get; }
	}
}
