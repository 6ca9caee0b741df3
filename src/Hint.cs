/*
 * Hint strengths, rising from None 0 through Prefer 1 to Require 2.
 */
using System.Runtime;

internal enum Hint
{
	None = 0,
	Prefer = 1,
	Require = 2
}
