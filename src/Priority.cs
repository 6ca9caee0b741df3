/*
 * Byte-sized priority: Low 0, Normal 1, High 2.
 */
using System.Runtime;

internal enum Priority : byte
{
	Low = 0,
	Normal = 1,
	High = 2
}
