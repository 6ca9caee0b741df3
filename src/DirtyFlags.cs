using System;

/// <summary>
/// What a view or its controller has to bring up to date before the next paint. flag_0 is the
/// empty set. flag_1 suspends invalidation, flag_2 asks for a relayout, flag_3 for the scroll
/// bars, flag_4 for the chart window, flag_5 and flag_6 reload the cell and shape selection;
/// flag_7 to flag_11 repaint the Open, Closed, Pending, Ready and Stale tracks. flag_12 is every
/// track (a relayout repaints them all) and flag_13 everything from flag_2 on (a new view); both
/// are cleared by the passes that clear their parts.
/// </summary>
[Flags]
internal enum DirtyFlags
{
	flag_0 = 0,
	flag_1 = 0x1,
	flag_2 = 0x2,
	flag_3 = 0x4,
	flag_4 = 0x8,
	flag_5 = 0x10,
	flag_6 = 0x20,
	flag_7 = 0x40,
	flag_8 = 0x80,
	flag_9 = 0x100,
	flag_10 = 0x200,
	flag_11 = 0x400,
	flag_12 = flag_7 | flag_8 | flag_9 | flag_10 | flag_11,
	flag_13 = flag_2 | flag_3 | flag_4 | flag_5 | flag_6 | flag_12
}
