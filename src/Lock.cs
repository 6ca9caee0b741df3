/*
 * Three lock states: Unlocked 0 by default, Locked 1, Partial 2.
 */
using System.Runtime;

internal enum Lock
{
	Unlocked = 0,
	Locked = 1,
	Partial = 2
}
