/*
 * Filter bits; AllFilter 15 combines Text, Number, Date and Color.
 */
using System;
using System.Runtime;

[Flags]
internal enum Filter
{
	NoneFilter = 0,
	Text = 1,
	Number = 2,
	Date = 4,
	Color = 8,
	AllFilter = 15
}
