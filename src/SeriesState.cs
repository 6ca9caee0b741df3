/// <summary>
/// The data-label flags of a series format, as the .xls attached-label record stores them.
/// </summary>
[System.Flags]
internal enum SeriesState
{
	None = 0,
	ShowValue = 1,
	ShowPercent = 2,
	ShowLabelAndPercent = 4,
	ShowLabel = 16,
	ShowBubbleSizes = 32
}
