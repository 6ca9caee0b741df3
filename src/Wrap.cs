/*
 * A single wrap flag, Enabled 1, with NoneWrap 0 when it is unset.
 */
using System;
using System.Runtime;

[Flags]
internal enum Wrap
{
	NoneWrap = 0,
	Enabled = 1
}
