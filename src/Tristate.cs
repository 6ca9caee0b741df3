/*
 * Four states: Unset 0 as the default, True 1, False 2, Mixed 3.
 */
using System.Runtime;

internal enum Tristate
{
	Unset = 0,
	True = 1,
	False = 2,
	Mixed = 3
}
