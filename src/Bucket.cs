/*
 * Five buckets whose values equal their names, from Zero 0 through Four 4.
 */
using System.Runtime;

internal enum Bucket
{
	Zero = 0,
	One = 1,
	Two = 2,
	Three = 3,
	Four = 4
}
