/*
 * Five sizes numbered Tiny 0 through Huge 4.
 */
using System.Runtime;

internal enum Size2
{
	Tiny = 0,
	Small = 1,
	Medium = 2,
	Big = 3,
	Huge = 4
}
