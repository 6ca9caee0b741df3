/*
 * Four placement values: Start 0, Center 1, End 2, Stretch 3.
 */
using System.Runtime;

internal enum Alignment2
{
	Start = 0,
	Center = 1,
	End = 2,
	Stretch = 3
}
