/*
 * Print, Export and Share are separate bits, so Print with Share gives 5.
 */
using System;
using System.Runtime;

[Flags]
internal enum Capabilities
{
	NoneCap = 0,
	Print = 1,
	Export = 2,
	Share = 4
}
