/*
 * Handles pointer input over the sheet tab bar that the host window exposes. A press goes first to
 * the navigation buttons and otherwise to the tab under the start point, and a cursor is reported
 * for each region. CanHandle accepts a point only while the tab bar is active and its bounds
 * contain the point. A tab is activated only if the edit controller lets the sheet navigate away.
 * Hover on the navigation buttons is set on selection change and next-tool queries, and cleared on
 * refresh, next-tool queries and deactivation.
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

internal abstract class HyperlinkTool : InteractionTool
{
	[System.Runtime.CompilerServices.SpecialName]
	internal SheetTabBar.NavigationButtons2 GetGridCells()
	{
		return this.GetSheetView().NavigationButtons();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetTabBar GetSheetView()
	{
		return this.GetLockManager().GetTabBar();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetTabBar.SheetTabStrip GetHyperlinks()
	{
		return this.GetSheetView().TabStrip();
	}

	/// <summary>
	/// Navigation buttons are tested before the tab strip, so a point inside both gets the scroll
	/// cursor; a point outside both gets the arrow.
	/// </summary>
	internal override CursorKind GetDefaultResult(SlotLayout args)
	{
		if (this.GetGridCells().ContainsPoint(args.ReadOffsetX(), args.ReadOffsetY()))
		{
			return CursorKind.TabScroll;
		}
		if (this.GetHyperlinks().ContainsPoint(args.ReadOffsetX(), args.ReadOffsetY()))
		{
			return CursorKind.TabSelect;
		}
		return CursorKind.Arrow;
	}

	internal override bool CanHandle(SlotLayout args)
	{
		if (!this.GetSheetView().IsActive())
		{
			return false;
		}
		return this.GetSheetView().Bounds().Contains(args.ReadOffsetX(), args.ReadOffsetY());
	}

	internal override void TryGetChildTool(SlotLayout args, out InteractionTool tool)
	{
		base.TryGetChildTool(args, out tool);
		// The base leaves tool null, so no child is ever returned; the press is acted on only
		// while IsSelectionActive or IsInEditMode holds.
		if (!this.IsSelectionActive() && !this.IsInEditMode())
		{
			return;
		}
		// If the navigation buttons take the press at the start point, tab selection is skipped.
		if (!this.GetGridCells().TryPress(this.GetFirstRow(), this.GetLastRow()))
		{
			ActiveSheetInfo tab = this.GetHyperlinks().GetTabElementAt(this.GetFirstRow(), this.GetLastRow());
			if (tab != null)
			{
				// A tab that refuses activation is left alone while the edit controller can
				// commit; in every other case navigation is attempted.
				if (this.GetRangeInfo().CanCommit() && !tab.CanActivate())
				{
					CommonHelpers.DoNothing();
				}
				else
				{
					// When the editor refuses to navigate away, the tab is not activated.
					if (!this.GetRangeInfo().CanNavigateAway())
					{
						return;
					}
					// Read before Activate so the check below sees whether the tab was already
					// selected before this press.
					bool wasSelected = tab.IsSelected();
					tab.Activate(true);
					// The explorer opens only when all four conditions hold: the tab was already
					// selected, the first index is 2, a selection is active and the host allows
					// the explorer.
					if (wasSelected && args.ReadFirstIndex() == 2 && this.IsSelectionActive() && this.GetLockManager().AllowWorkbookExplorer)
					{
						this.GetLockManager().GetWorkbookSetContext().ShowWorkbookExplorer(this.GetLockManager().GetOwner(), tab.GetSheet(), null, false, true);
					}
				}
			}
		}
	}

	internal override void OnScroll(int ticks)
	{
		base.OnScroll(ticks);
		// Scrolls below 5 ticks reach only the base; from 5 up, the navigation buttons are also
		// pressed at the current position.
		if (ticks >= 5)
		{
			this.GetGridCells().TryPress(this.GetVisibleRowCount(), this.GetVisibleColumnCount());
		}
	}

	internal override void OnRefresh(EventArgs e)
	{
		base.OnRefresh(e);
		this.GetGridCells().ResetHover();
	}

	internal override void OnSelectionChanged(SlotLayout args)
	{
		base.OnPointerMove(args);
		// Hover follows the handler's current position rather than the args' offset.
		this.GetGridCells().SetHover(this.GetVisibleRowCount(), this.GetVisibleColumnCount());
	}

	internal override void TryGetNextTool(SlotLayout args, out InteractionTool tool)
	{
		base.TryGetNextTool(args, out tool);
		// Clears hover, sets it again at this event's offset, then marks the args enabled.
		this.GetGridCells().ResetHover();
		this.GetGridCells().SetHover(args.ReadOffsetX(), args.ReadOffsetY());
		args.WriteEnabled(true);
	}

	internal override void OnDeactivate()
	{
		base.OnDeactivate();
		this.GetGridCells().ResetHover();
	}

	internal HyperlinkTool(SheetInputHandler handler) : base(handler)
	{
	}
}
