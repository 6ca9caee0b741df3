/*
 * Four patterns, with Solid 0 as the default, then Stripe, Dot and Grid.
 */
using System.Runtime;

internal enum Pattern2
{
	Solid = 0,
	Stripe = 1,
	Dot = 2,
	Grid = 3
}
