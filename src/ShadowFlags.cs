/*
 * Shadow bits Inner 1 and Outer 2; AllShadow 255 sets all eight low bits.
 */
using System;
using System.Runtime;

[Flags]
internal enum ShadowFlags
{
	NoneShadow = 0,
	Inner = 1,
	Outer = 2,
	AllShadow = 255
}
