/*
 * Five themes numbered implicitly, from Light 0 as the default to Custom 4.
 */
using System.Runtime;

internal enum Theme
{
	Light,
	Dark,
	Classic,
	Modern,
	Custom
}
