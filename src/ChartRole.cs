/*
 * Chart role slots, None at 0 and then First, Second and Third.
 */
using System.Runtime;

internal enum ChartRole
{
	None = 0,
	First = 1,
	Second = 2,
	Third = 3
}
