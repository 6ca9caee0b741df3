/*
 * Display parts as bits; AllDisplay 15 sets Grid, Headers, Footers and Scrollbars together.
 */
using System;
using System.Runtime;

[Flags]
internal enum Display2
{
	NoneDisplay = 0,
	Grid = 1,
	Headers = 2,
	Footers = 4,
	Scrollbars = 8,
	AllDisplay = 15
}
