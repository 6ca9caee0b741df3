/*
 * Positions are numbered from 1, so zero, the default value, names no member.
 */
using System.Runtime;

internal enum Position3
{
	Before = 1,
	At = 2,
	After = 3,
	Beyond = 4
}
