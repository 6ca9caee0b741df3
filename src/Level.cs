/*
 * Five levels numbered implicitly, from Trace 0 up to Critical 4.
 */
using System.Runtime;

internal enum Level
{
	Trace,
	Debug,
	Info,
	Warning,
	Critical
}
