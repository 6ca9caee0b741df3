/*
 * Value and Format are separate bits, so a change to both is 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum ChangeFlags
{
	Value = 1,
	Format = 2
}
