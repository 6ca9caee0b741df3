/*
 * Shape kinds returned by IShapeHost; the values skip 3 and 5.
 */
using System.Runtime;

internal enum ShapeKind
{
	None = 0,
	Button = 1,
	Checkbox = 2,
	Picture = 4,
	Textbox = 6,
	Group = 7
}
