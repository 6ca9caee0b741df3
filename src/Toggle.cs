/*
 * Two-state toggle, with Off 0 as the default and On 1.
 */
using System.Runtime;

internal enum Toggle
{
	Off = 0,
	On = 1
}
