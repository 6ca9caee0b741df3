/*
 * The first six months numbered from zero, January 0 through June 5.
 */
using System.Runtime;

internal enum Month2
{
	January = 0,
	February = 1,
	March = 2,
	April = 3,
	May = 4,
	June = 5
}
