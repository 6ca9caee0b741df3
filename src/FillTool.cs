/*
 * Adds no behaviour and builds a HyperlinkTool from the given input handler.
 */
using SpreadsheetGear.Commands;
using System.Windows.Forms;

internal class FillTool : HyperlinkTool
{
	internal FillTool(SheetInputHandler A_0) : base(A_0)
	{
	}
}
