/*
 * Four anchoring targets, numbered from Cell 0 up to Window 3.
 */
using System.Runtime;

internal enum Anchor
{
	Cell = 0,
	Page = 1,
	Sheet = 2,
	Window = 3
}
