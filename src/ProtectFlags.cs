/*
 * Protection bits Locked, Hidden, Formulas and Structure; all four together make 15.
 */
using System;
using System.Runtime;

[Flags]
internal enum ProtectFlags
{
	NoneProtect = 0,
	Locked = 1,
	Hidden = 2,
	Formulas = 4,
	Structure = 8
}
