/*
 * Read and Write permission bits, so both together make 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum Permission
{
	NonePermission = 0,
	Read = 1,
	Write = 2
}
