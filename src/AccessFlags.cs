/*
 * Bit flags for read, write and execute, with no member named for zero.
 */
using System;
using System.Runtime;

[Flags]
internal enum AccessFlags
{
	Read = 1,
	Write = 2,
	Execute = 4
}
