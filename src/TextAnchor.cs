/*
 * Four text anchors: Top 0, Middle 1, Bottom 2, Baseline 3.
 */
using System.Runtime;

internal enum TextAnchor
{
	Top = 0,
	Middle = 1,
	Bottom = 2,
	Baseline = 3
}
