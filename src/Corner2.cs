/*
 * Four corners, with the top row at 0 and 1 and the bottom row at 2 and 3.
 */
using System.Runtime;

internal enum Corner2
{
	TopLeft = 0,
	TopRight = 1,
	BottomLeft = 2,
	BottomRight = 3
}
