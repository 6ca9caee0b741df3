/*
 * Scope flags where Workbook is 1 and NoneScope 0 is declared after it.
 */
using System;
using System.Runtime;

[Flags]
internal enum Scope
{
	Workbook = 1,
	NoneScope = 0
}
