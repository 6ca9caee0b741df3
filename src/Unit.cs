/*
 * Measurement units, with Point 0 as the default, then Inch 1 and Centimetre 2.
 */
using System.Runtime;

internal enum Unit
{
	Point = 0,
	Inch = 1,
	Centimetre = 2
}
