/*
 * Modifier key bits; Shift with Control gives 3, and all four together give 15.
 */
using System;
using System.Runtime;

[Flags]
internal enum Modifiers
{
	NoneModifier = 0,
	Shift = 1,
	Control = 2,
	Alt = 4,
	Command = 8
}
