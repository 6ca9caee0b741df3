/*
 * View bits Grid, Ruler, Headings and Zoom; Full 15 sets all four.
 */
using System;
using System.Runtime;

[Flags]
internal enum ViewFlags
{
	NoneView = 0,
	Grid = 1,
	Ruler = 2,
	Headings = 4,
	Zoom = 8,
	Full = 15
}
