/*
 * Acts as the general cell tool. It tracks the hyperlink and comment under the pointer, starts a
 * selection or an edit on press, extends the selection while dragging or scrolling, and follows a
 * hovered hyperlink on release. CanHandle returns true at every position, so it doubles as the
 * hover tracker. It shows or hides comment popups under the lock and keeps the hovered hyperlink,
 * which drives the cursor and screen tip. currentCell and anchorRange are set on press and read by
 * ExtendSelection, which rebuilds extendRange each time the pointer reaches a new cell.
 * isSelecting links press, move, scroll and release.
 */
using System;
using IO = System.IO;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Advanced.Cells;

// Analysis disable InconsistentNaming

internal abstract class ShapeFrameBase : SheetTool
{
	/// <summary>
	/// currentCell is the last cell reached by the pointer. anchorRange is the press-time range
	/// adjusted for scroll bounds. extendRange is rebuilt from currentCell whenever the pointer
	/// changes cells.
	/// </summary>
	CellPosition						currentCell;
	CellRange							anchorRange;
	CellRange							extendRange;
	IHyperlink							hoverHyperlink;
	IComment							hoverComment;
	bool								isSelecting;

	//---------------------------------------------------------------------------------

	internal ShapeFrameBase(SheetInputHandler PageView, SheetContext Owner) : base (PageView, Owner) { }

	internal void ClearHover() { this.hoverHyperlink = null; this.hoverComment = null; }

	//---------------------------------------------------------------------------------

	internal override CursorKind GetDefaultResult(SlotLayout args)
	{
		// A hovered hyperlink takes priority. After that, columns, rows, body and cells are tested
		// in that order.
		if (this.hoverHyperlink != null)
			return CursorKind.Hand;

		int row = args.ReadOffsetX(); int column = args.ReadOffsetY();

		if (this.GetView().HitTestColumns(row, column, false))
			return CursorKind.ColumnSelect;
		if (this.GetView().HitTestRows(row, column, false))
			return CursorKind.RowSelect;
		if (this.GetView().HitTestBody(row, column))
			return CursorKind.SelectAll;
		if (this.GetColumnTracker().IsInCells(row, column))
			return CursorKind.Cell;

		return CursorKind.Arrow;
	}

	//---------------------------------------------------------------------------------

	internal override bool CanHandle(SlotLayout args)
	{
		int row = args.ReadOffsetX(); int column = args.ReadOffsetY();
		if (this.GetColumnTracker().IsInCells(row, column))
		{
			Worksheet2 sheet = (Worksheet2)this.GetHyperlinkWorksheet();
			CellPosition struct2 = this.GetColumnTracker().GetCellAt(row, column);
			int num = struct2.Row();
			int num2 = struct2.Column();
			// The merge area's top-left cell is used, so every part of a merged cell resolves to
			// the same comment and hyperlink.
			IRange mergeArea = sheet.Cells[num, num2].MergeArea;
			num = mergeArea.Row;
			num2 = mergeArea.Column;
			// Work is done only when something is already tracked or the cell has content. This
			// avoids taking the lock over empty cells.
			if ( (this.hoverHyperlink != null) || (this.hoverComment != null) || sheet.HasCellContent(num, num2) )
			{
				this.AcquireLock();
				try
				{
					IComment comment = sheet.Cells[num, num2].Comment;
					// When the hovered comment changes, the old popup is hidden before the new
					// comment is stored.
					if (this.hoverComment != comment)
					{
						this.SetCommentPopup(false);
						this.hoverComment = comment;
					}

					// The hyperlink is looked up only when CanCommit is false. Otherwise the
					// tracked link is left unchanged.
					if (!this.GetRangeInfo().CanCommit())
					{
						IHyperlink link = this.GetSelectionTracker().GetDataStore().GetHyperlink(sheet, num, num2);
						this.SetHyperlink(link);
					}
				}
				finally
				{
					this.ReleaseLock4();
				}
			}
		}
		else if ((this.hoverHyperlink != null) || (this.hoverComment != null))
		{
			this.AcquireLock();
			try
			{
				this.SetCommentPopup(false);
				this.hoverComment = null;
				this.SetHyperlink(null);
			}
			finally
			{
				this.ReleaseLock4();
			}
		}
		return true;
	}

	internal override void TryGetChildTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetChildTool(args, out nextTool);

		if (!this.IsSelectionActive() && !this.IsInEditMode())
			return;

		// The selection version is captured before the range-info calls. Later it shows whether
		// those calls changed the selection.
		int num = this.GetLockManager().SelectionVersion();

		bool flag = this.GetRangeInfo().CanCommit();

		if (!this.GetRangeInfo().CanNavigateAway())
			return;

		// This is true only when CanCommit was false before CanNavigateAway ran and true after it.
		bool shiftCopy = !flag && this.GetRangeInfo().CanCommit();

		if ( this.IsInEditMode() && this.GetSheetContext().HasSharedOwner() )
			return;

