/*
 * Five phases, with Idle 0 as the default, then Start, Run, Pause and Stop.
 */
using System.Runtime;

internal enum Phase
{
	Idle = 0,
	Start = 1,
	Run = 2,
	Pause = 3,
	Stop = 4
}
