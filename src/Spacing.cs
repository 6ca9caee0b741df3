/*
 * Spacing values None 0, Narrow 256 and Wide 512, each step doubling the last.
 */
using System.Runtime;

internal enum Spacing
{
	None = 0,
	Narrow = 256,
	Wide = 512
}
