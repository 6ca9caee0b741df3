/*
 * Adds no behaviour and builds an AlwaysAllowedTool from the given handler.
 */
using SpreadsheetGear.Commands;
using System.Windows.Forms;

internal class RangeSelectTool : AlwaysAllowedTool
{
	internal RangeSelectTool(SheetInputHandler A_0) : base(A_0)
	{
	}
}
