/*
 * Orientation with Portrait 0 as the default, then Landscape 1 and Auto 2.
 */
using System.Runtime;

internal enum Orientation2
{
	Portrait = 0,
	Landscape = 1,
	Auto = 2
}
