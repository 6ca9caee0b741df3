/*
 * Link bits Internal 1 and External 2, so both together give 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum LinkFlags
{
	NoneLink = 0,
	Internal = 1,
	External = 2
}
