/*
 * Base for shape-drag tools that ignore small pointer movement. BeginDrag saves the shapes and
 * sets a pending flag. While that flag is set, UpdateDrag does nothing until either delta reaches
 * 3 in absolute value; it then clears the flag and moves the shapes on every later call.
 * CommitDrag idles the layer, clears the container's pending state and clears the flag.
 */
using System;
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

internal abstract class ThresholdDragTool : InteractionTool
{
	private ShapeEditorBase shapeEditor;

	/// <summary>
	/// True from BeginDrag until the first move past the threshold or until CommitDrag.
	/// </summary>
	private bool dragPending;

	/// <summary>
	/// The movement threshold; the delta check in UpdateDrag compares against the same value.
	/// </summary>
	private const int DragThreshold = 3;

	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeEditorBase GetLayer()
	{
		return this.shapeEditor;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeBase.ShapeContainer GetShapeItem()
	{
		return this.GetLayer().ActiveContext();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IShapeEditor GetShapeContainer()
	{
		return this.GetLayer().ShapeHost();
	}

	internal void CommitDrag()
	{
		this.GetLayer().OnSelectionIdle();
		this.GetShapeContainer().ClearPending();
		this.dragPending = false;
	}

	internal void BeginDrag()
	{
		this.GetLayer().SaveShapes();
		this.dragPending = true;
	}

	internal void UpdateDrag(int A_0, int A_1, int A_2, int A_3, LayoutRegion A_4)
	{
		// Example: with the drag pending, deltas (2, -2) return early, while (2, -3) pass because
		// |-3| is not below 3. Once the flag is cleared, even (0, 0) moves the shapes.
		if (this.dragPending && System.Math.Abs(this.GetFirstColumn()) < 3 && System.Math.Abs(this.GetCellCount()) < 3)
		{
			return;
		}
		this.dragPending = false;
		// The five arguments are passed to MoveShapes unchanged.
		this.GetLayer().MoveShapes(A_0, A_1, A_2, A_3, A_4);
	}

	internal ThresholdDragTool(SheetInputHandler handler, ShapeEditorBase editor) : base(handler)
	{
		this.shapeEditor = editor;
	}
}
