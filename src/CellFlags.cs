/*
 * Six cell-format bits from 1 to 32, with no member named for zero.
 */
using System;
using System.Runtime;

[Flags]
internal enum CellFlags
{
	Locked = 1,
	Hidden = 2,
	Wrapped = 4,
	Shrink = 8,
	Merged = 16,
	Indented = 32
}