		bool flag1 = this.GetSecondaryLayout().IsCellVisible(this.GetFirstRow(), this.GetLastRow(), true);
		// When ReadFirstIndex returns 2, an edit session starts on an editable, unlocked sheet
		// with no hovered hyperlink. The method returns either way.
		if (args.ReadFirstIndex() == 2)
		{
			if (this.IsSelectionActive() && !this.IsSheetReadOnly() && !this.IsRangeLocked() && (this.hoverHyperlink == null))
			{
				this.GetRangeInfo().BeginEditSession(DataType.Boolean, EditMode.Edit, EditOptions.None, null);
			}
			return;
		}

		// The assignment stores the visibility result, and the block runs only when that result is
		// true. The next line narrows it further to an active selection whose version did not
		// change.
		if (this.isSelecting = flag1)
		{
			this.isSelecting = (this.IsSelectionActive() && (num == this.GetLockManager().SelectionVersion()));
			this.currentCell = this.GetColumnTracker().GetCellAt(this.GetFirstRow(), this.GetLastRow());
			this.anchorRange.startCell = this.currentCell;
			this.anchorRange.endCell = this.currentCell;
			this.GetSecondaryLayout().ApplyScrollBounds(ref this.anchorRange, this.GetFirstRow(), this.GetLastRow());

			Speed eMode; Modifiers fOption;
			// Read-only and locked sheets cancel the hyperlink and pick their own speed and
			// modifiers. Every other case uses Crawl with no modifiers.
			if (this.IsSheetReadOnly() && this.IsSelectionActive() && !shiftCopy)
			{
				this.CancelHyperlink();
				eMode = Speed.Slow;
				fOption = Modifiers.NoneModifier;
			}
			else if (this.IsRangeLocked() && this.IsSelectionActive() && !shiftCopy)
			{
				this.CancelHyperlink();
				eMode = Speed.Normal;
				fOption = Modifiers.Command;
			}
			else
			{
				eMode = Speed.Crawl;
				fOption = Modifiers.NoneModifier;
			}

			ShapeLayoutInfo selection	= this.GetSheetContext().ActiveSelection();
			bool revert			= this.GetSheetContext().IsFrozen();
			int activeCellAreaIndex = this.GetSecondaryLayout().GetPaneIndex();
			// When panes aren't frozen, the active area moves to the pane that was pressed.
			bool flag5 = (!revert && (selection.GetActiveAreaIndex() != activeCellAreaIndex));
			if (flag5)
				selection.SetActiveAreaIndex(activeCellAreaIndex);

			// This is true when the anchor's top-left cell lies outside the current selection
			// areas.
			bool flag6 = !selection.GetAreas().Contains(this.anchorRange.FirstColumn(), this.anchorRange.Top());
			if (this.IsSelectionActive() | flag6 | flag5)
			{
				Targets flags3 = Targets.Cells | Targets.Shapes;
				CellRange struct3 = new CellRange(this.currentCell.Row(), this.currentCell.Column());
				this.AdjustSelection(ref this.anchorRange, ref struct3);
				if (!this.GetSheetContext().ApplySelectionChange(this.anchorRange, struct3, eMode, fOption, Targets.Cells | Targets.Shapes))
				{
					// If the change wasn't applied, the selection is finished only when the area
					// index moved or the context has a shared owner.
					if (flag5 || this.GetSheetContext().HasSharedOwner())
						this.GetSheetContext().FinishSelection(flags3);
				}
			}
			// Without a drag to follow, the selection is applied now instead of at release.
			if (!this.isSelecting)
			{
				this.GetSheetContext().ApplySelection();
				return;
			}
		}
	}

	private void AdjustSelection(ref CellRange anchor, ref CellRange active)
	{
		this.GetHyperlink().ClipSelection(ref anchor, ref active);
	}

	internal override void OnScroll(int ticks)
	{
		base.OnScroll(ticks);
		if (this.isSelecting)
		{
			if (ticks < 5)
				return;
			// Ticks below 5 are ignored, and 12 or more also drop the hovered hyperlink.
			if (ticks >= 12)
				this.CancelHyperlink();

			// The pane scrolls only along axes the anchor doesn't already span completely. An
			// entire-sheet anchor therefore never scrolls or extends.
			bool flag = !this.GetHyperlink().IsEntireRows(this.anchorRange);
			bool flag2 = !this.GetHyperlink().IsEntireColumns(this.anchorRange);

			if (flag || flag2)
			{
				this.GetSheetContext().ScrollPaneIntoView(this.GetVisibleRowCount(), this.GetVisibleColumnCount(), flag, flag2);
				this.ExtendSelection();
			}
		}
	}

	internal override void OnPointerMove(SlotLayout args)
	{
		base.OnPointerMove(args);
		if (this.isSelecting)
		{
			this.GetSheetContext().SetHoverCell(this.GetVisibleRowCount(), this.GetVisibleColumnCount());
			if (!this.GetHyperlink().IsEntireSheet(this.anchorRange))
				this.ExtendSelection();
		}
	}

	internal override void OnActivate()
	{
		base.OnActivate();

		if (!this.GetRangeInfo().HasActiveSession())
		{
			// The comment popup and screen tip appear only when no session is active.
			this.SetCommentPopup(true);
			this.UpdateScreenTip(true);
		}
	}

	internal override void TryGetNextTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetNextTool(args, out nextTool);
		if (this.isSelecting)
		{
			// The release applies the selection and then follows any hyperlink still hovered. A
			// drag onto another cell will already have cancelled it.
			this.isSelecting = false;
			this.GetSheetContext().ApplySelection();
			this.FollowHyperlink();
			args.WriteEnabled(true);
		}
		// The tracked hyperlink is cleared on every release, whether or not a selection was
		// running.
		this.SetHyperlink(null);
		this.GetSheetContext().ClearPendingPane();
	}

	internal override void OnDeactivate()
	{
		base.OnDeactivate();
		this.SetCommentPopup(false);
		this.hoverComment = null;
	}

	private void SetCommentPopup(bool show)
	{
		if (this.hoverComment != null)
		{
			// The popped-up state is changed only for comments whose shape isn't already visible.
			if (!this.GetObjectLayer().Selection().IsShapeVisible(this.hoverComment.Shape))
			{
				this.AcquireLock();
				try
				{
					ShapeHelpers2.SetCommentPoppedUpState(this.hoverComment, show ? (DrawingTypes.ShapeImpl.PopState.PoppedUp) : (DrawingTypes.ShapeImpl.PopState.Hidden));
				}
				finally
				{
					this.ReleaseLock4();
				}
			}
		}
	}

	private void UpdateScreenTip(bool show)
	{
		// A tip appears only for a hyperlink with a non-empty ScreenTip and no hovered comment. It
		// is centred on the cell, 5 pixels below its bottom edge, and every other case hides it.
		if (show && (this.hoverHyperlink != null) && (this.hoverComment == null))
		{
			string screenTip = this.hoverHyperlink.ScreenTip;
			if ((screenTip != null) && (screenTip.Length > 0))
			{
				IntRectangle struct2;
				this.GetColumnTracker().GetCellAt(this.GetVisibleRowCount(), this.GetVisibleColumnCount(), out struct2);
				int num = (struct2.GetX() + struct2.GetRight()) / 2;
				int num2 = struct2.GetBottom() + 5;
				this.GetLockManager().GetQueryTable().Show(Rotation.ThreeQuarter, Precision.Whole, null, screenTip, num, num2, 0xf4240, false);
			}
		}
		else
			this.GetLockManager().GetQueryTable().Hide(Rotation.ThreeQuarter);
	}

	private void CancelHyperlink()
	{
		if (this.hoverHyperlink != null)
		{
			this.hoverHyperlink = null;
			// Dropping the hyperlink also switches the cursor back to the cell cursor.
			this.SetToolResult(CursorKind.Cell);
		}
	}

	private void FollowHyperlink()
	{
		if (this.hoverHyperlink != null)
		{
			this.GetSelectionTracker().GetDataStore().FollowHyperlink(this.hoverHyperlink, this.GetLockManager());
			this.hoverHyperlink = null;
		}
	}

	private void SetHyperlink(IHyperlink link)
	{
		// Any change of hyperlink first hides the current screen tip.
		if (this.hoverHyperlink != link)
		{
			this.hoverHyperlink = link;
			this.UpdateScreenTip(false);
		}
	}

	private void ExtendSelection()
	{
		GridLayout document = this.GetPrimaryLayout().GetRangeView();

		bool flag = document.Rows().RequiresLock() || document.Columns().RequiresLock();
		if (flag)
			this.AcquireLock();

		try
		{
			CellPosition struct2 = document.GetCellAt(this.GetVisibleRowCount(), this.GetVisibleColumnCount());
			// Nothing happens until the pointer reaches a different cell. A whole-column anchor
			// keeps its own top and bottom, and a whole-row anchor keeps its own first and last
			// column, so only the other axis follows the pointer.
			if (!this.currentCell.Equals(struct2))
			{
				this.CancelHyperlink();
				this.currentCell = struct2;
				this.extendRange.startCell = this.currentCell;
				this.extendRange.endCell = this.currentCell;

				if (this.GetHyperlink().IsEntireColumns(this.anchorRange))
				{
					this.extendRange.Top(this.anchorRange.Top());
					this.extendRange.Bottom(this.anchorRange.Bottom());
				}
				if (this.GetHyperlink().IsEntireRows(this.anchorRange))
				{
					this.extendRange.FirstColumn(this.anchorRange.FirstColumn());
					this.extendRange.LastColumn(this.anchorRange.LastColumn());
				}
				this.GetSheetContext().SelectCellLocked(this.extendRange, Speed.Normal, Modifiers.Command, Targets.Cells | Targets.Shapes);
			}
		}
		finally
		{
			if (flag)
				this.ReleaseLock4();
		}
	}
};
