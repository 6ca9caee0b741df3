/*
 * Three axes numbered implicitly, so X is 0, Y is 1 and Z is 2.
 */
using System.Runtime;

internal enum Axis
{
	X,
	Y,
	Z
}
