/// <summary>
/// The panes of a printed page; the values index the page's renderers, so they stay within 0..3.
/// </summary>
internal enum PrintPane
{
	TitleCorner,
	TitleRows,
	TitleColumns,
	Body
}
