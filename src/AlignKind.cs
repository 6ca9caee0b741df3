/*
 * Horizontal alignment choices, numbered General 0 through Justify 4; General is the default.
 */
using System.Runtime;

internal enum AlignKind
{
	General = 0,
	Left = 1,
	Center = 2,
	Right = 3,
	Justify = 4
}
