/*
 * Steps First 0 through Fourth 3, then Last at 5.
 */
using System.Runtime;

internal enum Step2
{
	First = 0,
	Second = 1,
	Third = 2,
	Fourth = 3,
	Last = 5
}
