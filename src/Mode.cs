/*
 * Three modes, with Normal 0 as the default, then Edit 1 and Preview 2.
 */
using System.Runtime;

internal enum Mode
{
	Normal = 0,
	Edit = 1,
	Preview = 2
}
