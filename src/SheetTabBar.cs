/*
 * Draws and drives a row of sheet tabs with four scroll buttons for a workbook window, and maps
 * clicks and hovers on them to scrolling or sheet activation. SheetTabBar owns one SheetTabStrip,
 * one NavigationButtons2 and a TabBarElement that holds its bounds. UpdateBounds lays the buttons
 * out from the left edge and gives the strip the remaining width. Render calls DrawTabs, which
 * runs LayoutTabs: under mode two it moves firstIndex so the active tab is shown, and under mode
 * one it rebuilds the SheetTab list from the workbook tabs. Scrolling state lives in firstIndex
 * and fillBackward; changing it adds Sharing.Read to the shared WorksheetState and invalidates the
 * bar.
 */
using System;
using SpreadsheetGear;

internal abstract class SheetTabBar : UIElement.ElementBase
{
	/// <summary>
	/// Lays out the visible run of sheet tabs, starting at workbook tab index firstIndex; once
	/// layout ends, the tabs list holds one SheetTab per sheet shown, leftmost first.
	/// </summary>
	internal class SheetTabStrip
	{
		private readonly SheetTabBar owner;

		private readonly SheetTabBar.SheetTab.SheetTabList tabs;

		private IntRectangle bounds;

		/// <summary>
		/// When set, the next LayoutTabs pass treats firstIndex as the tab to show at the right
		/// edge and walks left from it; the pass clears the flag once the strip is full or the
		/// first sheet is reached.
		/// </summary>
		private bool fillBackward;

		/// <summary>
		/// Workbook tab index of the leftmost laid-out tab; becomes -1 after a layout of a workbook
		/// with no tabs.
		/// </summary>
		private int firstIndex;

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsCompact()
		{
			return this.owner.UsesCompactLayout();
		}

