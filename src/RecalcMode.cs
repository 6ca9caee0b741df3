/*
 * Recalculation modes, with Auto 0 as the default, then Manual 1 and Semi 2.
 */
using System.Runtime;

internal enum RecalcMode
{
	Auto = 0,
	Manual = 1,
	Semi = 2
}
