/// <summary>
/// Members take the values 0 to 3 in the order written, so reordering changes their numbers.
/// </summary>
internal enum PrintSection
{
	Page,
	Body,
	Footer,
	Header
}
