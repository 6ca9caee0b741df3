/*
 * Byte-sized visibility, with Hidden 0 as the default and Shown 1.
 */
using System.Runtime;

internal enum Visibility : byte
{
	Hidden = 0,
	Shown = 1
}
