/*
 * Border sides as bits; All is 15, which is Top, Bottom, Left and Right (1+2+4+8).
 */
using System;
using System.Runtime;

[Flags]
internal enum BorderFlags
{
	NoneBorder = 0,
	Top = 1,
	Bottom = 2,
	Left = 4,
	Right = 8,
	All = 15
}
