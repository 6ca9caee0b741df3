/*
 * Overlay bits Top, Bottom and Side; Mixed 3 equals Top with Bottom and leaves Side out.
 */
using System;
using System.Runtime;

[Flags]
internal enum Overlay
{
	NoneOverlay = 0,
	Top = 1,
	Bottom = 2,
	Side = 4,
	Mixed = 3
}
