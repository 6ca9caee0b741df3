/*
 * Seven encodings numbered implicitly, from Default 0 through Other 6.
 */
using System.Runtime;

internal enum Encoding2
{
	Default,
	Ascii,
	Utf8,
	Utf16,
	Latin,
	Binary,
	Other
}
