/*
 * Progress states, with NotStarted 0 as the default, then Running, Done and Failed 3.
 */
using System;
using System.Runtime;

internal enum Progress
{
	NotStarted = 0,
	Running = 1,
	Done = 2,
	Failed = 3
}
