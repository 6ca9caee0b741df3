/*
 * Target bits Cells 1 and Shapes 2, so both together make 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum Targets
{
	NoneTarget = 0,
	Cells = 1,
	Shapes = 2
}
