/*
 * Flags that pick the chart explorer's categories, one bit each, so any set of them can be
 * combined with bitwise OR.
 */
using System;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// The categories the chart explorer shows.
	/// </summary>
	[Flags]
	public enum ChartExplorerCategoryFlags
	{
		Axes = 0x1,
		SeriesCollection = 0x2,
		ChartData = 0x4,
		ChartArea = 0x8,
		PlotArea = 0x10,
		Legend = 0x20,
		ChartTitle = 0x40,
		PageSetup = 0x80,
		/// <summary>
		/// All is 0xFF, the eight single bits from 0x1 to 0x80 together.
		/// </summary>
		All = Axes | SeriesCollection | ChartData | ChartArea | PlotArea | Legend | ChartTitle | PageSetup
	}
}
