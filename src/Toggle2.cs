/*
 * Two states, with Inactive 0 as the default and Active 1.
 */
using System.Runtime;

internal enum Toggle2
{
	Inactive = 0,
	Active = 1
}
