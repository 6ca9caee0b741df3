/*
 * A single mask value, AllMask 15, which sets the four low bits.
 */
using System;
using System.Runtime;

[Flags]
internal enum MaskFlags
{
	AllMask = 15
}
