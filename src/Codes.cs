/*
 * Flag codes where NoneCode and Alias both equal 0, and Mixed 3 equals Short combined with Long.
 */
using System;
using System.Runtime;

[Flags]
internal enum Codes
{
	NoneCode = 0,
	Alias = 0,
	Short = 1,
	Long = 2,
	Mixed = 3,
	Extended = 4,
	Reserved = 8
}
