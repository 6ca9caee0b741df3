/*
 * Two states, where Off is 0 and On takes the value 4.
 */
using System.Runtime;

internal enum Pair
{
	Off = 0,
	On = 4
}
