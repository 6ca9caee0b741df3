/*
 * Four layers numbered Back 0, Middle 1, Front 2, Top 3.
 */
using System.Runtime;

internal enum Layer
{
	Back = 0,
	Middle = 1,
	Front = 2,
	Top = 3
}
