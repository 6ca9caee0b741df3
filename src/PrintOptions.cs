using System;
using System.Runtime;

/// <summary>
/// Bit flags; Header plus Gridlines gives 5, and NoneOption means nothing is printed.
/// </summary>
[Flags]
internal enum PrintOptions
{
	NoneOption = 0,
	Header = 1,
	Footer = 2,
	Gridlines = 4,
	Titles = 8,
	Comments = 16
}
