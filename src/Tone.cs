/*
 * Seven tones from Zero to Six, each value matching its name.
 */
using System.Runtime;

internal enum Tone
{
	Zero = 0,
	One = 1,
	Two = 2,
	Three = 3,
	Four = 4,
	Five = 5,
	Six = 6
}
