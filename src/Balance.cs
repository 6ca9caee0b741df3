/*
 * Three balance sides, Debit 0, Credit 1 and Neutral 2, so the default is Debit.
 */
using System.Runtime;

internal enum Balance
{
	Debit = 0,
	Credit = 1,
	Neutral = 2
}
