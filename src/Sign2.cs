/*
 * Byte-sized sign: Minus 0, Zero 1, Plus 2, so the default is Minus.
 */
using System.Runtime;

internal enum Sign2 : byte
{
	Minus = 0,
	Zero = 1,
	Plus = 2
}
