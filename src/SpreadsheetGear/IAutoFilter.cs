namespace SpreadsheetGear
{
	public interface IAutoFilter
	{
		/// <summary>
		/// Filters are read-only here; criteria are given through IRange.AutoFilter.
		/// </summary>
		IFilters Filters { get; }
		void ApplyFilter();
		void ShowAllData();
	}
}
