/*
 * Three lanes: Inner 0, Middle 1, Outer 2.
 */
using System.Runtime;

internal enum Lane
{
	Inner = 0,
	Middle = 1,
	Outer = 2
}
