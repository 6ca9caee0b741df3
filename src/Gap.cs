/*
 * Three gaps, from Tight 0 through Normal 1 to Loose 2.
 */
using System.Runtime;

internal enum Gap
{
	Tight = 0,
	Normal = 1,
	Loose = 2
}
