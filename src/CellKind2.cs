/// <summary>
/// The kind of a filter value. The order is the sort order: dates, then numbers, then text.
/// </summary>
internal enum CellKind2
{
	Date,
	Number,
	Text
}
