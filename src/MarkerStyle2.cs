/// <summary>
/// Which part of a format changed: fill, line, text, or a refresh of the automatic parts.
/// </summary>
internal enum MarkerStyle2
{
	Fill,
	Line,
	Text,
	Refresh
}
