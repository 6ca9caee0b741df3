/*
 * Access levels as flags; Owner is 3, Reader 1 combined with Writer 2.
 */
using System;
using System.Runtime;

[Flags]
internal enum Access
{
	NoneAccess = 0,
	Reader = 1,
	Writer = 2,
	Owner = 3
}
