/*
 * Find options as bits; MatchCase with WholeWord is 3, and NoneFlag is 0.
 */
using System;
using System.Runtime;

[Flags]
internal enum FindFlags
{
	NoneFlag = 0,
	MatchCase = 1,
	WholeWord = 2
}
