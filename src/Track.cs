/*
 * Six track states, from Idle 0 through Stale 5.
 */
using System.Runtime;

internal enum Track
{
	Idle = 0,
	Open = 1,
	Closed = 2,
	Pending = 3,
	Ready = 4,
	Stale = 5
}
