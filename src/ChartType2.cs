/*
 * Seven chart types numbered 0 to 6, with Other last at 6.
 */
using System.Runtime;

internal enum ChartType2
{
	Column = 0,
	Bar = 1,
	Line = 2,
	Pie = 3,
	Area = 4,
	Scatter = 5,
	Other = 6
}
