/*
 * Comparison results: Less -1, Equal 0, Greater 1, plus Above at 2.
 */
using System.Runtime;

internal enum Compare2
{
	Less = -1,
	Equal = 0,
	Greater = 1,
	Above = 2
}
