/*
 * Text style bits whose values skip 8, with Strike at 16 and Subscript at 32.
 */
using System;
using System.Runtime;

[Flags]
internal enum TextFlags
{
	Bold = 1,
	Italic = 2,
	Underline = 4,
	Strike = 16,
	Subscript = 32
}
