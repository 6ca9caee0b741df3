/*
 * Three-way option: Off 0 by default, On 1, Auto 2.
 */
using System.Runtime;

internal enum Option
{
	Off = 0,
	On = 1,
	Auto = 2
}
