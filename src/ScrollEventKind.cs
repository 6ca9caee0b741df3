/// <summary>
/// What a scroll-bar event did; the values are those of System.Windows.Forms.ScrollEventType.
/// </summary>
internal enum ScrollEventKind
{
	SmallDecrement = 0,
	SmallIncrement = 1,
	LargeDecrement = 2,
	LargeIncrement = 3,
	ThumbPosition = 4,
	ThumbTrack = 5,
	First = 6,
	Last = 7,
	EndScroll = 8
}
