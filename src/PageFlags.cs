/*
 * Page setup bits from 1 through 32; Portrait, Fit and Center together, for example, make 7.
 */
using System;
using System.Runtime;

[Flags]
internal enum PageFlags
{
	NonePage = 0,
	Portrait = 1,
	Fit = 2,
	Center = 4,
	Margins = 8,
	Header = 16,
	Footer = 32
}
