/*
 * Two orientations, with Horizontal 0 as the default and Vertical 1.
 */
using System.Runtime;

internal enum Orientation22
{
	Horizontal = 0,
	Vertical = 1
}
