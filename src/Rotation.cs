/*
 * Rotations counted in quarters: Quarter 1, Half 2, ThreeQuarter 3, Full 4.
 */
using System;
using System.Runtime;

internal enum Rotation
{
	Zero = 0,
	Quarter = 1,
	Half = 2,
	ThreeQuarter = 3,
	Full = 4
}
