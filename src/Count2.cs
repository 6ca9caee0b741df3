/*
 * Counts from Zero to Four, each member's value matching its name.
 */
using System.Runtime;

internal enum Count2
{
	Zero = 0,
	One = 1,
	Two = 2,
	Three = 3,
	Four = 4
}
