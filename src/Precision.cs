/*
 * Each value equals its count of decimal places; for example, Hundredth is 2.
 */
using System.Runtime;

internal enum Precision
{
	Whole = 0,
	Tenth = 1,
	Hundredth = 2,
	Thousandth = 3
}
