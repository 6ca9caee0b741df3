/*
 * View option bits from 1 to 32; Rows with Columns, for example, is 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum ViewOptions
{
	NoneOption = 0,
	Rows = 1,
	Columns = 2,
	Names = 4,
	Notes = 8,
	Outline = 16,
	Frozen = 32
}
