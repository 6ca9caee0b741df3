/// <summary>
/// Font style bits, with the values of System.Drawing.FontStyle.
/// </summary>
[System.Flags]
internal enum FontStyle2
{
	Regular = 0,
	Bold2 = 1,
	Italic2 = 2,
	Underline = 4,
	Strikethrough2 = 8
}
