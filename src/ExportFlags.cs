/*
 * Export bits Values 1, Formats 2 and Charts 4, so all three make 7.
 */
using System;
using System.Runtime;

[Flags]
internal enum ExportFlags
{
	NoneExport = 0,
	Values = 1,
	Formats = 2,
	Charts = 4
}
