/*
 * Handles clicks on outline controls. CanHandle asks the format whether an outline element lies
 * under the pointer. On press, TryGetChildTool records either an outline level or an outline
 * button. On release, TryGetNextTool runs a show-levels command for a level, or a
 * detail-visibility command for a button. When the button's ShowSymbol was false, it then scrolls
 * the active pane so the affected rows or columns come into view. The two static factories build
 * these commands from a worksheet and an outline element.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Commands;

internal abstract class ShapeContainerBase : SheetTool
{
	/// <summary>
	/// These are set on press and consumed and cleared on release. After a press, at most one is
	/// non-null, because a button is looked up only when no level was found.
	/// </summary>
	OutlineRenderer.OutlineLevel						outlineLevel;
	OutlineRenderer.OutlineLevel.OutlineButton			outlineButton;

	//---------------------------------------------------------------------------------

	internal ShapeContainerBase(SheetInputHandler PageView, SheetContext Owner) : base(PageView, Owner) { }

	//---------------------------------------------------------------------------------

	internal override CursorKind GetDefaultResult(SlotLayout args)
	{
		return CursorKind.Arrow;
	}

	internal override bool CanHandle(SlotLayout args)
	{
		int row = args.ReadOffsetX(); int column = args.ReadOffsetY();
		return this.GetFormat().IsOutlineAt(row, column);
	}

	internal override void TryGetChildTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetChildTool(args, out nextTool);

		if (this.IsSelectionActive() && !this.GetRangeInfo().HasActiveSession())
		{
			// Both are cleared first, so a press that hits neither element leaves nothing to act
			// on at release.
			this.outlineLevel = null;
			this.outlineButton = null;

			int row = args.ReadOffsetX(); int column = args.ReadOffsetY();

			this.outlineLevel = this.GetFormat().GetLevelAt(row, column);
			if (this.outlineLevel == null)
			{
				this.outlineButton = this.GetFormat().GetButtonAt(row, column);
				return;
			}

			return;
		}
	}

	internal override void TryGetNextTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetNextTool(args, out nextTool);
		if (this.outlineLevel != null)
		{
			// The level command runs with true. The field is cleared afterwards so a later release
			// cannot run it again.
			Command undo = CreateShowLevelsCommand(this.GetWorksheet(), this.outlineLevel);
			this.ExecuteCommand(undo, true);
			this.outlineLevel	= null;
			args.WriteEnabled(true);
			return;
		}

		if (this.outlineButton != null)
		{
			// ShowSymbol is read before the command changes visibility. Scrolling happens only
			// when it was false.
			bool autoScroll = this.outlineButton.ShowSymbol();
			Command undo2 = CreateDetailCommand(this.GetWorksheet(), this.outlineButton);
			this.ExecuteCommand(undo2, false);
			if (!autoScroll)
			{
				// ChildLevel serves as the row or column index to bring into view. LayoutPanes
				// runs first so FlushRangeNoLock reflects the visibility after the command.
				int num = this.outlineButton.ChildLevel();
				this.GetSheetContext().LayoutPanes();
				CellHitInfo class2 = this.GetSecondaryLayout();
				GridLayout document = class2.FlushRangeNoLock();
				IPane pane = class2.GetActivePane();
				// When IsColumn is true, rows are scrolled with ScrollRow, matching
				// CreateDetailCommand, which also works on rows in that case.
				if (this.outlineButton.IsColumn())
				{
					int num2 = document.GetFirstRow();
					// If the index lies above the first visible row, it simply becomes the top
					// row.
					if (num < num2)
					{
						pane.ScrollRow = num;
					}
					else
					{
						// For an expanded button whose Y lies above the view, Y is scrolled to the
						// top first. The layout and pane are then fetched again, since the earlier
						// ones no longer match.
						if (!this.outlineButton.IsCollapsed())
						{
							int num3 = this.outlineButton.Y();
							if (num3 < num2)
							{
								pane.ScrollRow = num3;
								this.GetSheetContext().LayoutPanes();
								CellHitInfo class3 = this.GetSecondaryLayout();
								document = class3.FlushRangeNoLock();
								pane = class3.GetActivePane();
							}
						}
						int num4 = document.GetLastFullRow();
						// If the index is still past the last fully visible row, GetScrollRowFor
						// picks the scroll row that brings it in. Refresh runs in finally.
						if (num > num4)
						{
							ViewMetrics metrics = this.GetWorkbookHandle();
							try
							{
								int index	= document.GetScrollRowFor(metrics, num);
								pane.ScrollRow = index;
							}
							finally
							{
								this.Refresh();
							}
						}
					}
				}
				else
				{
					// This is the same procedure along columns, using ScrollColumn, the first
					// visible column and the last fully visible column.
					int num5 = document.GetFirstColumn();
					if (num < num5)
					{
						pane.ScrollColumn = num;
					}
					else
					{
						if (!this.outlineButton.IsCollapsed())
						{
							int num6 = this.outlineButton.Y();
							if (num6 < num5)
							{
								pane.ScrollColumn = num6;
								this.GetSheetContext().LayoutPanes();
								CellHitInfo class4 = this.GetSecondaryLayout();
								document = class4.FlushRangeNoLock();
								pane = class4.GetActivePane();
							}
						}
						int num7 = document.GetLastFullColumn();
						if (num > num7)
						{
							ViewMetrics metrics2 = this.GetWorkbookHandle();
							try
							{
								int index2	= document.GetScrollColumnFor(metrics2, num);
								pane.ScrollColumn = index2;
							}
							finally
							{
								this.Refresh();
							}
						}
					}
				}
			}
			this.outlineButton = null;
			args.WriteEnabled(true);
		}
	}

	internal static Command CreateDetailCommand(IWorksheet worksheet, OutlineRenderer.OutlineLevel.OutlineButton button)
	{
		// IsColumn chooses rows over columns, and the anchor flag is the inverse of ShowSymbol.
		bool entireRow	= button.IsColumn();
		bool anchor		= !button.ShowSymbol();
		int index2		= button.ChildLevel();
		int index		= button.Level();
		int num			= button.Y();
		// Level and Y are put in ascending order so the cell span is valid. Level 9 with Y 4
		// becomes rows or columns 4 to 9.
		if (index > num)
		{
			int num2 = index;
			index = num;
			num = num2;
		}

		IRange sortRange;
		IRange targetRange;
		if (entireRow)
		{
			// The first range is a single cell at ChildLevel in column 0 or row 0. The second
			// range covers the whole rows or columns between the two bounds.
			sortRange	= worksheet.Cells[index2, 0];
			targetRange	= worksheet.Cells[index, 0, num, 0].EntireRow;
		}
		else
		{
			sortRange	= worksheet.Cells[0, index2];
			targetRange	= worksheet.Cells[0, index, 0, num].EntireColumn;
		}

		return new RangeCommands.DetailVisibilityCommand(sortRange, targetRange, entireRow, anchor)
		{
			ReselectOnUndoRedo = false
		};
	}

	internal static Command CreateShowLevelsCommand(IWorksheet worksheet, OutlineRenderer.OutlineLevel level)
	{
		int row;
		int column;
		// With secondary bounds, the level index is passed as the row and the column is 0.
		// Otherwise it is passed as the column and the row is 0.
		if (level.HasSecondaryBounds())
		{
			row = level.Index();
			column = 0;
		}
		else
		{
			row = 0;
			column = level.Index();
		}
		return new WorksheetCommand.ShowOutlineLevelsCommand(worksheet, row, column);
	}
};
