/*
 * Outcome codes rising from Ok at 0 through Warning 1 to Unknown 5.
 */
using System.Runtime;

internal enum ErrorCode2
{
	Ok = 0,
	Warning = 1,
	Failure = 2,
	Timeout = 3,
	Denied = 4,
	Unknown = 5
}
