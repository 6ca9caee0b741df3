/*
 * Five scale steps, from Zero 0 to Large 4.
 */
using System.Runtime;

internal enum Scale
{
	Zero = 0,
	Tiny = 1,
	Small = 2,
	Normal = 3,
	Large = 4
}
