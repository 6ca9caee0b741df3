/*
 * Three kinds, with Plain 0 as the default, then Formula 1 and Link 2.
 */
using System.Runtime;

internal enum Kind
{
	Plain = 0,
	Formula = 1,
	Link = 2
}
