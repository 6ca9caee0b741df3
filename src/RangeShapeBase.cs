/*
 * Handles dragging a column-header boundary to change column widths, mirroring the row version
 * along the X axis. The hit test goes to the column header, and the track line is vertical from
 * the sheet context's top to its bottom. CommitResize converts the line's horizontal movement into
 * a ColumnWidthCommand, or auto-fits whole columns when asked.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Configuration.Assemblies;
using SpreadsheetGear;

internal abstract class RangeShapeBase : HeaderResizeBase
{
	internal RangeShapeBase(SheetInputHandler view, SheetContext owner) : base(view, owner) { }

	internal override void UpdateTrackLine()
	{
		// X starts at the anchor offset plus GetFirstColumn. It is floored at the anchor minus the
		// hit part's size, so anchor 300 and size 64 give 236, and ClampX then keeps it in view.
		int num = this.AnchorOffset() + this.GetFirstColumn();
		num = Math.Max(num, this.AnchorOffset() - this.hitPart.GetSize());
		num = this.GetSheetContext().ClampX(num);
		this.lineStart = new GridPoint(num, this.GetSheetContext().GetTop());
		this.lineEnd = new GridPoint(num, this.GetSheetContext().GetBottom());
	}

	//---------------------------------------------------------------------------------

	internal override bool CommitResize(bool autoFit)
	{
		if (autoFit)
		{
			// Auto-fit passes 0.0 and true for the target's entire columns. Reselection on undo or
			// redo happens only when the target spans entire columns.
			RangeCommands.ColumnWidthCommand undo = new RangeCommands.ColumnWidthCommand(this.TargetRange().EntireColumn, 0.0, true)
			{
				ReselectOnUndoRedo = this.TargetRange().IsEntireColumns
			};
			return this.ExecuteCommand(undo, true);
		}

		// Zero horizontal movement returns false without running any command.
		int num = this.lineStart.GetX() - this.AnchorOffset();
		if (num != 0)
		{
			ViewMetrics metrics = this.GetWorkbookHandle();
			try
			{
				// The new pixel width is the old size plus the movement, so a 64-pixel column
				// dragged by -10 gives 54, which GetOverflowPixels converts. Refresh runs in
				// finally, even on failure.
				int index	= this.hitPart.GetSize() + num;
				double width	= metrics.GetOverflowPixels(index);
				RangeCommands.ColumnWidthCommand undo2 = new RangeCommands.ColumnWidthCommand(this.TargetRange(), width, false)
				{
					ReselectOnUndoRedo = this.TargetRange().IsEntireColumns
				};
				return this.ExecuteCommand(undo2, true);
			}
			finally
			{
				this.Refresh();
			}
		}

		return false;
	}

	//---------------------------------------------------------------------------------

	internal override CursorKind GetDefaultResult(SlotLayout args)
	{
		// A hidden boundary shows the split cursor instead of the column-resize cursor.
		if (!this.IsHiddenBoundary())
			return CursorKind.ColumnResize;

		return CursorKind.ColumnSplit;
	}

	//---------------------------------------------------------------------------------

	internal override GridParts HitTest(SlotLayout args, out int offset, out bool hiddenBoundary)
	{
		return this.GetView().HitTestColumnHeader(this.GetHyperlinkWorksheet(), args.ReadOffsetX(), args.ReadOffsetY(), out offset, out hiddenBoundary);
	}

	[SpecialName]
	private IRange TargetRange()
	{
		// A whole-column range that includes the hit column is resized as a unit. Otherwise only
		// the hit column is resized, through its cell in row 0.
		if (this.GetRange().IsEntireColumns && this.GetWorksheetTools().ContainsColumn(this.hitPart.GetIndex()))
			return this.GetRange();
		return this.GetWorksheet().Cells[0, this.hitPart.GetIndex()];
	}
};
