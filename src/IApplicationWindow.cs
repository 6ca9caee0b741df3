using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

/// <summary>
/// The main spreadsheet window contract: active and current objects, selection, editing, clipboard,
/// printing, scrolling and locking.
/// </summary>
internal interface IApplicationWindow : ISynchronizedInvoke
{
    IRange ActiveCell                           { get; }
    CommandManager ActiveCommandManager         { get; }
    ISheet ActiveSheet                          { get; set; }
    int ActiveTabIndex                          { get; set; }
    /// <summary>
    /// Active objects are what the window shows; the Get*Current* members return the object being
    /// worked on, which can differ.
    /// </summary>
    ActiveSheetInfo GetActiveSheetInfo();
    IWorkbook ActiveWorkbook                    { get; set; }
    IWorkbook GetDisplayedWorkbook();
    IWorkbookSet ActiveWorkbookSet              { get; set; }
    IWorkbookWindowInfo ActiveWorkbookWindowInfo{ get; }
    IWorksheet ActiveWorksheet                  { get; set; }
    IWorksheetWindowInfo ActiveWorksheetWindowInfo  { get; }
    IWorksheetWindowInfo GetSheetWindowInfo();
    bool AllowChartExplorer                     { get; set; }
    bool AllowEditCommands                      { get; set; }
    bool AllowRangeExplorer                     { get; set; }
    bool AllowShapeExplorer                     { get; set; }
    bool AllowWorkbookDesigner                  { get; set; }
    bool AllowWorkbookExplorer                  { get; set; }
    bool BackgroundCalculation                  { get; set; }
    IRange GetCurrentCell();
    ISheet GetCurrentSheet();
    ChartElementBase GetChartElement();
    IChartSheet GetChartSheet();
    KeyHandlerBase GetKeyHandler();
    SheetInputHandler GetInputHandler();
    ActiveSheetInfo GetCurrentSheetInfo();
    IWorkbook GetCurrentWorkbook();
    IWorkbookWindowInfo GetCurrentWorkbookWindowInfo();
    IWorksheet GetCurrentWorksheet();
    SheetContext GetSheetContext();
    IWorksheetWindowInfo GetCurrentWorksheetWindowInfo();
    IRange GetCurrentSelection();
    IShapeRange GetCurrentShapeSelection();
    ICommandFactory GetCommandFactory();
    Pattern2 GetControlType();
    bool IsInCellEdit();
    IShapeHost GetShapeHost();
    bool IsReadOnly();
    bool IsProtected();
    bool IsCalculating();
    IPageSource GetPageSource();
    WindowInfo GetWindowInfo();
    /// <summary>
    /// Nesting depth of BeginUpdate calls not yet closed by EndUpdate.
    /// </summary>
    int GetUpdateDepth();
    bool IsUpdating();
    bool HasFocus();
    /// <summary>
    /// Whether the view is the active view of its workbook set.
    /// </summary>
    bool IsActive();
    /// <summary>
    /// While true the view keeps its scroll position.
    /// </summary>
    bool IsScrollLocked();
    bool CanPaste();
    /// <summary>
    /// Whether the selection is drawn as a border only, without the shading.
    /// </summary>
    bool GetOutlineSelection();
    void SetOutlineSelection(bool value);
    /// <summary>
    /// Whether the selection borders are drawn thick.
    /// </summary>
    bool GetThickSelection();
    void SetThickSelection(bool value);
    /// <summary>
    /// Whether the view takes mouse and key input.
    /// </summary>
    bool AcceptsInput();
    bool CanRedo();
    bool CanDelete();
    KeyHandlerBase GetDefaultKeyHandler();
    WorksheetState GetWorksheetState();
    SheetInputHandler GetDefaultInputHandler();

    object GetOwner();

    IRange RangeSelection                       { get; set; }

    SheetViewHost GetViewHost();
    
    IShapeRange ShapeSelection                  { get; set; }

