/*
 * Keeps an ordered list of sheet tabs in step with either a workbook's visible sheets
 * (SyncWithWorkbook) or an array of ranges (SyncRanges), reusing, moving, creating and detaching
 * tab objects as needed. Each tab is also filed under a WorkbookGroup for its workbook, and a
 * group is dropped once its count reaches zero. The isUpdating flag records which mode built the
 * list: GetTabForSheet and EnsureActiveTab rely on sheet order only when it is false. SetActiveTab
 * tracks the single active tab and tells old and new tabs whether the window info changed between
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal class WorkbookTabs
{
  //########################################################################
  #region Private Fields
  private IApplicationWindow host;
  private ActiveSheetInfo activeTab;
  /// <summary>
  /// Display order; after SyncWithWorkbook it follows the order of the workbook's visible sheets.
  /// </summary>
  private List<ActiveSheetInfo> tabs;
  /// <summary>
  /// One group per workbook among the tabs, matched by reference in FindGroup.
  /// </summary>
  private List<WorkbookGroup> groups;
  /// <summary>
  /// Set by SyncRanges and cleared by SyncWithWorkbook; true means the list follows a range array,
  /// not sheet order.
  /// </summary>
  private bool isUpdating;
  #endregion // Private Fields
  //########################################################################
  #region Constructor
  internal WorkbookTabs(IApplicationWindow host)
  {
    this.host = host;
    this.tabs = new List<ActiveSheetInfo>();
    this.groups = new List<WorkbookGroup>();
    this.activeTab = null;
  }
  #endregion // Constructor
  //########################################################################
  #region Properties
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal ActiveSheetInfo ActiveTab() { return this.activeTab; } // ActiveTab
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal int ActiveTabIndex() // ActiveTabIndex
  {
    if (this.activeTab != null)
      return this.IndexOfTab(this.activeTab);
    return -1;
  } // ActiveTabIndex
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal void DeselectTab(int index) // DeselectTab
  {
    // Valid indexes run from 0 to TabCount() - 1; any other value throws before the list is
    // touched.
    if (index < 0 || index >= this.TabCount())
      throw new IndexOutOfRangeException("Illegal Tab Index");
    this.tabs[index].Activate(false);
  } // DeselectTab
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal int TabCount() { return this.tabs.Count; } // TabCount
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal bool IsUpdating() { return this.isUpdating; } // IsUpdating
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal void SetUpdating(bool value) { this.isUpdating = value; } // SetUpdating
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal List<ActiveSheetInfo> Tabs() { return this.tabs; } // Tabs
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal ActiveSheetInfo GetTab(int index) { return this.tabs[index]; } // GetTab
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal IApplicationWindow Host() { return this.host; } // Host
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal List<WorkbookGroup> Groups() { return this.groups; } // Groups
  #endregion // Properties
  //########################################################################
  #region Methods
  /// <summary>
  /// Update the active TabStrip item to show the current sheet.
  /// </summary>
  internal void EnsureActiveTab()
  {
    // In range mode the search for a selected tab is skipped, and only the first-tab fallback
    // below can apply.
    if (!this.IsUpdating())
    {
      // First find a selected item...
      for (int i = 0; i < this.TabCount(); i++)
      {
        ActiveSheetInfo item = this.tabs[i];
        if (item.IsSelected())
        {
          item.Activate(false);
          break;
        }
      }
    }
    // Make sure that there is an active tab if there are any in the list...
    if (this.ActiveTab() == null && this.TabCount() > 0)
      this.tabs[0].Activate(false);
  } // EnsureActiveTab

  internal void RefreshGroupViews()
  {
    for (int i = 0; i < this.groups.Count; i++)
    {
      // The cast requires every group's window info to be a Workbook2.WorkbookView2; any other
      // type throws InvalidCastException.
      Workbook2.WorkbookView2 view = (Workbook2.WorkbookView2)this.groups[i].WindowInfo();
      view.ValidateActiveTab();
      view.ValidateFirstTab();
    }
  } // RefreshGroupViews

  internal void UpdateTabs()
  {
    for (int i = 0; i < this.TabCount(); i++)
      this.tabs[i].Refresh();
  } // UpdateTabs

  internal void Reset()
  {
    this.ClearAll();
  } // Reset

  /// <summary>
  /// Return the ActiveSheetInfo item that is associated with sheet.
  /// </summary>
  internal ActiveSheetInfo GetTabForSheet(ISheet sheet)
  {
    // Binary search over tabs sorted by sheet index. Example: sheets 0 to 4 with sheet 1 hidden
    // give tabs for 0, 2, 3, 4. For sheet 3, high is 3 and the first probe is tab 3 (index 4), so
    // high becomes 2. Middle 1 holds index 2, so low becomes 2, and tab 2 holds index 3, which
    // matches.
    if (!this.IsUpdating())
    {
      // This should speed things up somewhat by exploiting the structure of the list.
      int low = 0;
      int high = TabCount() - 1;
      // A tab's position is at most its sheet's index, since hidden sheets get no tab, so the
      // first probe starts there. With no tabs high is -1, the loop never runs and null is
      // returned.
      int middle = Math.Min(high, sheet.Index);
      int target = sheet.Index;
      while (low <= high)
      {
        ActiveSheetInfo item = this.tabs[middle];
        ISheet itemSheet = item.GetSheet();
        if (itemSheet == sheet)
          return item;
        // An equal index on a different sheet object ends the search with null.
        int itemIndex = itemSheet.Index;
        if (itemIndex > target)
          high = middle - 1;
        else if (itemIndex < target)
          low = middle + 1;
        else
          break;
        middle = (low + high) / 2;
      }
    }
    else
    {
      // Range-driven tabs need not follow sheet order, so each tab is checked in turn.
      for (int i = 0; i < this.TabCount(); i++)
      {
        ActiveSheetInfo item = this.tabs[i];
        if (item.GetSheet() == sheet)
          return item;
      }
    }
    return null;
  } // GetTabForSheet

  internal int IndexOfSheet(ISheet sheet)
  {
    for (int i = 0; i < TabCount(); i++)
    {
      // Matches by sheet index rather than by object, scanning linearly.
      if (this.tabs[i].GetSheet().Index == sheet.Index)
        return i;
    }
    return -1;
  } // IndexOfSheet

  internal int IndexOfTab(ActiveSheetInfo tab) { return this.tabs.IndexOf(tab); } // IndexOfTab

  /// <summary>
  /// Select this tab.
  /// </summary>
  internal void SelectActiveTab()
  {
    if (this.ActiveTab() != null)
      this.ActiveTab().ShowActive(true);
  } // SelectActiveTab

  /// <summary>
  /// De-Select this tab.
  /// </summary>
  internal void FocusActiveTab()
  {
    if (this.ActiveTab() != null)
      this.ActiveTab().ShowInactive(true);
  } // FocusActiveTab

  internal void SetActiveTab(ActiveSheetInfo tab)
  {
    if (this.activeTab != tab)
    {
      IWorkbookWindowInfo oldWindowInfo = this.activeTab == null ? null : this.activeTab.WindowInfo();
      IWorkbookWindowInfo newWindowInfo = tab == null ? null : tab.WindowInfo();
      // True when moving between tabs whose window info objects differ, or to or from no tab; both
      // Show calls receive it.
      bool windowChanged = oldWindowInfo != newWindowInfo;
      if (this.activeTab != null)
        this.activeTab.ShowInactive(windowChanged);
      this.activeTab = tab;
      if (this.activeTab != null)
      {
        // The new tab is shown active only while the host has focus; otherwise it is shown
        // inactive.
        if (this.Host().HasFocus())
          this.activeTab.ShowActive(windowChanged);
        else
          this.activeTab.ShowInactive(windowChanged);
      }
    }
  } // SetActiveTab

  /// <summary>
  /// Sets the specified worksheet to the active one.
  /// </summary>
  /// <param name="sheet">Worksheet</param>
  internal void SetSheetSelected(ISheet sheet, bool selected)
  {
    // A sheet with no tab is ignored, so the host's current sheet is not changed either.
    if (GetTabForSheet(sheet) is ActiveSheetInfo tab)
    {
      tab.Activate(selected);
      Host().SetCurrentSheet(sheet);
    }
  } // SetSheetSelected

  internal void SyncRanges(IRange[] ranges)
  {
    // The flag is set before the null check, so a null array clears all tabs and still leaves
    // range mode on.
    this.SetUpdating(true);
    if (ranges == null)
    {
      this.ClearAll();
      return;
    }

    // Walks backward so removing a tab does not shift the positions still to be visited.
    int i = this.TabCount();
    while (i-- > 0)
    {
      ActiveSheetInfo item = this.tabs[i];
      if (!ContainsRange(ranges, item.GetRange()))
        this.RemoveTab(item);
    }
    // Example: tabs [A, B, C] with ranges [C, A]. B is removed first. C is then found and moved to
    // position 0, giving [C, A], and A already matches at 1.
    int newIndex = 0;
    for (int i2 = 0; i2 < ranges.Length; i2++)
    {
      IRange newRange = ranges[i2];
      ActiveSheetInfo item = newIndex < this.TabCount() ? this.tabs[newIndex] : null;
      if (item == null || !RangesMatch(newRange, item.GetRange()))
      {
        // Found tabs are moved rather than recreated, keeping their group membership; only
        // unmatched ranges get new tabs.
        item = this.FindTabForRange(newRange);
        if (item == null)
        {
          item = new ActiveSheetInfo(this);
          item.AttachRange(newRange);
          this.AddToGroup(item);
        }
        else
          tabs.Remove(item);
        tabs.Insert(newIndex, item);
      }
      newIndex++;
    }
  } // SyncRanges

  private bool RestartSync(IWorkbook workbook, CellEditController editor)
  {
    if (editor != null)
    {
      editor.IsCommitPendingFor(this.Host());
      // The nested pass gets a null editor, so every RestartSync inside it returns false and the
      // recursion goes only one level deep.
      this.SyncWithWorkbook(workbook, null);
      return true;
    }
    return false;
  } // RestartSync

  /// <summary>
  /// Update the tabs represented in this Tab Strip.
  /// </summary>
  internal void SyncWithWorkbook(IWorkbook workbook, CellEditController editor)
  {
    // Leaving range mode: either restart or drop every range tab before rebuilding from sheets.
    if (this.IsUpdating())
    {
      if (this.RestartSync(workbook, editor) == true) return;
      this.ClearAll();
    }
    this.SetUpdating(false);
    if (workbook == null)
    {
      if (this.RestartSync(workbook, editor) == true) return;
      this.ClearAll();
      return;
    }
    // Re-arrange the sheets...
    ISheets sheets = workbook.Sheets;
    // Remove Sheets that aren't here any longer (or that are hidden).
    // NOTE - this didn't work with a for loop...
    int i;
    // Walks backward so removals do not shift unvisited positions; tabs for deleted or hidden
    // sheets go.
    int i2 = this.TabCount();
    while (i2-- > 0)
    {
      ActiveSheetInfo item = this.tabs[i2];
      ISheet sheet = item.GetSheet();
      if (!sheets.Contains(sheet) || sheet.Visible != SheetVisibility.Visible)
      {
        if (this.RestartSync(workbook, editor) == true) return;
        this.RemoveTab(item);
      }
    }

    // Example: tabs [S0, S2] with visible sheets S0, S1, S2. S0 matches at 0; S1 is not found
    // beyond position 1, so a new tab is inserted there, giving [S0, S1, S2].
    int newIndex = 0;
    int num1 = sheets.Count;
    // Insert new Sheets and move items around to fit the new order.
    for (i = 0; i < num1; i++)
    {
      ISheet sheet = sheets[i];
      // Only do visible sheets...
      if (sheet.Visible == SheetVisibility.Visible)
      {
        int num2 = TabCount();
        ActiveSheetInfo item = newIndex < num2 ? this.tabs[newIndex] : null;
        if (item == null || item.GetSheet() != sheet)
        {
          if (this.RestartSync(workbook, editor) == true) return;
          item = null;
          // Positions before newIndex already hold placed sheets, so only later tabs are searched.
          for (int i3 = newIndex + 1; i3 < num2; i3++)
          {
            ActiveSheetInfo item2 = this.tabs[i3];
            if (item2.GetSheet() == sheet)
            {
              item = item2;
              break;
            }
          }
          if (item == null)
          {
            item = new ActiveSheetInfo(this);
            item.AttachSheet(sheet);
            this.AddToGroup(item);
          }
          else
            tabs.Remove(item);
          tabs.Insert(newIndex, item);
        }
        newIndex++;
      }
    }
  } // SyncWithWorkbook

  /// <summary>
  /// Worksheets can change names - reset the display text.
  /// </summary>
  internal void ApplyFormulaResults(IWorkbookSet workbookSet, object[] results)
  {
    for (int i = 0; i < this.TabCount(); i++)
    {
      string item_text = null;
      // With no results every tab shows "Invalid Formula"; missing or null entries leave a tab's
      // text unchanged.
      if (results == null)
        item_text = "Invalid Formula";
      else
      {
        // Don't look (at the following that is).
        object formula = results.Length > i ? results[i] : null;
        if (formula != null)
        {
          // Error values are turned into their display text; anything else uses ToString.
          if (formula is ValueError)
            item_text = RangeHelper.GetValueErrorText(workbookSet, (ValueError)formula);
          else
            item_text = formula.ToString();
        }
      }
      // Update the item_text...
      if (item_text != null)
        this.tabs[i].SetText(item_text);
    }
  } // ApplyFormulaResults

  /// <summary>
  /// Help!  They've thrown out all of the tabs!!
  /// </summary>
  private void ClearAll()
  {
    // Every tab is detached before the lists are emptied; the isUpdating flag is left as it was.
    for (int i = 0; i < this.TabCount(); i++)
      this.tabs[i].Detach();
    this.tabs.Clear();
    this.groups.Clear();
    this.activeTab = null;
  } // ClearAll
  #endregion // Methods
  //########################################################################
  #region Private Methods

  internal bool RangesMatch(IRange range1, IRange range2) { return range1 != null && range2 != null && range1.Worksheet == range2.Worksheet && range1.Equals(range2); } // RangesMatch
  private bool ContainsRange(IRange[] ranges, IRange range) // ContainsRange
  {
    for (int i = 0; i < ranges.Length; i++)
    {
      // RangesMatch needs both ranges non-null, so null entries never count as contained.
      if (RangesMatch(ranges[i], range))
        return true;
    }
    return false;
  } // ContainsRange
  private ActiveSheetInfo FindTabForRange(IRange range) // FindTabForRange
  {
    for (int i = 0; i < this.TabCount(); i++)
    {
      ActiveSheetInfo item = this.tabs[i];
      if (RangesMatch(range, item.GetRange()))
        return item;
    }
    return null;
  } // FindTabForRange
  private void RemoveTab(ActiveSheetInfo tab)
  {
    this.tabs.Remove(tab);
    this.RemoveFromGroups(tab);
    tab.Detach();
    // The active tab is cleared without a ShowInactive call.
    if (this.activeTab == tab)
      this.activeTab = null;
  } // RemoveTab

  private void AddToGroup(ActiveSheetInfo tab) // AddToGroup
  {
    IWorkbook workbook = tab.GetWorkbook();
    // Tabs from the same workbook share one group; a new group sets up its window info and may
    // raise the host's events.
    WorkbookGroup group = this.FindGroup(workbook);
    if (group == null)
    {
      group = new WorkbookGroup(this, workbook);
      this.groups.Add(group);
    }
    group.AddTab(tab);
  } // AddToGroup
  private void RemoveFromGroups(ActiveSheetInfo tab) // RemoveFromGroups
  {
    int i = this.groups.Count;
    // Walks backward because empty groups are removed during the loop; RemoveTab is called on
    // every group, not just one.
    while (i-- > 0)
    {
      WorkbookGroup group = this.groups[i];
      group.RemoveTab(tab);
      if (!group.HasTabs())
        this.groups.Remove(group);
    }
  } // RemoveFromGroups
  private WorkbookGroup FindGroup(IWorkbook workbook) // FindGroup
  {
    for (int i = 0; i < this.groups.Count; i++)
    {
      WorkbookGroup item = this.groups[i];
      if (item.Workbook() == workbook)
        return item;
    }
    return null;
  } // FindGroup
  #endregion // Private Methods
}
