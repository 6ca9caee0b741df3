/*
 * Bold and Italic are separate bits, and Both, 3, is their combination.
 */
using System;
using System.Runtime;

[Flags]
internal enum Formats2
{
	NoneFormat = 0,
	Bold = 1,
	Italic = 2,
	Both = 3
}
