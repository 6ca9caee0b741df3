/*
 * Quarters numbered from zero, First 0 through Fourth 3.
 */
using System.Runtime;

internal enum Quarter
{
	First = 0,
	Second = 1,
	Third = 2,
	Fourth = 3
}
