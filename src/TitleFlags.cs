/// <summary>
/// Layout options of a chart text element.
/// </summary>
[System.Flags]
internal enum TitleFlags
{
	Title = 1,
	AlignCenter = 2,
	flag_2 = 4,
	AlignMiddle = 8,
	WordWrap = 16,
	AlignTop = 32,
	flag_6 = 64,
	AlignRight = 128,
	AlignBottom = 256,
	Clip = 512,
	AlwaysWrap = 1024,
	WrapAtBreaks = 2048,
	ClipIfSingleWord = 4096,
	/// <summary>
	/// The size bound is already in the text's own frame and is not rotated again. Category and
	/// radar labels pass it as AlignMiddle: their slanted labels are bounded along the baseline.
	/// </summary>
	Sticky = AlignMiddle,
	Relative = 16384,
	Unplaced = 32768
}
