/*
 * Outline, Fill and Text are separate bits; Outline with Fill yields 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum DrawFlags2
{
	NoneDraw = 0,
	Outline = 1,
	Fill = 2,
	Text = 4
}
