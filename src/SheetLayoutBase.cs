/*
 * Lays out and drives scrolling for a sheet view split into panes. It places up to two vertical
 * and two horizontal scroll bars plus the sheet tab strip, and derives each bar's range and page
 * size from the pane's visible rows or columns and the used range. Scroll requests gather the
 * affected panes into a reused list and scroll each one. PrepareUpdate always runs before
 * scrolling; CommitChanges and the edge refresh run only when some pane actually moved. Drawing is
 * left to the view host through PlaceScrollBar, PlaceTabStrip and SetScrollBarRange.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal abstract class SheetLayoutBase : ScrollControllerBase
{
	/// <summary>
	/// Reused buffer, refilled by CollectScrollPanes or CollectPanes before each scroll, so its
	/// contents hold only until the next one.
	/// </summary>
	private List<CellHitInfo> paneList;

	internal abstract void CommitChanges(CellHitInfo.PaneElementList panes, List<CellHitInfo> items, bool fullRefresh);
	internal abstract void PrepareUpdate();

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetContext GetSheet()
	{
		return (SheetContext)this.GetScrollState();
	}
	internal CellHitInfo.PaneElementList GetViewState()
	{
		return this.GetSheet().LayoutPanes();
	}
	internal override void UpdateScrollFrame(double tabRatio, int scrollBarWidth, int scrollBarHeight, bool showTabs, bool showHorizontal, bool showVertical)
	{
		CellHitInfo.PaneElementList panes = this.GetViewState();
		bool frozen = this.GetSheet().IsFrozen();
		bool showSecondHorizontal = showHorizontal && this.GetSheet().HasColumnSplit();
		bool showSecondVertical = showVertical && this.GetSheet().HasRowSplit();
		// With a split and frozen panes, only the second bar in that direction shows; unfrozen
		// splits show both. Example: showVertical, row split and frozen all true give
		// showSecondVertical true and showFirstVertical false.
		bool showFirstHorizontal = showHorizontal && (!showSecondHorizontal || !frozen);
		bool showFirstVertical = showVertical && (!showSecondVertical || !frozen);
		// The GetFirstRow value becomes the tab strip's left edge. Both vertical bars share the x
		// from GetScrollColumn, and both horizontal bars share the y from GetScrollRow.
		int left = this.GetScrollModel().GetFirstRow();
		this.GetScrollModel().GetFirstColumn();
		int verticalBarX = this.GetScrollModel().GetScrollColumn();
		int horizontalBarY = this.GetScrollModel().GetScrollRow();
		if (showFirstVertical)
		{
			CellHitInfo firstVerticalPane = panes.FindFirstPane(true, true);
			int firstVerticalX = verticalBarX;
			int firstVerticalY = firstVerticalPane.GetViewportTop();
			int firstVerticalWidth = scrollBarWidth;
			int firstVerticalHeight = firstVerticalPane.GetViewportHeight();
			this.SetScrollBar(true, true, true, firstVerticalX, firstVerticalY, firstVerticalWidth, firstVerticalHeight);
		}
		else
		{
			// Hidden bars are still reported to the host, with visible false and an empty
			// rectangle.
			this.SetScrollBar(true, true, false, 0, 0, 0, 0);
		}
		if (showSecondVertical)
		{
			CellHitInfo secondVerticalPane = panes.FindFirstPane(false, true);
			int secondVerticalX = verticalBarX;
			int secondVerticalY;
			if (showFirstVertical)
			{
				// When both vertical bars show, the second starts one unit below its pane's top.
				// Otherwise it starts at the sheet's top, and its height runs to the pane's bottom
				// edge.
				secondVerticalY = secondVerticalPane.GetViewportTop() + 1;
			}
			else
			{
				secondVerticalY = this.GetSheet().GetTop();
			}
			int secondVerticalWidth = scrollBarWidth;
			int secondVerticalHeight = secondVerticalPane.GetViewportBottomEdge() - secondVerticalY;
			this.SetScrollBar(false, true, true, secondVerticalX, secondVerticalY, secondVerticalWidth, secondVerticalHeight);
		}
		else
		{
			this.SetScrollBar(false, true, false, 0, 0, 0, 0);
		}
		// Starts at the right edge of the vertical bars and moves to wherever a horizontal bar
		// begins once tabs take space.
		int tabsRight = verticalBarX;
		if (showVertical)
		{
			tabsRight += scrollBarWidth;
		}
		if (showFirstHorizontal)
		{
			CellHitInfo firstHorizontalPane = panes.FindFirstPane(true, false);
			int firstHorizontalX;
			if (showTabs)
			{
				// The cast truncates: tabRatio 0.4 with a right edge of 801 gives 320, where the
				// tab strip ends and the bar begins.
				firstHorizontalX = (int)(tabRatio * firstHorizontalPane.GetViewportRight());
				tabsRight = firstHorizontalX;
			}
			else
			{
				firstHorizontalX = firstHorizontalPane.GetViewportLeft();
			}
			int firstHorizontalY = horizontalBarY;
			int firstHorizontalWidth = firstHorizontalPane.GetViewportLastRow() - firstHorizontalX;
			int firstHorizontalHeight = scrollBarHeight;
			this.SetScrollBar(true, false, true, firstHorizontalX, firstHorizontalY, firstHorizontalWidth, firstHorizontalHeight);
		}
		else
		{
			this.SetScrollBar(true, false, false, 0, 0, 0, 0);
		}
		if (showSecondHorizontal)
		{
			CellHitInfo secondHorizontalPane = panes.FindFirstPane(false, false);
			int secondHorizontalX;
			if (showFirstHorizontal)
			{
				secondHorizontalX = secondHorizontalPane.GetViewportLeft() + 1;
			}
			else if (showTabs)
			{
				secondHorizontalX = (int)(tabRatio * this.GetSheet().GetWidth());
				tabsRight = secondHorizontalX;
			}
			else
			{
				secondHorizontalX = this.GetSheet().GetLeft();
			}
			int secondHorizontalY = horizontalBarY;
			int secondHorizontalWidth = secondHorizontalPane.GetViewportLastRow() - secondHorizontalX;
			int secondHorizontalHeight = scrollBarHeight;
			this.SetScrollBar(false, false, true, secondHorizontalX, secondHorizontalY, secondHorizontalWidth, secondHorizontalHeight);
		}
		else
		{
			this.SetScrollBar(false, false, false, 0, 0, 0, 0);
		}
		// The strip runs from left to tabsRight at the horizontal bars' y and height; SetTabStrip
		// clamps a negative width to 0.
		if (showTabs)
		{
			int tabsLeft = left;
			int tabsTop = horizontalBarY;
			int tabsWidth = tabsRight - tabsLeft;
			int tabsHeight = scrollBarHeight;
			this.SetTabStrip(true, tabsLeft, tabsTop, tabsWidth, tabsHeight);
			return;
		}
		this.SetTabStrip(false, 0, 0, 0, 0);
	}
	/// <summary>
	/// Does nothing for disabled bars or for panes with no visible rows or columns.
	/// </summary>
	internal override void UpdateScrollEdge(bool first, bool vertical)
	{
		if (this.GetViewHost().IsScrollBarEnabled(first, vertical))
		{
			CellHitInfo pane = this.GetViewState().FindFirstPane(first, vertical);
			GridLayout layout = pane.GetRangeView();
			int visibleCount = (!vertical) ? layout.GetColumnTrack().GetCount() : layout.GetRowTrack().GetCount();
			if (visibleCount > 0)
			{
				IRange usedRange = this.GetSheet().WorksheetHost().UsedRange;
				int position;
				int last;
				int minimum;
				int limit;
				int usedLast;
				int defaultLast;
				if (vertical)
				{
					position = layout.GetFirstRow();
					last = layout.GetLastRow();
					minimum = pane.GetVerticalScrollMin();
					limit = pane.GetRowOffset();
					usedLast = usedRange.Row + usedRange.RowCount - 1;
					defaultLast = 20;
				}
				else
				{
					position = layout.GetFirstColumn();
					last = layout.GetLastColumn();
					minimum = pane.GetHorizontalScrollMin();
					limit = pane.GetColumnOffset();
					usedLast = usedRange.Column + usedRange.ColumnCount - 1;
					defaultLast = 8;
				}
				// The maximum is the last visible index, raised to the used range's last index and
				// to a floor of 20 rows or 8 columns, then capped at the pane's limit. Example:
				// last 30, used last 50, limit 1000 gives 50.
				int scrollMin = minimum;
				int scrollMax = last;
				scrollMax = Math.Max(scrollMax, usedLast);
				scrollMax = Math.Max(scrollMax, defaultLast);
				scrollMax = Math.Min(scrollMax, limit);
				int smallChange = 1;
				int largeChange = scrollMax - scrollMin - 1;
				int value;
				// When content lies past the visible end, pageSize is the value returned for
				// scrollMax minus the position. Example: scrollMax 50, position 10, returned 35
				// gives pageSize 25 and largeChange 50 − 25 − 10 + 1 = 16. EndMetrics runs in
				// finally.
				if (last < scrollMax)
				{
					ViewMetrics metrics = this.GetSheet().BeginMetrics();
					try
					{
						int lastIndex = scrollMax;
						int pageSize;
						if (vertical)
						{
							pageSize = layout.GetScrollRowFor(metrics, lastIndex);
						}
						else
						{
							pageSize = layout.GetScrollColumnFor(metrics, lastIndex);
						}
						pageSize -= position;
						if (pageSize > 0)
						{
							largeChange = scrollMax - pageSize - position + 1;
						}
					}
					finally
					{
						this.GetSheet().EndMetrics();
					}
				}
				else
				{
					// When everything up to the maximum is visible, the page is capped at the
					// visible count.
					largeChange = Math.Min(largeChange, visibleCount);
				}
				largeChange = Math.Max(largeChange, 1);
				value = CommonHelpers.ClampToRange(scrollMin, position, scrollMax);
				// An empty or inverted range collapses to 1..1, with value and both changes set to
				// 1.
				if (scrollMax <= scrollMin)
				{
					largeChange = 1;
					smallChange = 1;
					value = 1;
					scrollMax = 1;
					scrollMin = 1;
				}
				this.GetViewHost().SetScrollBarRange(first, vertical, scrollMin, scrollMax, smallChange, largeChange, value);
			}
		}
	}
	internal override bool TryStepScroll(bool vertical, ScrollMode mode, bool force, int amount)
	{
		CellHitInfo.PaneElementList panes = this.GetViewState();
		panes.CollectScrollPanes(this.paneList, vertical);
		return this.ProcessItems(panes, this.paneList, vertical, mode, force, amount);
	}
	internal override bool TryScrollTo(bool first, bool vertical, ScrollMode mode, bool force, int amount)
	{
		CellHitInfo.PaneElementList panes = this.GetViewState();
		panes.CollectPanes(this.paneList, first, vertical);
		return this.ProcessItems(panes, this.paneList, vertical, mode, force, amount);
	}
	/// <summary>
	/// Every pane is scrolled before any change flags are read, so the flags cover the whole batch.
	/// On a change, all panes are marked not ready and the scrolled ones ready again. CommitChanges
	/// then gets fullRefresh true if any pane shifted, after which all panes are ready and the
	/// edges are refreshed.
	/// </summary>
	internal bool ProcessItems(CellHitInfo.PaneElementList panes, List<CellHitInfo> items, bool vertical, ScrollMode mode, bool force, int amount)
	{
		bool changed = false;
		bool fullRefresh = false;
		int count = items.Count;
		this.PrepareUpdate();
		for (int i = 0; i < count; i++)
		{
			items[i].FlushRangeNoLock().Scroll(vertical, mode, force, amount);
		}
		for (int j = 0; j < count; j++)
		{
			RowFlags flags = items[j].FlushRangeNoLock().GetChange();
			changed |= flags.IsChanged();
			fullRefresh |= flags.IsShifted();
		}
		if (changed)
		{
			panes.SetAllReady(false);
			for (int k = 0; k < count; k++)
			{
				items[k].SetReady(true);
			}
			this.CommitChanges(panes, items, fullRefresh);
			panes.SetAllReady(true);
			this.RefreshAllEdges();
		}
		return changed;
	}
	/// <summary>
	/// Negative sizes, which arise when a computed edge lies before the start, become zero.
	/// </summary>
	private void SetScrollBar(bool first, bool vertical, bool visible, int x, int y, int width, int height)
	{
		width = Math.Max(0, width);
		height = Math.Max(0, height);
		this.GetViewHost().PlaceScrollBar(first, vertical, visible, x, y, width, height);
	}
	private void SetTabStrip(bool visible, int x, int y, int width, int height)
	{
		width = Math.Max(0, width);
		height = Math.Max(0, height);
		this.GetViewHost().PlaceTabStrip(visible, x, y, width, height);
	}
	internal SheetLayoutBase(SheetViewHost host) : base(host)
	{
		this.paneList = new List<CellHitInfo>(1);
	}
}
