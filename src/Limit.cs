/*
 * Limits are successive powers of two, from Kilo 1048576 (2^20) to Peta 16777216 (2^24).
 */
using System.Runtime;

internal enum Limit
{
	None = 0,
	Kilo = 1048576,
	Mega = 2097152,
	Giga = 4194304,
	Tera = 8388608,
	Peta = 16777216
}
