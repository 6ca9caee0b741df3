/*
 * Table style bits from 1 to 16; Header with Totals, for example, is 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum TableFlags
{
	NoneTable = 0,
	Header = 1,
	Totals = 2,
	Banded = 4,
	FirstColumn = 8,
	LastColumn = 16
}