		internal SheetTabStrip(SheetTabBar owner)
		{
			this.owner = owner;
			this.tabs = new SheetTabBar.SheetTab.SheetTabList(this);
			this.firstIndex = 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal IntRectangle GetBounds()
		{
			return this.bounds;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetBounds(IntRectangle bounds)
		{
			// Only a real change adds Sharing.Read, the mode LayoutTabs clears after rebuilding,
			// so repeated calls with equal bounds add nothing.
			if (IntRectangle.Inequality(this.bounds, bounds))
			{
				this.bounds = bounds;
				this.GetMetrics().AddModes(Sharing.Read);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal WorksheetState GetMetrics()
		{
			return this.owner.State();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SheetTabBar.SheetTab CurrentTab()
		{
			// The laid-out list starts at firstIndex, so its first element is the tab at that
			// workbook tab index.
			return this.tabs[0];
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int FirstVisibleIndex()
		{
			return this.firstIndex;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetTabSpacing()
		{
			// Eight units of slant on each side of a tab in the normal layout; with 0 the outline
			// in ArrangeTab is a plain rectangle.
			if (!this.IsCompact())
			{
				return 8;
			}
			return 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SheetTabBar Owner()
		{
			return this.owner;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int TabCount()
		{
			return this.tabs.Count;
		}

		internal void ClearTabs(RenderContext context)
		{
			this.tabs.Clear(context, SortOrder2.Custom);
		}

		internal ActiveSheetInfo GetNextTab()
		{
			WorkbookTabs workbookTabs = this.owner.GetHost().GetWorkbookTabs();
			int activeIndex = workbookTabs.ActiveTabIndex();
			// Returns null when the active tab is already the last, e.g. active index 2 of 3 tabs.
			if (activeIndex < workbookTabs.TabCount() - 1)
			{
				return workbookTabs.GetTab(activeIndex + 1);
			}
			return null;
		}

		internal ActiveSheetInfo GetPreviousTab()
		{
			WorkbookTabs workbookTabs = this.owner.GetHost().GetWorkbookTabs();
			int activeIndex = workbookTabs.ActiveTabIndex();
			// Returns null when the first tab is active.
			if (activeIndex > 0)
			{
				return workbookTabs.GetTab(activeIndex - 1);
			}
			return null;
		}

		internal SheetTabBar.SheetTab TryGetTabAt(int x, int y)
		{
			// The strip bounds are tested first, so points outside never reach the per-tab test,
			// which uses the view's latest render result.
			if (this.GetBounds().Contains(x, y))
			{
				ViewMetrics metrics = this.owner.ViewController().GetRenderResult();
				return this.tabs.FindTabAt(metrics, x, y);
			}
			return null;
		}

		internal SheetTabBar.SheetTab GetTabAt(int index)
		{
			return this.tabs[index];
		}

		internal ActiveSheetInfo GetTabElementAt(int x, int y)
		{
			SheetTabBar.SheetTab tab = this.TryGetTabAt(x, y);
			if (tab == null)
			{
				return null;
			}
			return tab.GetSheetItem();
		}

		internal void DrawTabs(RenderContext context)
		{
			// Layout runs before drawing. Unselected tabs are drawn here and selected ones later
			// by DrawActiveTabs, so those paint over the bar frame and their neighbours.
			this.LayoutTabs(context);
			this.tabs.DrawTabsWithState(context, false);
		}

		internal void DrawActiveTabs(RenderContext context)
		{
			this.tabs.DrawTabsWithState(context, true);
		}

		internal void ResetTabs()
		{
			// Empties the list before a rebuild.
			this.tabs.Reset(0);
		}

		/// <summary>
		/// Scrolls the strip without changing the active sheet. Forward steps one tab or, with
		/// toEnd, jumps to the last sheet with fillBackward set so it lands at the right edge;
		/// backward steps one or jumps to the first. Forward changes nothing once the last sheet is
		/// fully shown. The result is clamped to 0..last, and the return value tells whether
		/// firstIndex changed.
		/// </summary>
		internal bool MoveSelection(bool forward, bool toEnd, Targets targets)
		{
			int first = 0;
			int last = this.owner.GetHost().GetWorkbookTabs().TabCount() - 1;
			int index = this.firstIndex;
			if (forward)
			{
				if (!this.IsLastTabFullyVisible())
				{
					if (toEnd)
					{
						this.fillBackward = true;
					}
					index = (toEnd ? last : (this.firstIndex + 1));
				}
			}
			else
			{
				index = (toEnd ? first : (this.firstIndex - 1));
			}
			// With no sheets, last is -1, so the index clamps first to 0 and then to -1.
			if (index < first)
			{
				index = first;
			}
			if (index > last)
			{
				index = last;
			}
			return this.SetFirstVisibleIndex(index, targets);
		}

		internal void ScrollForward()
		{
			// Activates the next sheet rather than moving firstIndex; at the last sheet nothing
			// happens.
			ActiveSheetInfo sheet = this.GetNextTab();
			if (sheet != null)
			{
				sheet.Activate(true);
			}
		}

		internal void ScrollBackward()
		{
			ActiveSheetInfo sheet = this.GetPreviousTab();
			if (sheet != null)
			{
				sheet.Activate(true);
			}
		}

		internal bool SetFirstVisibleIndex(int index, Targets targets)
		{
			// An equal index returns false with no invalidation; a change adds Sharing.Read and
			// repaints the whole bar with the given targets.
			if (this.firstIndex != index)
			{
				this.firstIndex = index;
				this.GetMetrics().AddModes(Sharing.Read);
				this.owner.NotifyChanged(targets);
				return true;
			}
			return false;
		}

		internal void SelectSheet(ISheet sheet, Targets targets)
		{
			int index = this.owner.GetHost().GetWorkbookTabs().IndexOfSheet(sheet);
			// A sheet that is not found (negative index) is ignored.
			if (index >= 0)
			{
				this.EnsureVisible(index, targets);
			}
		}

		internal void EnsureVisible(int index, Targets targets)
		{
			// A tab left of the run becomes the first tab. A tab at or past the last laid-out slot
			// becomes the right-edge anchor: firstIndex 2 with 4 tabs covers 2..5, and index 5
			// gives 5 - 2 + 1 = 4 >= 4, so fillBackward is set. Tabs inside the run are left
			// alone.
			if (index < this.firstIndex)
			{
				this.SetFirstVisibleIndex(index, targets);
				return;
			}
			if (index - this.firstIndex + 1 >= this.TabCount())
			{
				this.fillBackward = true;
				this.SetFirstVisibleIndex(index, targets);
			}
		}

		internal bool ContainsPoint(int x, int y)
		{
			// True only over a laid-out tab, not over empty strip space.
			return this.GetBounds().Contains(x, y) && this.tabs.HitTest(x, y);
		}

		[System.Runtime.CompilerServices.SpecialName]
		private bool IsLastTabFullyVisible()
		{
			// True only when the final laid-out tab is the workbook's last tab and its right edge
			// lies within the strip; an empty list gives false, so forward scrolling stays
			// possible before the first layout.
			if (this.TabCount() != 0)
			{
				SheetTabBar.SheetTab lastTab = this.tabs[this.TabCount() - 1];
				WorkbookTabs workbookTabs = this.owner.GetHost().GetWorkbookTabs();
				if (lastTab.GetSheetItem() == workbookTabs.GetTab(workbookTabs.TabCount() - 1) && lastTab.Left() + lastTab.Width() <= this.bounds.GetX() + this.bounds.GetWidth())
				{
					return true;
				}
			}
			return false;
		}

		private void LayoutTabs(RenderContext context)
		{
			// Nothing happens unless the shared state has mode one or mode two. The host lock is
			// held for the whole pass and is released in the finally block even if layout throws.
			if (this.GetMetrics().HasModeOne() | this.GetMetrics().HasModeTwo())
			{
				this.owner.AcquireLock();
				try
				{
					IApplicationWindow host = this.owner.GetHost();
					WorkbookTabs workbookTabs = host.GetWorkbookTabs();
					// Mode two moves firstIndex so the active tab is shown, then clears
					// Sharing.Write.
					if (this.GetMetrics().HasModeTwo())
					{
						int activeIndex = workbookTabs.ActiveTabIndex();
						// An active tab left of the run becomes the first tab. An active tab at or
						// past the last slot becomes the right-edge anchor, unless the last sheet
						// is already fully shown.
						if (activeIndex < this.firstIndex)
						{
							this.firstIndex = activeIndex;
							this.GetMetrics().AddModes(Sharing.Read);
						}
						else if (activeIndex - this.firstIndex + 1 >= this.TabCount())
						{
							if (!this.IsLastTabFullyVisible())
							{
								this.firstIndex = activeIndex;
								this.fillBackward = true;
								this.GetMetrics().AddModes(Sharing.Read);
							}
						}
						else if (this.TabCount() > 1 && activeIndex - this.firstIndex + 2 == this.TabCount() && this.tabs[this.TabCount() - 2].Right() + this.GetTabSpacing() > this.bounds.GetRight())
						{
							// Third case: the active tab is second to last in the list, and its
							// right edge plus the spacing passes the strip's right edge, so it is
							// clipped and becomes the right-edge anchor.
							this.firstIndex = activeIndex;
							this.fillBackward = true;
							this.GetMetrics().AddModes(Sharing.Read);
						}
						this.GetMetrics().RemoveModes(Sharing.Write);
					}
					if (this.GetMetrics().HasModeOne())
					{
						// Mode one rebuilds the list from scratch. firstIndex is clamped so it
						// never passes the last tab; with no tabs it becomes -1 and the list stays
						// empty.
						this.ResetTabs();
						this.firstIndex = System.Math.Min(this.firstIndex, workbookTabs.TabCount() - 1);
						if (this.firstIndex >= 0)
						{
							int top = this.bounds.GetY();
							int height = this.bounds.GetHeight();
							int offset = 0;
							string fontName = ColorPalette.GetDefaultFontName(host.ActiveWorkbookSet);
							float fontSize;
							if (this.IsCompact())
							{
								// Font size follows the strip height. For example, height 20 with
								// context.Width() 96 gives 20 * 72 / 96 = 15, minus 3 gives 12 (11
								// in compact). The value is then raised to at least 1.
								fontSize = (float)(height * 72.0 / (double)context.Width() - 4.0);
							}
							else
							{
								fontSize = (float)(height * 72.0 / (double)context.Width() - 3.0);
							}
							fontSize = System.Math.Max(1f, fontSize);
							// While filling backward, i rises and firstIndex falls by one each
							// step, so i + firstIndex stays fixed and this bound holds in both
							// directions.
							for (int i = 0; i + this.firstIndex < workbookTabs.TabCount(); i++)
							{
								int index = this.firstIndex;
								// Forward fill places firstIndex, firstIndex+1 and so on; backward
								// fill always takes firstIndex, which is lowered after each tab.
								if (!this.fillBackward)
								{
									index += i;
								}
								ActiveSheetInfo sheet = workbookTabs.GetTab(index);
								SheetTabBar.SheetTab tab = this.tabs.Add();
								// Tabs are placed left to right by offset even when filling
								// backward, so a backward run sits in reverse order until
								// RepositionTabs puts it right.
								int left = this.bounds.GetX() + offset;
								int tabWidth = tab.ArrangeTab(context, sheet, fontName, fontSize, left, top, height);
								offset += tabWidth;
								if (this.fillBackward)
								{
									// Backward fill stops when the first sheet is passed or when
									// the tabs plus twice the spacing exceed the strip width.
									int margin = this.GetTabSpacing() * 2;
									int previousIndex = this.firstIndex - 1;
									this.firstIndex = previousIndex;
									if (previousIndex < 0 || offset + margin > this.bounds.GetWidth())
									{
										// This undoes the last decrement, so firstIndex is the
										// leftmost tab placed. On overflow with more than one tab,
										// the last tab added (the leftmost) is dropped: firstIndex
										// moves right again, and i and offset step back.
										this.firstIndex++;
										bool dropLast = false;
										if (offset + margin >= this.bounds.GetWidth() && this.TabCount() > 1)
										{
											dropLast = true;
											this.firstIndex++;
											i--;
											offset -= tabWidth;
										}
										// RepositionTabs reverses the list into left-to-right
										// order and packs it from the strip's left. With
										// fillBackward cleared, later iterations continue forward
										// at firstIndex + i, which is right of the anchor, and
										// fill any space left.
										this.tabs.RepositionTabs(this.bounds.GetX(), dropLast);
										this.fillBackward = false;
									}
								}
								else if (offset >= this.bounds.GetWidth())
								{
									break;
								}
							}
						}
						this.tabs.RemoveUIElements(context, SortOrder2.Ascending);
						// Clearing Sharing.Read ends the rebuild until something adds the mode
						// again.
						this.GetMetrics().RemoveModes(Sharing.Read);
					}
				}
				finally
				{
					this.owner.ReleaseLock();
				}
			}
		}
	}

	/// <summary>
	/// Holds the four scroll buttons left to right. Through TryClick's MoveSelection call, button 0
	/// scrolls the strip to the start, 1 steps back, 2 steps forward and 3 scrolls to the end.
	/// </summary>
	internal class NavigationButtons2
	{
		private readonly SheetTabBar owner;

		private SheetTabBar.NavigationButton[] buttons;

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetButtonCount()
		{
			return this.buttons.Length;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool UsesCompactLayoutState()
		{
			return this.GetOwner().UsesCompactLayout();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SheetTabBar GetOwner()
		{
			return this.owner;
		}

		internal NavigationButtons2(SheetTabBar owner)
		{
			this.owner = owner;
			this.buttons = new SheetTabBar.NavigationButton[4];
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				ChartRole role;
				// Roles set the direction: IsPrevious is true for None and First, and IsNext for
				// Second and First, so Third (button 1) is a plain backward step.
				switch (i)
				{
				case 0:
					role = ChartRole.None;
					break;
				case 1:
					role = ChartRole.Third;
					break;
				case 2:
					role = ChartRole.Second;
					break;
				case 3:
					role = ChartRole.First;
					break;
				default:
					role = ChartRole.None;
					break;
				}
				this.buttons[i] = new SheetTabBar.NavigationButton(this, role);
			}
		}

		internal bool ContainsPoint(int x, int y)
		{
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				if (this.buttons[i].Contains(x, y))
				{
					return true;
				}
			}
			return false;
		}

		internal void ClearButtons(RenderContext context)
		{
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				this.buttons[i].ResetButton(context);
			}
		}

		internal void DrawButtons(RenderContext context)
		{
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				this.buttons[i].Render(context);
			}
		}

		internal bool TryPress(int x, int y)
		{
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				// Stops at the first button hit and returns whether any button took the click.
				if (this.buttons[i].TryClick(x, y))
				{
					return true;
				}
			}
			return false;
		}

		internal void SetHover(int x, int y)
		{
			// Every button updates, so moving from one button to another repaints both.
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				this.buttons[i].UpdateHover(x, y);
			}
		}

		internal void ResetHover()
		{
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				this.buttons[i].SetHovered(false);
			}
		}

		/// <summary>
		/// Places the buttons in a row and returns the x just past the last one, which UpdateBounds
		/// uses as the strip's left. Normal layout starts one unit right and down with no gap: x 0
		/// and width 19 give buttons at 1, 20, 39 and 58 and return 77. Compact layout starts at x
		/// with a gap of 1.
		/// </summary>
		internal int LayoutButtons(int x, int y, int width, int height)
		{
			int left = x;
			int top = y;
			int gap = 1;
			if (!this.UsesCompactLayoutState())
			{
				left++;
				top++;
				gap = 0;
			}
			for (int i = 0; i < this.GetButtonCount(); i++)
			{
				this.buttons[i].Place(left, top, width, height);
				left += width + gap;
			}
			return left;
		}
	}

	/// <summary>
	/// One sheet's tab: a trapezoid outline, narrower at the bottom by the strip spacing on each
	/// side, with the sheet name as its text.
	/// </summary>
	internal class SheetTab : ShapeElement
	{
		internal class SheetTabList : UIElement.UIList<SheetTabBar.SheetTab>
		{
			private readonly SheetTabBar.SheetTabStrip strip;

			internal override UIElement CreateUIElement()
			{
				return new SheetTabBar.SheetTab(this);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal SheetTabBar.SheetTabStrip GetStrip()
			{
				return this.strip;
			}

			internal SheetTabList(SheetTabBar.SheetTabStrip strip)
			{
				this.strip = strip;
			}

			internal bool HitTest(int x, int y)
			{
				for (int i = 0; i < this.Count; i++)
				{
					if (this[i].Contains(x, y))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Called after a backward fill, when tabs sit in reverse order. dropLast removes the
			/// final (leftmost) entry by lowering Count. The list is then reversed, and each tab is
			/// shifted so its left edge meets the running left, which advances by GetNextOffset.
			/// </summary>
			internal void RepositionTabs(int left, bool dropLast)
			{
				if (dropLast)
				{
					this.Count--;
				}
				this.Reverse();
				for (int i = 0; i < this.Count; i++)
				{
					SheetTabBar.SheetTab tab = this[i];
					tab.Shift(left - tab.Left());
					left += tab.GetNextOffset();
				}
			}

			internal SheetTabBar.SheetTab FindTabAt(ViewMetrics metrics, int x, int y)
			{
				// Searched from the end, so hit order matches draw order, in which index 0 is
				// drawn last.
				int index = this.Count;
				while (index-- > 0)
				{
					SheetTabBar.SheetTab tab = this[index];
					if (tab.TryLayout(metrics, x, y))
					{
						return tab;
					}
				}
				return null;
			}

			internal SheetTabBar.SheetTab FindTabForSheet(ISheet sheet)
			{
				int index = this.Count;
				while (index-- > 0)
				{
					SheetTabBar.SheetTab tab = this[index];
					if (tab.IsSheet(sheet))
					{
						return tab;
					}
				}
				return null;
			}

			internal void DrawTabsWithState(RenderContext context, bool highlighted)
			{
				int index = this.Count;
				while (index-- > 0)
				{
					SheetTabBar.SheetTab tab = this[index];
					// Draws only tabs whose selected state equals highlighted, from last to first,
					// so index 0 lands on top within each pass.
					if (tab.IsSelected() == highlighted)
					{
						tab.Render(context);
					}
				}
			}
		}

		private readonly SheetTabBar.SheetTab.SheetTabList list;

		/// <summary>
		/// Set by ArrangeTab; supplies the tab's name, colour and the result of hit tests.
		/// </summary>
		private ActiveSheetInfo sheet;

		/// <summary>
		/// Corners in order: top-left, inset bottom-left, inset bottom-right, top-right.
		/// </summary>
		private GridPoint[] outline;

		internal SheetTab(SheetTabBar.SheetTab.SheetTabList list)
		{
			this.list = list;
			this.outline = new GridPoint[4];
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetNextOffset()
		{
			// Advance to the next tab's left edge: this tab's width plus the X of its effects
			// value.
			return this.Width() + (int)this.get_Effects().GetX();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal GridPoint[] GetOutline()
		{
			return this.outline;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SheetTabBar GetStrip()
		{
			return this.GetOwnerStrip().Owner();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SheetTabBar.SheetTabStrip GetOwnerStrip()
		{
			return this.list.GetStrip();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override ElementKind GetElementKind()
		{
			return ElementKind.SheetTab;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ActiveSheetInfo GetSheetItem()
		{
			return this.sheet;
		}

		internal bool TryLayout(ViewMetrics metrics, int x, int y)
		{
			return this.GetStrip().TryLayoutTab(this, metrics, x, y);
		}

		internal bool IsSheet(ISheet sheet)
		{
			// Matches by sheet Index, not by reference.
			return this.GetSheetItem().GetSheet().Index == sheet.Index;
		}

		/// <summary>
		/// Fills the tab from a sheet and sets its geometry. Width is WidthLimit, read after
		/// AcceptVisitor, plus twice the spacing: text 40 with spacing 8 gives width 56, a top edge
		/// from left to left+56 and a bottom edge from left+8 to left+48. The shape is one unit
		/// shorter than height. The return value is the advance to the next tab.
		/// </summary>
		internal int ArrangeTab(RenderContext context, ActiveSheetInfo sheet, string fontName, float fontSize, int left, int top, int height)
		{
			this.sheet = sheet;
			this.SetSelected(sheet.IsSelected());
			this.set_IsGrouped(false);
			this.set_IsOutlined(false);
			this.set_VerticalAlign(VAlign.Bottom);
			this.SetFont(fontName, fontSize, FontStyle2.Regular, SystemColors.WindowText);
			this.set_Content(sheet.GetName());
			int spacing = this.GetOwnerStrip().GetTabSpacing();
			int padding = spacing * 2;
			this.AcceptVisitor(context);
			int width = (int)this.get_WidthLimit() + padding;
			this.outline[0].SetX(left);
			this.outline[0].SetY(top);
			this.outline[1].SetX(left + spacing);
			this.outline[1].SetY(top + height);
			this.outline[2].SetX(left + width - spacing);
			this.outline[2].SetY(top + height);
			this.outline[3].SetX(left + width);
			this.outline[3].SetY(top);
			this.Place(left, top, width, height - 1);
			return this.GetNextOffset();
		}

		internal override void Render(RenderContext context)
		{
			// Text defaults to the window text colour; a selected tab uses the active-tab fill and
			// outline.
			this.set_FillColor(SystemColors.WindowText);
			BorderStyle2 fill;
			LineStyle2 line;
			if (this.IsSelected())
			{
				fill = context.GetFillForKind(BorderKind.ActiveTab);
				line = context.GetLineForKind(FillMode2.ActiveTabOutline);
			}
			else
			{
				ITab tab = this.GetSheetItem().GetTab();
				// A ColorIndex of -2 takes the standard tab fill. Any other value fills with the
				// tab's Color and picks black text when R+G+B exceeds 384, as (200, 200, 0) sums
				// to 400; otherwise the text is white.
				if (tab.ColorIndex == -2)
				{
					fill = context.GetFillForKind(BorderKind.Tab);
				}
				else
				{
					Color color = tab.Color;
					fill = context.CreateSolidFill(color);
					if (color.R + color.G + color.B > 384)
					{
						this.set_FillColor(Colors.Black);
					}
					else
					{
						this.set_FillColor(Colors.White);
					}
				}
				line = context.GetLineForKind(FillMode2.TabOutline);
			}
			base.PaintWith(context, fill, line);
		}

		internal void Shift(int delta)
		{
			// Moves the outline and the left edge by the same delta; the vertical position is
			// untouched.
			for (int i = 0; i < this.outline.Length; i++)
			{
				this.outline[i].SetX(this.outline[i].GetX() + delta);
			}
			this.SetLeft(this.Left() + delta);
		}
	}

	/// <summary>
	/// One scroll button. Its selected flag serves as hover state, and its frozen flag is set on
	/// click and cleared when the hover state changes.
	/// </summary>
	internal class NavigationButton : TabBarElement
	{
		private readonly SheetTabBar.NavigationButtons2 owner;

		private readonly ChartRole role;

		private readonly GridPoint[] triangle;

		/// <summary>
		/// Set only for jump buttons, in Place.
		/// </summary>
		private Span guide;

		internal NavigationButton(SheetTabBar.NavigationButtons2 owner, ChartRole role)
		{
			this.owner = owner;
			this.triangle = new GridPoint[3];
			this.role = role;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsCompactMode()
		{
			return this.owner.UsesCompactLayoutState();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsPrevious()
		{
			return this.role == ChartRole.None || this.role == ChartRole.First;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsNext()
		{
			return this.role == ChartRole.Second || this.role == ChartRole.First;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal GridPoint[] GetTriangle()
		{
			return this.triangle;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Span GetGuide()
		{
			return this.guide;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ChartRole GetPosition()
		{
			return this.role;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override ElementKind GetElementKind()
		{
			return ElementKind.NavigationButton;
		}

		internal bool UpdateHover(int x, int y)
		{
			return this.SetHovered(this.Contains(x, y));
		}

		internal void ResetButton(RenderContext context)
		{
			this.Remove(context, SortOrder2.Custom);
		}

		internal bool SetHovered(bool hovered)
		{
			// Repaints only when the hover state changes, and returns whether it changed.
			if (this.IsSelected() != hovered)
			{
				this.SetSelected(hovered);
				this.SetFrozen(false);
				this.owner.GetOwner().InvalidateRect(this.GetBounds(), Targets.Cells | Targets.Shapes);
				return true;
			}
			return false;
		}

		internal bool TryClick(int x, int y)
		{
			// A click inside always returns true. IsNext picks the direction and IsPrevious the
			// jump. If the strip scrolled, the whole bar is repainted; if not, the button's own
			// bounds are repainted the first time it becomes frozen, and nothing is repainted when
			// it already was.
			if (this.Contains(x, y))
			{
				IntRectangle dirty = IntRectangle.Empty;
				SheetTabBar bar = this.owner.GetOwner();
				if (bar.TabStrip().MoveSelection(this.IsNext(), this.IsPrevious(), Targets.NoneTarget))
				{
					dirty = bar.Bounds();
				}
				if (!this.IsFrozen())
				{
					this.SetFrozen(true);
					if (dirty.IsEmpty())
					{
						dirty = this.GetBounds();
					}
				}
				if (!dirty.IsEmpty())
				{
					bar.InvalidateRect(dirty, Targets.Cells | Targets.Shapes);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Draws the arrow and, on a jump button, its bar in the window text colour over the bar's
		/// background.
		/// </summary>
		internal override void Render(RenderContext context)
		{
			base.PaintWith(context, context.CreateSolidFill(SystemColors.WindowText), context.CreateLine(SystemColors.WindowText));
		}

		internal override void Place(int x, int y, int width, int height)
		{
			base.Place(x, y, width, height);
			// The arrow is a quarter of the width, and at least 2. Width 16 gives size 4 and inset
			// 6, so the tip is at x+6 and the base at x+10, four units above and below the middle.
			// Next buttons swap tip and base so the arrow points right.
			int size = System.Math.Max(2, width * 25 / 100);
			int inset = (width - size) / 2;
			int tipX = x + inset;
			int baseX = tipX + size;
			int middleY = y + height / 2;
			int upperY = middleY - size;
			int lowerY = middleY + size;
			if (this.IsNext())
			{
				int swap = tipX;
				tipX = baseX;
				baseX = swap;
			}
			this.triangle[0].SetX(tipX);
			this.triangle[0].SetY(middleY);
			this.triangle[1].SetX(baseX);
			this.triangle[1].SetY(upperY);
			this.triangle[2].SetX(baseX);
			this.triangle[2].SetY(lowerY);
			if (this.IsPrevious())
			{
				// Jump buttons get a guide line beside the tip, one unit shorter at each end: at
				// tipX-2 for the backward jump, and at tipX+1 (x+11 in the example) for the
				// forward jump.
				int guideX = this.IsNext() ? (tipX + 1) : (tipX - 2);
				this.guide.SetAll(guideX, upperY + 1, guideX, lowerY - 1);
			}
		}
	}

	private readonly IApplicationWindow host;

	private SheetTabBar.SheetTabStrip tabStrip;

	private SheetTabBar.NavigationButtons2 navigationButtons;

	/// <summary>
	/// Holds the bar's own bounds and paints its background.
	/// </summary>
	private TabBarElement element;

	private InteractionTool tool;

	/// <summary>
	/// Set by Invalidate; Refresh then rebuilds the parts.
	/// </summary>
	private bool isInvalid;

	/// <summary>
	/// Set by Refresh, so the next Render removes the old elements and resets before drawing.
	/// </summary>
	private bool needsReset;

	/// <summary>
	/// While false, the bar neither draws nor invalidates the host.
	/// </summary>
	private bool isEnabled;

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract bool UsesCompactLayout();

	internal abstract InteractionTool CreateModel();

	internal abstract bool TryLayoutTab(SheetTabBar.SheetTab tab, ViewMetrics metrics, int x, int y);

	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle Bounds()
	{
		return this.element.GetBounds();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void UpdateBounds(IntRectangle bounds)
	{
		// Only a change triggers layout. In compact layout the buttons are squares of the bar
		// height and the strip is full height. In normal layout, height 20 gives 19x18 buttons and
		// a 19-high strip. The strip starts where the buttons end and runs to the bar's right
		// edge.
		if (IntRectangle.Inequality(this.Bounds(), bounds))
		{
			this.element.AssignBounds(bounds);
			int buttonWidth;
			int buttonHeight;
			int stripHeight;
			if (this.UsesCompactLayout())
			{
				buttonWidth = this.Height();
				buttonHeight = this.Height();
				stripHeight = this.Height();
			}
			else
			{
				buttonWidth = this.Height() - 1;
				buttonHeight = this.Height() - 2;
				stripHeight = this.Height() - 1;
			}
			int stripLeft = this.navigationButtons.LayoutButtons(this.Left(), this.Top(), buttonWidth, buttonHeight);
			int stripWidth = this.Right() - stripLeft;
			this.tabStrip.SetBounds(new IntRectangle(stripLeft, this.Top(), stripWidth, stripHeight));
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Left()
	{
		return this.element.Left();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Top()
	{
		return this.element.Top();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Width()
	{
		return this.element.Width();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Height()
	{
		return this.element.Height();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Bottom()
	{
		return this.element.Bottom();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Right()
	{
		return this.element.Right();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetInputHandler GetSheet()
	{
		return this.GetHost().GetInputHandler();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetTabBar.NavigationButtons2 NavigationButtons()
	{
		return this.navigationButtons;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetTabBar.SheetTabStrip TabStrip()
	{
		return this.tabStrip;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override ElementKind GetElementKind()
	{
		return ElementKind.SheetTabBar;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsActive()
	{
		return this.isEnabled;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetActive(bool active)
	{
		this.isEnabled = active;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IApplicationWindow GetHost()
	{
		return this.host;
	}

	internal void Refresh()
	{
		if (this.isInvalid)
		{
			// The tool from CreateModel is kept; only the strip, buttons and element are replaced.
			this.CreateParts();
			this.needsReset = true;
			this.isInvalid = false;
		}
	}

	internal InteractionTool FindTab(SlotLayout layout)
	{
		// The tool is offered only when the shared state has no mode one and the tool accepts the
		// layout.
		if (!this.State().HasModeOne() && this.tool.CanHandle(layout))
		{
			return this.tool;
		}
		return null;
	}

	internal void Invalidate()
	{
		this.isInvalid = true;
	}

	/// <summary>
	/// Repaints the whole bar with the given targets, subject to IsActive.
	/// </summary>
	internal void NotifyChanged(Targets targets)
	{
		this.InvalidateRect(this.Bounds(), targets);
	}

	internal override void Render(RenderContext context)
	{
		// A pending reset from Refresh runs once, before Attach.
		if (this.needsReset)
		{
			this.Remove(context, SortOrder2.Unsorted);
			this.Reset();
			this.needsReset = false;
		}
		this.Attach(context);
		this.CompleteFrom(context, true);
		if (this.IsActive())
		{
			// Drawing happens only when the context's area holds the whole bar. Order: background
			// (normal layout), unselected tabs, frame, selected tabs, buttons, then lines along
			// the top of the buttons and between the buttons and the strip.
			if (context.ContainsRect(this.Bounds()))
			{
				context.SetRenderOrder(100);
				context.AddRect(this.Bounds());
				if (!this.UsesCompactLayout())
				{
					BorderStyle2 background = context.GetFillForKind(BorderKind.TabBarBackground);
					this.element.PaintWith(context, background, null);
				}
				this.tabStrip.DrawTabs(context);
				if (!this.UsesCompactLayout())
				{
					LineStyle2 frame = context.GetLineForKind(FillMode2.Frame);
					context.StrokeIntRect(frame, this.Left(), this.Top(), this.Width() - 1, this.Height() - 1);
				}
				this.tabStrip.DrawActiveTabs(context);
				this.navigationButtons.DrawButtons(context);
				if (!this.UsesCompactLayout())
				{
					int stripLeft = this.tabStrip.GetBounds().GetX();
					LineStyle2 line = context.GetLineForKind(FillMode2.Frame);
					context.StrokeLine(line, this.Left(), this.Top(), stripLeft, this.Top());
					context.StrokeLine(line, stripLeft, this.Top(), stripLeft, this.Bottom());
				}
				context.ClearRects();
			}
		}
		else
		{
			// An inactive bar clears its tabs and buttons from the context.
			this.tabStrip.ClearTabs(context);
			this.navigationButtons.ClearButtons(context);
		}
		this.DetachFrom(context, true);
	}

	/// <summary>
	/// Activates the neighbouring sheet. When the edit controller can commit, a neighbour that
	/// refuses activation stops the move. After that, the move happens only if CanNavigateAway
	/// allows it. With no neighbour, ScrollForward and ScrollBackward do nothing.
	/// </summary>
	internal void ScrollTabs(bool forward)
	{
		if (this.IsActive())
		{
			if (this.EditController().CanCommit())
			{
				ActiveSheetInfo sheet;
				if (forward)
				{
					sheet = this.tabStrip.GetNextTab();
				}
				else
				{
					sheet = this.tabStrip.GetPreviousTab();
				}
				if (sheet != null && !sheet.CanActivate())
				{
					CommonHelpers.DoNothing();
					return;
				}
			}
			if (this.EditController().CanNavigateAway())
			{
				if (forward)
				{
					this.tabStrip.ScrollForward();
					return;
				}
				this.tabStrip.ScrollBackward();
			}
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	private CellEditController EditController()
	{
		return this.Context().GetNotifier();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private WorksheetState State()
	{
		return this.ViewController().GetRefreshState();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ViewControllerBase ViewController()
	{
		return this.GetHost().GetViewController();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private WorkbookSetContext Context()
	{
		return this.GetHost().GetWorkbookSetContext();
	}

	private void CreateParts()
	{
		this.tabStrip = new SheetTabBar.SheetTabStrip(this);
		this.navigationButtons = new SheetTabBar.NavigationButtons2(this);
		this.element = new TabBarElement();
	}

	private void AcquireLock()
	{
		// Paired with ReleaseLock by LayoutTabs through try/finally.
		this.GetHost().GetLock();
	}

	private void InvalidateRect(IntRectangle bounds, Targets targets)
	{
		// An inactive bar skips invalidation, which covers SetHovered, TryClick and NotifyChanged.
		if (this.IsActive())
		{
			this.GetHost().InvalidateRegion(bounds, Lane.Outer, targets);
		}
	}

	private void ReleaseLock()
	{
		this.GetHost().ReleaseLock();
	}

	internal SheetTabBar(IApplicationWindow host)
	{
		this.host = host;
		this.CreateParts();
		// The abstract CreateModel runs inside this constructor, so a subclass override runs
		// before the subclass's own constructor body and sees only the fields set so far.
		this.tool = this.CreateModel();
	}
}
