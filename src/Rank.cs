/*
 * Three ranks: Low 0, Mid 1, Top 2.
 */
using System.Runtime;

internal enum Rank
{
	Low = 0,
	Mid = 1,
	Top = 2
}
