/*
 * Four sources, with User 0 as the default, then File, Web and Clipboard.
 */
using System.Runtime;

internal enum Source
{
	User = 0,
	File = 1,
	Web = 2,
	Clipboard = 3
}
