/*
 * Two-bit flag set where Both, 3, is First 1 combined with Second 2.
 */
using System;
using System.Runtime;

[Flags]
internal enum Bits
{
	NoneBit = 0,
	First = 1,
	Second = 2,
	Both = 3
}
