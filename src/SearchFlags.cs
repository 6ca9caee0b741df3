/*
 * Search bits; AllSearch 15 sets Formulas, Values, Notes and Backward together.
 */
using System;
using System.Runtime;

[Flags]
internal enum SearchFlags
{
	NoneSearch = 0,
	Formulas = 1,
	Values = 2,
	Notes = 4,
	Backward = 8,
	AllSearch = 15
}
