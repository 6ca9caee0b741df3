/*
 * Tracks one workbook's share of the tab strip. WorkbookTabs creates a WorkbookGroup the first
 * time it adds a tab for a workbook, and each AddTab or RemoveTab call changes a count that
 * HasTabs reads. The group also holds a window info object. It is either the workbook's own
 * WindowInfo or a copy taken while the host is not loading. The host's WindowInfoChanging and
 * WindowInfoChanged events are raised around each swap.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal class WorkbookGroup
{
  //########################################################################
  #region Private Fields
  private WorkbookTabs manager;
  private IWorkbookWindowInfo windowInfo;
  private IWorkbook workbook;
  private int count;
  #endregion // Private Fields
  //########################################################################
  #region Constructor
  internal WorkbookGroup(WorkbookTabs manager, IWorkbook workbook)
  {
    // The manager must be stored before InitWindowInfo runs, because Host() reaches the host
    // through it.
    this.manager = manager;
    this.workbook = workbook;
    // Create the WorkbookWindow if it doesn't exist - many actions work on
    // the WorkbookWindows so it is easier to do things this way.  There is
    // additional overhead with creating a WorkbookWindow, but not much.
    this.InitWindowInfo();
    this.count = 0;
  } // WorkbookGroup
  #endregion // Constructor
  //########################################################################
  #region Internal Properties
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal bool HasTabs() { return this.Count() > 0; } // HasTabs
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal int Count() { return this.count; } // Count
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal IWorkbook Workbook() { return this.workbook; } // Workbook
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal IWorkbookWindowInfo WindowInfo() { return this.windowInfo; } // WindowInfo
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal IApplicationWindow Host() { return this.Manager().Host(); } // Host
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  internal WorkbookTabs Manager() { return this.manager; } // Manager
  #endregion // Internal Properties
  //########################################################################
  #region Internal Methods
  internal void AddTab(ActiveSheetInfo tab)
  {
    tab.SetGroup(this);
    this.count++;
  } // AddTab
  internal void RemoveTab(ActiveSheetInfo tab)
  {
    // Clears the tab's back link and lowers the count, so HasTabs turns false once the count
    // reaches zero.
    tab.SetGroup(null);
    this.count--;
  } // RemoveTab

  // Make sure that the WindowInfo is current...
  internal void UpdateWindowInfo()
  {
    // Acts only when the held object is no longer the workbook's own WindowInfo, as after
    // InitWindowInfo made a copy; while the host is loading nothing changes and the copy stays
    // held.
    if (this.WindowInfo() != this.Workbook().WindowInfo)
    {
      if (!this.Host().IsLoading())
      {
        this.Host().RaiseEvent(EventKind.WindowInfoChanging);
        // The held object is handed to Apply first, and only then does the group switch to the
        // workbook's own WindowInfo, so afterwards the two compare equal.
        Workbook2.WindowInfoHelper.Apply(this.WindowInfo());
        this.windowInfo = this.Workbook().WindowInfo;
        this.Host().RaiseEvent(EventKind.WindowInfoChanged);
      }
    }
  } // UpdateWindowInfo
  internal void ReloadWindowInfo()
  {
    // Replaces the held object only when it is the workbook's own; InitWindowInfo then makes a
    // fresh copy unless the host is loading.
    if (this.WindowInfo() == this.Workbook().WindowInfo)
      this.InitWindowInfo();
  } // ReloadWindowInfo
  /// <summary>
  /// Calls to this method are removed by the compiler unless DEBUG is defined.
  /// </summary>
  [Conditional("DEBUG")]
  internal void LogState() // LogState
  {
  } // LogState
  #endregion // Internal Methods
  //########################################################################
  #region Private Methods
  private void InitWindowInfo()
  {
    // While loading, the workbook's own WindowInfo is held and no events fire; otherwise a copy is
    // taken between the changing and changed events.
    if (this.Host().IsLoading())
      this.windowInfo = this.Workbook().WindowInfo;
    else
    {
      this.Host().RaiseEvent(EventKind.WindowInfoChanging);
      this.windowInfo = Workbook2.WindowInfoHelper.CreateCopy(this.Workbook());
      this.Host().RaiseEvent(EventKind.WindowInfoChanged);
    }
  } // InitWindowInfo
  #endregion // Private Methods
}
