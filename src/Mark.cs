/*
 * Two-state mark, with Clear 0 as the default and Set 1.
 */
using System.Runtime;

internal enum Mark
{
	Clear = 0,
	Set = 1
}
