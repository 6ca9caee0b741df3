namespace SpreadsheetGear
{
	public interface IFilter
	{
		bool On { get; }
		AutoFilterOperator Operator { get; }
		/// <summary>
		/// Criteria are typed object, matching the criteria arguments of IRange.AutoFilter.
		/// </summary>
		object Criteria1 { get; }
		object Criteria2 { get; }
	}
}
