/*
 * Resolve modes used by IShapeHost.ResolveName; the values skip 2, going from Exact 1 to Partial
 * 3.
 */
using System.Runtime;

internal enum ResolveMode
{
	Default = 0,
	Exact = 1,
	Partial = 3,
	Prefix = 4,
	Suffix = 5
}
