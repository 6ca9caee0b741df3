/*
 * Ratings from Zero to Four, each value matching its name.
 */
using System.Runtime;

internal enum Rating
{
	Zero = 0,
	One = 1,
	Two = 2,
	Three = 3,
	Four = 4
}
