/*
 * Five directions numbered implicitly: Up 0, Down 1, Left 2, Right 3, Center 4.
 */
using System.Runtime;

internal enum Direction
{
	Up,
	Down,
	Left,
	Right,
	Center
}
