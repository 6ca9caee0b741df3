/*
 * Two-state gate, with Closed 0 as the default and Open 1.
 */
using System.Runtime;

internal enum Gate
{
	Closed = 0,
	Open = 1
}
