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
	Comments = 16,
	// The state flags of a drawn element (UIElement).
	None = 0,
	Selected = 1,
	Hidden = 2,
	Enabled = 4,
	Frozen = 8,
	ReadOnly = 16
}
