/*
 * Supplies a SpreadsheetGear chart together with its ChartAdapter selection state.
 */
using System.Runtime;
using System.Runtime.CompilerServices;

internal interface IChartHost
{
	[SpecialName]
	SpreadsheetGear.Charts.IChart Chart();

	[SpecialName]
	ChartAdapter.SelectionState ChartInfo();
}
