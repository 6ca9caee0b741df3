/*
 * Margin sizes in steps of 16, where several names share one value, such as Thin, Slim and Half at
 * 16.
 */
using System;
using System.Runtime;

internal enum Margin
{
	Zero = 0,
	Thin = 16,
	Slim = 16,
	Half = 16,
	Regular = 32,
	Broad = 48,
	Deep = 48,
	Wide = 64,
	Extra = 64
}
