/*
 * Three justifications: Left 0, Centre 1, Right 2.
 */
using System.Runtime;

internal enum Justification
{
	Left = 0,
	Centre = 1,
	Right = 2
}
