/*
 * Bold and Italic bits, where BoldAlias names the same value 1 as Bold.
 */
using System;
using System.Runtime;

[Flags]
internal enum Marks
{
	NoneMark = 0,
	Bold = 1,
	Italic = 2,
	BoldAlias = 1
}
