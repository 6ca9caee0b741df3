/*
 * Four shapes, with Rectangle 0 as the default, then Oval, Line and Arrow 3.
 */
using System.Runtime;

internal enum Shape2
{
	Rectangle = 0,
	Oval = 1,
	Line = 2,
	Arrow = 3
}
