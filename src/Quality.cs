/*
 * Three quality levels, from Draft 0 to Best 2.
 */
using System.Runtime;

internal enum Quality
{
	Draft = 0,
	Good = 1,
	Best = 2
}
