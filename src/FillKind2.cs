/*
 * Four fill kinds: Solid 0, Gradient 1, Pattern 2, Picture 3.
 */
using System.Runtime;

internal enum FillKind2
{
	Solid = 0,
	Gradient = 1,
	Pattern = 2,
	Picture = 3
}
