/*
 * Sharing bits where ReadWrite 3 combines Read 1 and Write 2.
 */
using System;
using System.Runtime;

[Flags]
internal enum Sharing
{
	NoneShare = 0,
	Read = 1,
	Write = 2,
	ReadWrite = 3
}
