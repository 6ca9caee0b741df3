/*
 * Grades A to E map to 0 through 4, and Pass sits apart at 7.
 */
using System.Runtime;

internal enum Grade
{
	A = 0,
	B = 1,
	C = 2,
	D = 3,
	E = 4,
	Pass = 7
}
