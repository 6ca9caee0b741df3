/*
 * Implements dragging the fill handle. CanHandle tests for a hit on the pane's fill handle, and a
 * press starts a drag only under the range-info conditions checked below. Each pointer move or
 * scroll calls UpdateFillRange. That method snaps the pointer to a cell, picks the fill direction
 * in fillRows, grows the source range along that direction and stores the result as the panes'
 * drag range. On release, the source and drag ranges are read back, the drag display is cleared,
 * and ExecuteFill runs an insert, delete or auto-fill command. On success the filled range is
 * selected. fillRows is shared by the cursor choice, UpdateFillRange and ExecuteFill.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using System.Windows.Forms;
using IO = System.IO;

// Analysis disable InconsistentNaming

internal abstract class ShapeElementBase : SheetTool
{
	/// <summary>
	/// isDragging lasts from a qualifying press until release. fillRows holds the direction last
	/// chosen by UpdateFillRange.
	/// </summary>
	bool									isDragging;
	bool									fillRows;

	//---------------------------------------------------------------------------------

	internal ShapeElementBase(SheetInputHandler PageView, SheetContext Owner) : base(PageView, Owner) { }

	[SpecialName]
	internal override bool IsSuspended() { return false; }

	//---------------------------------------------------------------------------------

	internal override CursorKind GetDefaultResult(SlotLayout args)
	{
		// When the range is locked, the cursor shows a row or column split based on the current
		// direction. Otherwise it shows the fill-handle cursor.
		if (this.IsRangeLocked())
		{
			if (!fillRows)
				return CursorKind.ColumnSplit;

			return CursorKind.RowSplit;
		}

		return CursorKind.FillHandle;
	}

	internal override CursorKind ResolveResult(SlotLayout args, Corner2 corner)
	{
		return this.GetDefaultResult(args);
	}

	internal override bool CanHandle(SlotLayout args)
	{
		return this.GetSecondaryLayout().GetPaneSheet().HitsFillHandle(args.ReadOffsetX(), args.ReadOffsetY());
	}

	//---------------------------------------------------------------------------------

	internal override void TryGetChildTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetChildTool(args, out nextTool);

		if (!this.IsSelectionActive() && !this.IsInEditMode())
			return;

		// A drag starts only when CanCommit is false and CanNavigateAway is true. Any earlier drag
		// state in the panes is cleared at that point.
		if (!this.GetRangeInfo().CanCommit())
		{
			if (this.GetRangeInfo().CanNavigateAway())
			{
				this.isDragging = true;
				this.ResetFillStates();
				return;
			}
		}
	}

	internal override void OnScroll(int ticks)
	{
		base.OnScroll(ticks);

		if (this.isDragging)
		{
			// Ticks below 5 do nothing. From 5 on, the pane scrolls toward the pointer on both
			// axes, and the fill range is recomputed for the new view.
			if (ticks < 5)
				return;

			this.GetSheetContext().ScrollPaneIntoView(this.GetVisibleRowCount(), this.GetVisibleColumnCount(), true, true);
			this.UpdateFillRange();
		}
	}

	internal override void OnPointerMove(SlotLayout args)
	{
		base.OnPointerMove(args);

		if (this.isDragging)
		{
			this.GetSheetContext().SetHoverCell(args.ReadOffsetX(), args.ReadOffsetY());
			this.UpdateFillRange();
		}
	}

	internal override void TryGetNextTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetNextTool(args, out nextTool);

		if (this.isDragging)
		{
			// The source and drag ranges are read before ResetFillStates clears the drag state
			// they come from.
			RowCache sheet = this.GetFillState();
			CellRange array = sheet.SourceRange();
			CellRange item = sheet.DragRange();

			this.ResetFillStates();
			this.ExecuteCommandWithOptions(Targets.Cells, DirtyFlags.flag_8);

			if (this.ExecuteFill(array, item))
			{
				IRange sourceRange = RangeHelper.GetRectRange(this.GetWorksheet(), item);
				IWorksheetWindowInfo info = this.GetSheetContext().ActiveWindowInfo();
				// The filled range becomes the selection, keeping the current active cell and area
				// index.
				info.SetSelection(sourceRange, info.ActiveCell, info.ActiveCellAreaIndex);
				this.GetCellEditor().DeferRefresh();
				this.ExecuteCommandWithOptions(Targets.Cells | Targets.Shapes, DirtyFlags.flag_8);
			}

			this.isDragging = false;
			args.WriteEnabled(true);
		}

		this.GetSheetContext().ClearPendingPane();
	}

	[SpecialName]
	private RowCache GetFillState() { return this.GetHitResult().GetPaneSheet(); }

	private bool ExecuteFill(CellRange source, CellRange target)
	{
		// An unchanged range builds no command, and the method returns false.
		if (!source.IsSameRange(target))
		{
			Command command = null;

			// When a filter is applied to an unlocked range, the drag deletes the target when
			// filling rows and inserts it otherwise. A filter on a locked range builds no command.
			if (this.GetActiveValidator().HasFilterApplied)
			{
				if (!this.IsRangeLocked())
				{
					IRange targetRange = RangeHelper.GetRectRange(this.GetWorksheet(), target);
					if (this.fillRows)
						command = new RangeCommands.DeleteRangeCommand(targetRange);
					else
						command = new RangeCommands.InsertRangeCommand(targetRange);
				}
			}
			else if (this.IsRangeLocked())
			{
				// The insert covers the target minus the source. With source rows 5 to 7, a target
				// of 5 to 12 inserts rows 8 to 12, and a target of 1 to 7 inserts rows 1 to 4.
				CellRange array = target;
				InsertShiftDirection down;
				if (this.fillRows)
				{
					if (array.Top() == source.Top())
						array.Top(source.Bottom() + 1);
					else
						array.Bottom(source.Top() - 1);
					down = InsertShiftDirection.Down;
				}
				else
				{
					if (array.FirstColumn() == source.FirstColumn())
						array.FirstColumn(source.LastColumn() + 1);
					else
						array.LastColumn(source.FirstColumn() - 1);
					down = InsertShiftDirection.Right;
				}
				command = new CommandRange.Insert(RangeHelper.GetRectRange(this.GetWorksheet(), array), down);
			}
			else
			{
				IRange sourceRange = RangeHelper.GetRectRange(this.GetWorksheet(), source);
				IRange targetRange = RangeHelper.GetRectRange(this.GetWorksheet(), target);
				AutoFillType fillSeries;
				// On a read-only sheet the fill copies, except that a single non-formula numeric
				// cell fills as a series. Otherwise the default fill type is used.
				if (this.IsSheetReadOnly())
				{
					fillSeries = AutoFillType.FillCopy;
					if (sourceRange.CellCount == 1L)
					{
						SpreadsheetGear.Advanced.Cells.IValue cellValue = RangeHelper.GetCellValue(sourceRange);
						if (cellValue != null && !cellValue.HasFormula && cellValue.Type == SpreadsheetGear.Advanced.Cells.ValueType.Number)
							fillSeries = AutoFillType.FillSeries;
					}
				}
				else
				{
					fillSeries = AutoFillType.FillDefault;
				}

				command = new RangeCommands.AutoFillCommand(sourceRange, targetRange, fillSeries);
			}

			if (command != null)
				return this.ExecuteCommand(command, false);
		}

		return false;
	}

	private void UpdateFillRange()
	{
		GridLayout document = this.GetPrimaryLayout().GetRangeView();

		// The lock is taken only when row or column layout requires it, and the same flag releases
		// it in finally.
		bool flag = document.Rows().RequiresLock() || document.Columns().RequiresLock();
		if (flag)
			this.AcquireLock();

		try
		{
			RowCache sheet	= this.GetFillState();
			CellRange item	= sheet.SourceRange();
			CellRange array	= item;

			IntRectangle cellBounds;
			CellPosition cell = this.GetPrimaryLayout().GetRangeView().GetCellAt(this.GetVisibleRowCount(), this.GetVisibleColumnCount(), out cellBounds);
			int num			= cell.Row();
			int num2		= cell.Column();

			// A row outside the source is stepped back toward it until the pointer passes the
			// row's vertical midpoint. For a row spanning Y 100 to 120 above the source, a pointer
			// at 115 moves the index down by one.
			if (cellBounds.GetHeight() > 0)
			{
				int num9 = (cellBounds.GetY() + cellBounds.GetBottom()) / 2;
				if (num < item.Top())
				{
					if (this.GetVisibleColumnCount() > num9)
						num++;
				}
				else
				{
					if ((num > item.Bottom()) && (this.GetVisibleColumnCount() < num9))
						num--;
				}
			}

			if (cellBounds.GetWidth() > 0)
			{
				// Columns follow the same midpoint rule, using the row's horizontal bounds and the
				// other pointer coordinate.
				int num10 = (cellBounds.GetX() + cellBounds.GetRight()) / 2;
				if (num2 < item.FirstColumn())
				{
					if (this.GetVisibleRowCount() > num10)
						num2++;
				}
				else
				{
					if ((num2 > item.LastColumn()) && (this.GetVisibleRowCount() < num10))
						num2--;
				}
			}

			IntRectangle sourceBounds = sheet.GetSourceBounds();
			if (!sourceBounds.IsEmpty())
			{
				int num3	= sourceBounds.GetLeft();
				int num4	= sourceBounds.GetTop();
				int num5	= sourceBounds.GetRight();
				int num6	= sourceBounds.GetBottom();
				int num7	= this.GetVisibleRowCount();
				int num8	= this.GetVisibleColumnCount();
				// A pointer within the source's horizontal span fills rows, and one within its
				// vertical span fills columns.
				if ((num7 >= num3) && (num7 <= num5))
					this.fillRows = true;
				else if ((num8 >= num4) && (num8 <= num6))
					this.fillRows = false;
				else
				{
					this.fillRows = true;

					// Outside both spans, the distances to the nearest edges decide. Columns win
					// when the vertical distance divided by the horizontal one is under 1, so 10
					// over 30 chooses columns.
					double num11 = ArrayUtil.SafeAbs(((num7) < num3 ? num3 : num5) - num7);

					if (num11 > 0.0)
					{
						if ((ArrayUtil.SafeAbs(((num8) < num4 ? num4 : num6) - num8) / num11) < 1.0)
							this.fillRows = false;
					}
				}
			}

			// A cell inside the source leaves the drag range equal to the source. Otherwise only
			// the chosen axis grows, so source rows 3 to 5 with a pointer at row 9 give rows 3 to
			// 9.
			if (!array.ContainsCell(num, num2))
			{
				if (this.fillRows)
				{
					array.Top(Math.Min(array.Top(), num));
					array.Bottom(Math.Max(array.Bottom(), num));
				}
				else
				{
					array.FirstColumn(Math.Min(array.FirstColumn(), num2));
					array.LastColumn(Math.Max(array.LastColumn(), num2));
				}
			}

			// The redraw command runs only when at least one pane reports that its drag range
			// changed.
			if (this.SetFillRange(array))
				this.ExecuteCommandWithOptions(Targets.Cells | Targets.Shapes, DirtyFlags.flag_8);
		}
		finally
		{
			if (flag)
				this.ReleaseLock4();
		}
	}

	private void ResetFillStates()
	{
		CellHitInfo.PaneElementList list = this.GetSheetContext().LayoutPanes();
		// Every pane's drag state is reset, not only the pane that owns the fill state.
		for (int i = 0; i < list.Count; i++)
			list[i].GetPaneSheet().ResetDrag();
	}

	private bool SetFillRange(CellRange range)
	{
		bool flag = false;
		bool flag2 = this.GetSheetContext().IsFrozen();
		CellHitInfo.PaneElementList list = this.GetSheetContext().LayoutPanes();
		for (int i = 0; i < list.Count; i++)
		{
			RowCache sheet = list[i].GetPaneSheet();
			// With panes frozen, every pane receives the range. Otherwise only the pane holding
			// the fill state does.
			if (flag2 || (sheet == this.GetFillState()))
				flag |= sheet.SetDragRange(range);
		}
		return flag;
	}
};
