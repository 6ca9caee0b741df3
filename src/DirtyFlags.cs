using System;

/// <summary>
/// What a view or its controller has to bring up to date before the next paint. flag_0 is the
/// empty set; the named members are the flags the chart, message and canvas views use.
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
	flag_12 = 0x800,
	flag_13 = 0x1000,
	ShapeSelection = 0x2000,
	Selection = 0x4000,
	OpenTrack = 0x8000,
	ClosedTrack = 0x10000,
	PendingTrack = 0x20000,
	ReadyTrack = 0x40000,
	StaleTrack = 0x80000,
	Bounds = 0x100000,
	Paint = 0x200000,
	Full = 0x400000,
	Content = 0x800000,
	Position = 0x1000000,
	Size = 0x2000000
}
