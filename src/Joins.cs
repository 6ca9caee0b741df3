/*
 * Line join bits Round 1 and Miter 2, with NoneJoin at 0.
 */
using System;
using System.Runtime;

[Flags]
internal enum Joins
{
	NoneJoin = 0,
	Round = 1,
	Miter = 2
}
