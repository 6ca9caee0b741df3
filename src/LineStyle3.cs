/*
 * Four line styles numbered implicitly, from None 0 to Dotted 3.
 */
using System.Runtime;

internal enum LineStyle3
{
	None,
	Solid,
	Dashed,
	Dotted
}
