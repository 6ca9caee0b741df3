/*
 * Two sides, with Front 0 as the default and Back 1.
 */
using System.Runtime;

internal enum Side
{
	Front = 0,
	Back = 1
}
