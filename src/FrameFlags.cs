/*
 * Frame bits: Left 1, Top 2, Margin 28 spanning bits 4, 8 and 16, and Padding 32.
 */
using System;
using System.Runtime;

[Flags]
internal enum FrameFlags
{
	Left = 1,
	Top = 2,
	Margin = 28,
	Padding = 32
}
