/*
 * Three format kinds, with General at 0 as the default value.
 */
using System.Runtime;

internal enum FormatKind
{
	General = 0,
	Currency = 1,
	Date = 2
}
