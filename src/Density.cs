/*
 * Five density steps, ordered from Sparse 0 up to Dense 4.
 */
using System.Runtime;

internal enum Density
{
	Sparse = 0,
	Low = 1,
	Medium = 2,
	High = 3,
	Dense = 4
}
