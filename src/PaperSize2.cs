/*
 * Four paper sizes numbered Letter 0 through Tabloid 3, so Letter is the default.
 */
using System.Runtime;

internal enum PaperSize2
{
	Letter = 0,
	Legal = 1,
	A4 = 2,
	Tabloid = 3
}
