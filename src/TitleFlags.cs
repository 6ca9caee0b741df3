/// <summary>
/// Layout options of a chart text element. LayoutElement.ApplyTitleFlags reads the flags under
/// the names that say what they do; the callers' names for the same flags share their values.
/// </summary>
[System.Flags]
internal enum TitleFlags
{
	/// <summary>
	/// Chart and axis titles pass this alone, with a size bound in the chart's frame.
	/// </summary>
	Title = AlwaysWrap,
	/// <summary>
	/// Every axis label: labels centred under their ticks are not clipped to their own box.
	/// </summary>
	AlignCenter = Unplaced,
	/// <summary>
	/// Legend entries, which are left-aligned: a shortened single line keeps its start in place.
	/// </summary>
	flag_2 = Relative,
	AlignMiddle = Sticky,
	WordWrap = AlwaysWrap,
	/// <summary>
	/// Value labels sized 0 × 0 and stacked labels on a vertical axis, whose height bound is only
	/// their share of the axis: the text is measured without the bound.
	/// </summary>
	AlignTop = Clip,
	/// <summary>
	/// Data labels and legend entries: text with a break or a line feed takes more than one line.
	/// </summary>
	flag_6 = WrapAtBreaks,
	/// <summary>
	/// Passed only with AlignBottom, as ClipIfSingleWord is read only under WrapAtBreaks.
	/// </summary>
	AlignRight = ClipIfSingleWord,
	/// <summary>
	/// Flat labels on a horizontal axis wrap at breaks; a single long word does not, so crowded
	/// labels still overflow and are slanted.
	/// </summary>
	AlignBottom = WrapAtBreaks,
	Clip = 1,
	AlwaysWrap = 2,
	WrapAtBreaks = 4,
	ClipIfSingleWord = 8,
	/// <summary>
	/// The size bound is already in the text's own frame and is not rotated again. Category and
	/// radar labels pass it as AlignMiddle: their slanted labels are bounded along the baseline.
	/// </summary>
	Sticky = 16,
	Relative = 32,
	Unplaced = 64
}
