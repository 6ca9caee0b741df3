/*
 * Three severities, with Info 0 as the default, then Warn 1 and Error 2.
 */
using System.Runtime;

internal enum Severity
{
	Info = 0,
	Warn = 1,
	Error = 2
}
