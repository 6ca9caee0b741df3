/*
 * Option bits Visible, Locked, Printable and Selectable; AllOpt 15 sets all four.
 */
using System;
using System.Runtime;

[Flags]
internal enum Options
{
	NoneOpt = 0,
	Visible = 1,
	Locked = 2,
	Printable = 4,
	Selectable = 8,
	AllOpt = 15
}
