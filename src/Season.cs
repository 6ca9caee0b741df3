/*
 * Four seasons numbered Winter 0 through Autumn 3.
 */
using System.Runtime;

internal enum Season
{
	Winter = 0,
	Spring = 1,
	Summer = 2,
	Autumn = 3
}
