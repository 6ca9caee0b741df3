/*
 * Byte-sized polarity: Negative 0, Neutral 1, Positive 2.
 */
using System.Runtime;

internal enum Polarity : byte
{
	Negative = 0,
	Neutral = 1,
	Positive = 2
}