    ViewControllerBase GetViewController();
    SheetTabBar GetTabBar();
    WorkbookTabs GetWorkbookTabs();
    IQueryTable GetQueryTable();
    WorkbookSetContext GetWorkbookSetContext();
    void Invalidate(bool immediate);
    void UpdateScrollBars();
    /// <summary>
    /// Every BeginUpdate needs a matching EndUpdate, or the update depth stays raised.
    /// </summary>
    void BeginUpdate();
    void Copy();
    void Cut();
    void Dispose();
    void EndUpdate();
    /// <summary>
    /// Returns whether the command was executed.
    /// </summary>
    bool Execute(Command command);
    IEditSession GetEditSession();
    bool SelectSheet(ISheet sheet, int index);
    /// <summary>
    /// Raises the view's cell edit events; each may rewrite the entry in place and returns false
    /// when a handler cancels.
    /// </summary>
    bool RaiseCellBeginEdit(DataType reason, ref string entry);
    bool RaiseCellCancelEdit(IRange rangeSelection, IRange activeCell, ref string entry);
    bool RaiseCellEndEdit(IRange rangeSelection, IRange activeCell, ref string entry);
    /// <summary>
    /// Whether the selection may change to the range, or to the shapes; a refusal cancels the
    /// change.
    /// </summary>
    bool CanChangeSelection(IRange range);
    bool CanChangeSelection(IShapeRange shapeRange);
    void RaiseEvent(EventKind kind);
    void GetLock();
    /// <summary>
    /// Marks the bounds of the view for a repaint of the targets.
    /// </summary>
    void InvalidateRegion(IntRectangle bounds, Lane lane, Targets targets);
    /// <summary>
    /// Whether the primary or the second scroll bar of that direction is shown and enabled.
    /// </summary>
    bool IsScrollBarEnabled(bool primary, bool vertical);
    IRange GetCell(int row, int column);
    /// <summary>
    /// Converts client coordinates to fractional row and column positions; RangeToLocation is the
    /// inverse.
    /// </summary>
    void LocationToRange(double x, double y, out double row, out double column);
    void LocationToRange(double xCoord, double yCoord, out double row, out double column, Codes codes);
    void ScrollToActiveCell();
    void ResetScroll();
    void Paste();
    /// <summary>
    /// Applies a paste with the given type and operation, optionally skipping blanks and
    /// transposing.
    /// </summary>
    void PasteSpecial(PasteType pasteType, PasteOperation pasteOperation, bool skipBlanks, bool transpose);
    void Print(bool showPrintDialog);
    void Print(SpreadsheetGear.Printing.PrintWhat printWhat, bool showPrintDialog);
    void PrintPreview();
    void PrintPreview(SpreadsheetGear.Printing.PrintWhat printWhat);
    void RangeToLocation(double row, double col, out double x, out double y);
    void RangeToLocation(double row, double column, out double xCoord, out double yCoord, Codes codes);
    IntRectangle ClientToScreen(IntRectangle point);
    IntRectangle ScreenToClient(IntRectangle location);
    void Refresh();
    /// <summary>
    /// Releases one lock taken by GetLock.
    /// </summary>
    void ReleaseLock();
    /// <summary>
    /// Re-takes rewindCount locks, typically the count returned by UnwindLock.
    /// </summary>
    void RewindLock(int rewindCount);
    void ScrollTo(IRange range, Speed speed, bool select);
    void SelectShapes(IShapeRange shapeRange, Count2 count);
    /// <summary>
    /// Shows the primary or the second scroll bar of a direction at the bounds, or hides it.
    /// </summary>
    void PlaceScrollBar(bool primary, bool vertical, bool visible, int x, int y, int width, int height);
    void SetScrollBarRange(bool primary, bool vertical, int minimum, int maximum, int smallChange, int largeChange, int value);
    /// <summary>
    /// Shows the sheet tab strip at the bounds, or hides it.
    /// </summary>
    void PlaceTabStrip(bool visible, int x, int y, int width, int height);
    void SetCurrentSheet(ISheet value);
    void OnHostChanged(object sender, HostEventArgs e);
    /// <summary>
    /// Releases all held locks and returns how many were held, so RewindLock can restore them.
    /// </summary>
    int UnwindLock();

    /// <summary>
    /// A count that changes whenever the view's selection changes.
    /// </summary>
    int SelectionVersion();
    /// <summary>
    /// Whether the view is loading its workbook; windows are then reused and no events raised.
    /// </summary>
    bool IsLoading();
    /// <summary>
    /// Makes the view the active view of its workbook set.
    /// </summary>
    void Activate();
    /// <summary>
    /// Whether double-clicking a shape opens its explorer.
    /// </summary>
    void SetDoubleClickOnShape(bool value);
    void UpdateTitleBar();
}
