/*
 * Four steps in order Start, Read, Write, Finish, numbered 0 to 3.
 */
using System.Runtime;

internal enum Step
{
	Start = 0,
	Read = 1,
	Write = 2,
	Finish = 3
}
