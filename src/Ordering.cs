/*
 * Four positions, First 0 through Third 2, then Last 3.
 */
using System.Runtime;

internal enum Ordering
{
	First = 0,
	Second = 1,
	Third = 2,
	Last = 3
}
