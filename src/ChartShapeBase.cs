/*
 * Handles dragging a row-header boundary to change row heights. HitTest asks the view for a
 * row-header hit, and UpdateTrackLine draws a horizontal line from the sheet context's left edge
 * to its right edge at the dragged Y. CommitResize then turns that line's distance from the anchor
 * offset into a RowHeightCommand. All three rely on HeaderResizeBase having stored hitPart and the
 * anchor offset in CanHandle first.
 */
using System;
using System.Configuration.Assemblies;
using System.Drawing;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal abstract class ChartShapeBase : HeaderResizeBase
{
	internal ChartShapeBase(SheetInputHandler view, SheetContext owner) : base(view, owner) { }

	internal override void UpdateTrackLine()
	{
		// Y starts at the anchor offset plus GetCellCount. Math.Max floors it at the anchor minus
		// the hit part's size, so anchor 100 and size 20 give a floor of 80. ClampY then keeps it
		// inside the sheet context.
		int num = this.AnchorOffset() + this.GetCellCount();
		num = Math.Max(num, this.AnchorOffset() - this.hitPart.GetSize());
		num = this.GetSheetContext().ClampY(num);
		this.lineStart = new GridPoint(this.GetSheetContext().GetLeft(), num);
		this.lineEnd = new GridPoint(this.GetSheetContext().GetRight(), num);
	}

	//---------------------------------------------------------------------------------

	internal override bool CommitResize(bool autoFit)
	{
		// Auto-fit passes 0.0 and true for the whole row of the target. It reselects on undo or
		// redo only when the target spans entire rows.
		if (autoFit)
		{
			RangeCommands.RowHeightCommand undo = new RangeCommands.RowHeightCommand(this.TargetRange().EntireRow, 0.0, true)
			{
				ReselectOnUndoRedo = this.TargetRange().IsEntireRows
			};
			return this.ExecuteCommand(undo, true);
		}

		// This is how far the line moved from the press point. Zero means no command runs and
		// false is returned.
		int num = this.lineStart.GetY() - this.AnchorOffset();
		if (num != 0)
		{
			ViewMetrics metrics = this.GetWorkbookHandle();
			try
			{
				// The new pixel size is the old size plus the movement, so a 20-pixel row dragged
				// by 6 gives 26, which GetRowPoints converts. Refresh sits in finally, so it runs
				// even if the command throws.
				int index	= this.hitPart.GetSize() + num;
				double height	= metrics.GetRowPoints(index);
				RangeCommands.RowHeightCommand undo2 = new RangeCommands.RowHeightCommand(this.TargetRange(), height, false)
				{
					ReselectOnUndoRedo = this.TargetRange().IsEntireRows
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
		// A hidden boundary shows the split cursor instead of the plain row-resize cursor.
		if (!this.IsHiddenBoundary())
			return CursorKind.RowResize;
		return CursorKind.RowSplit;
	}

	//---------------------------------------------------------------------------------

	internal override GridParts HitTest(SlotLayout args, out int offset, out bool hiddenBoundary)
	{
		return this.GetView().HitTestRowHeader(this.GetHyperlinkWorksheet(), args.ReadOffsetX(), args.ReadOffsetY(), out offset, out hiddenBoundary);
	}

	[SpecialName]
	private IRange TargetRange()
	{
		// When the current range is whole rows and includes the hit row, the whole range is
		// resized. Otherwise only the hit row is resized, through its cell in column 0.
		if (this.GetRange().IsEntireRows && this.GetWorksheetTools().ContainsRow(this.hitPart.GetIndex()))
			return this.GetRange();

		return this.GetWorksheet().Cells[this.hitPart.GetIndex(), 0];
	}
};
