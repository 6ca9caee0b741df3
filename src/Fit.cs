/*
 * A single fit bit, Width at 1, with NoneFit at 0 when it is unset.
 */
using System;
using System.Runtime;

[Flags]
internal enum Fit
{
	NoneFit = 0,
	Width = 1
}
