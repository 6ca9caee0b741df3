/*
 * Base for tools bound to one ChartBuilderBase, which is given at construction and assigned only
 * there. The builder supplies the view through Host and the layout controller through Model.
 * TransformArgs replaces the incoming args with the builder's Offset of them, so subclasses see
 * coordinates adjusted by the builder.
 */
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.AutoCorrect;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Formulas;
using SpreadsheetGear.Formatting;
using SpreadsheetGear.Atf;
using SpreadsheetGear.Data;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Windows.Controls;
using SpreadsheetGear.Windows.Controls.Cells;
using SpreadsheetGear.Windows.Printing;

internal abstract class ObjectTool : InteractionTool
{
	private ChartBuilderBase source;

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartBuilderBase GetSource()
	{
		return this.source;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ICellView GetView()
	{
		return this.GetSource().Host();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartLayoutController GetLayout()
	{
		return this.GetSource().Model();
	}

	internal override SlotLayout TransformArgs(SlotLayout args)
	{
		return this.GetSource().Offset(args);
	}

	internal ObjectTool(SheetInputHandler handler, ChartBuilderBase builder) : base(handler)
	{
		this.source = builder;
	}
}
