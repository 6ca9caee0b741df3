using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Microsoft.Win32;

internal partial class WorkbookContext : IDisposable, IInitializable, SpreadsheetGear.IWorkbookSet, IToggle
{
    internal static bool Licensed;
    private IList customLists;
    private List<List<string>> customListEntries;
    internal static readonly bool FeatureEnabled;
    internal bool isEnabled;
    internal bool noSharedFormulas;
    internal readonly bool isReadOnly;
    private static string LockRequiredMessage;
    private bool isBusy;
    internal long versionCounter;
    /// <summary>
    /// Receives cell-change callbacks, and each Notify* method skips the call when this is null.
    /// </summary>
    private Worksheet2.CellArea.CellRangeSegment changeHandler;
    internal GoalSeeker goalSeeker;
    internal static CharBuffer ProductInfo;
    internal NumberFormat2.RenderState renderState;
    internal readonly CalcEngine calcEngine;
    internal RunStore.RunBounds.StyleStore styleStore;
    /// <summary>
    /// Fixed at construction. Font defaults and address separators come from it.
    /// </summary>
    private readonly CalculationSettings locale;
    internal readonly int localeId;
    internal CharBuffer formulaBuffer;
    internal CharBuffer.BufferMark bufferMark;
    internal CharBuffer scratchBuffer;
    private LoadSettings2 calcSettings;
    private static int buildNumber;
    private static bool licenseChecked;
    private static bool licenseValid;
    private static string RegistryKeyPath;
    internal static bool CanRun;
    internal static bool InGracePeriod;
    internal static bool ExtraOptionA;
    internal static bool ExtraOptionB;
    internal static string ExpiredMessage;
    internal static int DaysRemaining;
    /// <summary>
    /// The shared settings instance used while a set has no settings of its own.
    /// EnsureOwnCalcSettings swaps it out before the first change, so a change never writes through
    /// to other sets.
    /// </summary>
    private static LoadSettings2 DefaultCalcSettings;
    private static WaitCallback BackgroundCallback;
    private static Workbook2[] EmptyWorkbooks;
    internal bool userFlag;
    private string altStartupPath;
    private bool backgroundCalculation;
    internal RecordSource openPassword;
    /// <summary>
    /// Feeds NextByteCounter, which never hands out zero.
    /// </summary>
    private byte byteCounter;
    private bool calculationOnDemand;
    private IWorkbookNotifier commandManager;
    private ViewMetrics viewMetrics;
    private FactoryType displayMode;
    private SpreadsheetGear.Themes.ThemeFont defaultFontTheme;
    private string defaultFontName;
    private int defaultFontSizeTwips;
    private string fallbackFontName;
    private int fallbackFontSize;
    private bool isClosing;
    private bool isDisposed;
    private bool calcFlagged;
    private int nestedCallDepth;
    /// <summary>
    /// Receives notifications. It is null while a BeginUpdate is open, so changes made inside an
    /// update are not reported one by one.
    /// </summary>
    private IWorkbookNotifier pendingCommandManager;
    private string libraryPath;
    /// <summary>
    /// Read outside the monitor by the owning thread and by the pool thread, so it is volatile. See
    /// LockState for the meaning of each value.
    /// </summary>
    private volatile LockState lockState;
    /// <summary>
    /// Nesting depth of the lock for lockOwner. Zero means nobody holds it.
    /// </summary>
    private int lockCount;
    private Thread lockOwner;
    /// <summary>
    /// Threads blocked in GetLock. ReleaseLock and Run pulse one of them while this is above zero.
    /// </summary>
    private int waiterCount;
    /// <summary>
    /// Zero means "no version assigned yet". NextVersion fills it in lazily.
    /// </summary>
    private long currentVersion;
    /// <summary>
    /// The lock is enforced only when requiresLock is true. UpdateBackgroundFlag recomputes it.
    /// </summary>
    private bool requiresLock;
    private bool neverRecalc;
    private bool readObjects;
    internal static bool DefaultReadObjects;
    private bool readVba;
    internal static bool DefaultReadVba;
    /// <summary>
    /// Set once a Workbook Designer is loaded from saved designer data (FactoryImpl.LoadDesignerFromBase64).
    /// </summary>
    internal static bool IsDesignerMode;
    /// <summary>
    /// The text the evaluation notice (TrialDialog) shows. No text is set for it anywhere in the code.
    /// </summary>
    internal static string EvaluationMessage { get; set; }
    private int sheetsInNewWorkbook;
    private string startupPath;
    private int updateDepth;
    private int workbookCount;
    private Workbook2[] workbooks;
    private WorkbookCollection workbookCollection;
    internal bool toggleState;
    private List<IRunnable> deferredActions = new List<IRunnable>();
    internal bool enabledFlag = true;

    public override string ToString()
    {
        if (!isDisposed)
            return "IWorkbookSet";
        return "#InvalidIWorkbookSet!";
    }

    public string AltStartupPath
    {
        get { return altStartupPath; }
        set
        {
            EnsureLock();
            altStartupPath = value;
        }
    }

    public event SpreadsheetGear.EndCalculateEventHandler EndCalculate;

    public bool BackgroundCalculation
    {
        get { return backgroundCalculation; }
        set
        {
            if (backgroundCalculation != value)
            {
                GetLock();
                backgroundCalculation = value;
                UpdateBackgroundFlag();
                ReleaseLock();
            }
        }
    }

    internal SpreadsheetGear.Calculation CalculationMode()
    {
        return GetCalcSettings().Mode;
    }

    SpreadsheetGear.Calculation SpreadsheetGear.IWorkbookSet.Calculation
    {
        get
        {
            EnsureLock();
            return GetCalcSettings().Mode;
        }
        set
        {
            if (CalculationMode() != value)
            {
                switch (value)
                {
                    case SpreadsheetGear.Calculation.Manual:
                    case SpreadsheetGear.Calculation.Automatic:
                    case SpreadsheetGear.Calculation.SemiAutomatic:
                        EnsureOwnCalcSettings();
                        GetCalcSettings().Mode = value;
                        UpdateBackgroundFlag();
                        NotifyCommandManager(WorkbookSetChangeKind.Calculation);
                        return;
                    default:
                        throw new ArgumentException();
                }
            }
        }
    }

    public bool CalculateBeforeSave
    {
        get
        {
            EnsureLock();
            return GetCalcSettings().Enabled;
        }
        set
        {
            if (CalculateBeforeSave != value)
            {
                EnsureOwnCalcSettings();
                GetCalcSettings().Enabled = value;
                NotifyCommandManager(WorkbookSetChangeKind.Calculation);
            }
        }
    }

    public bool CalculationOnDemand
    {
        get { return calculationOnDemand; }
        set
        {
            EnsureLock();
            if (CalculationOnDemand != value)
            {
                calculationOnDemand = value;
                if (value)
                    calcEngine.OnReset();
                NotifyCommandManager(WorkbookSetChangeKind.Calculation);
            }
        }
    }

    public CultureInfo Culture
    {
        get
        {
            EnsureLock();
            return method_79().Culture();
        }
    }

    internal IToggle GetInternalInterface()
    {
        return this;
    }

    internal List<List<string>> BuildCustomLists()
    {
        if (customListEntries == null)
        {
            customListEntries = new List<List<string>>(4);
            method_79().AddBuiltInLists(this);
            AddListEntries(customLists);
        }
        return customListEntries;
    }

    internal void FindListEntry(ref CharBuffer text, out List<string> entries, out int index)
    {
        List<List<string>> lists = BuildCustomLists();
        int originalLength = text.Length();
        while (text.Length() > 1)
        {
            char last = text.CharAt(text.Length() - 1);
            if (last != '.' && !char.IsWhiteSpace(last))
                break;
            text.SetLength(text.Length() - 1);
        }
        try
        {
            for (int listIndex = 0; listIndex < lists.Count; listIndex++)
            {
                List<string> list = lists[listIndex];
                for (int entryIndex = 0; entryIndex < list.Count; entryIndex++)
                {
                    if (method_79().TextEquals(ref text, list[entryIndex]))
                    {
                        entries = list;
                        index = entryIndex;
                        return;
                    }
                }
            }
            entries = null;
            index = 0;
        }
        finally
        {
            text.SetLength(originalLength);
        }
    }

    internal void AddListEntries(IList source)
    {
        if (source == null || source.Count == 0)
            return;
        if (source[0] is IList)
        {
            for (int i = 0; i < source.Count; i++)
                AddListEntries(source[i] as IList);
            return;
        }
        List<string> entries = new List<string>();
        for (int i = 0; i < source.Count; i++)
        {
            object item = source[i];
            if (item != null)
            {
                string text = item.ToString();
                if (text != null && text.Length != 0)
                    entries.Add(text);
            }
        }
        if (entries.Count != 0)
            customListEntries.Add(entries);
    }

    public IList CustomLists
    {
        get { return customLists; }
        set
        {
            customLists = value;
            customListEntries = null;
            BuildCustomLists();
        }
    }

    public string DefaultFontName
    {
        get { return defaultFontName; }
        set
        {
            EnsureLock();
            if (value == null || value.Length == 0)
                throw new ArgumentException("Invalid default font name.");
            defaultFontName = value;
            // An explicit name replaces any theme font, so the theme is cleared here.
            defaultFontTheme = SpreadsheetGear.Themes.ThemeFont.None;
        }
    }

    public double DefaultFontSize
    {
        // The size is stored in twentieths of a point. 220 reads back as 11.0.
        get { return defaultFontSizeTwips / 20d; }
        set
        {
            EnsureLock();
            // Rounds to the nearest twip. 10.26 becomes 205, which reads back as 10.25.
            defaultFontSizeTwips = (int)Math.Round(value * 20d);
        }
    }

    internal SpreadsheetGear.Themes.ThemeFont GetDefaultFontTheme()
    {
        return defaultFontTheme;
    }

    public string Experimental
    {
        set
        {
            EnsureLock();
            if (value != null)
            {
                // The match ignores case. Unknown options are ignored, and a flag set here is
                // never cleared.
                string option = value.ToUpper();
                if (option == "OLEDBOPENXMLWORKAROUND")
                    isEnabled = true;
                else if (option == "NOSHAREDFORMULAS")
                    noSharedFormulas = true;
            }
        }
    }

    public bool HasLock
    {
        // Compared without taking the monitor. Only the owning thread can see itself here, and
        // other threads always read false.
        get { return lockOwner == Thread.CurrentThread; }
    }

    public bool IsTrial
    {
        get { return false; }
    }

    public bool Iteration
    {
        get
        {
            EnsureLock();
            return GetCalcSettings().IterationEnabled;
        }
        set
        {
            if (Iteration != value)
            {
                EnsureOwnCalcSettings();
                GetCalcSettings().IterationEnabled = value;
                NotifyCommandManager(WorkbookSetChangeKind.Calculation);
            }
        }
    }

    public string LibraryPath
    {
        get { return libraryPath; }
        set
        {
            EnsureLock();
            libraryPath = value;
        }
    }

    public double MaxChange
    {
        get
        {
            EnsureLock();
            return GetCalcSettings().MaxChange2;
        }
        set
        {
            if (MaxChange != value)
            {
                // NaN fails both comparisons and positive infinity fails this one, so both reach
                // the throw.
                if (value <= double.MaxValue)
                {
                    // Positive values below the smallest normal double are stored as 0. The engine
                    // still receives the value as given.
                    if (value >= 2.2250738585072014e-308)
                    {
                        EnsureOwnCalcSettings();
                        GetCalcSettings().MaxChange2 = value;
                        calcEngine.Context.StateRef.set_Tolerance(value);
                        NotifyCommandManager(WorkbookSetChangeKind.Calculation);
                        return;
                    }
                    if (value >= 0d)
                    {
                        EnsureOwnCalcSettings();
                        GetCalcSettings().MaxChange2 = 0d;
                        calcEngine.Context.StateRef.set_Tolerance(value);
                        NotifyCommandManager(WorkbookSetChangeKind.Calculation);
                        return;
                    }
                }
                throw new ArgumentException("MaxChange must be a valid number >= 0.0");
            }
        }
    }

    public int MaxColumns
    {
        get { return SpreadsheetLimits.ColumnBoundary; }
    }

    public int MaxIterations
    {
        get
        {
            EnsureLock();
            return GetCalcSettings().GetIterationCount();
        }
        set
        {
            if (MaxIterations != value)
            {
                // The upper bound fits the ushort that LoadSettings2 stores.
                if (value >= 1 && value <= 32767)
                {
                    EnsureOwnCalcSettings();
                    GetCalcSettings().SetIterationCount((ushort)value);
                    NotifyCommandManager(WorkbookSetChangeKind.Calculation);
                    return;
                }
                throw new ArgumentException("MaxIterations must be between 1 and 32767.");
            }
        }
    }

    public int MaxRecursions
    {
        get
        {
            EnsureLock();
            return calcEngine.Context.StateRef.BufferCapacity;
        }
        set
        {
            EnsureLock();
            calcEngine.Context.StateRef.BufferCapacity = value;
        }
    }

    public int MaxRows
    {
        get { return SpreadsheetLimits.RowBoundary; }
    }

    public int MaxWorksheets
    {
        get { return 65531; }
    }

    public bool NeverRecalc
    {
        get { return neverRecalc; }
        set
        {
            EnsureLock();
            if (NeverRecalc != value)
            {
                neverRecalc = value;
                NotifyCommandManager(WorkbookSetChangeKind.Calculation);
            }
        }
    }

    public bool ReadObjects
    {
        get { return readObjects; }
        set
        {
            EnsureLock();
            readObjects = value;
        }
    }

    public bool ReadVBA
    {
        get { return readVba; }
        set
        {
            EnsureLock();
            readVba = value;
        }
    }

    /// <summary>
    /// The set's own command manager, which keeps its undo and redo lists.
    /// </summary>
    SpreadsheetGear.Commands.CommandManager SpreadsheetGear.IWorkbookSet.CommandManager
    {
        get { return WorkbookSetContext.GetForWorkbookSet(this).GetCommandManager(); }
    }

    SpreadsheetGear.ReferenceStyle SpreadsheetGear.IWorkbookSet.ReferenceStyle
    {
        get
        {
            EnsureLock();
            return GetCalcSettings().ReferenceStyle;
        }
        set
        {
            EnsureLock();
            if (GetReferenceStyle() != value)
            {
                // Only A1 and the enum's default value are accepted.
                if (value != SpreadsheetGear.ReferenceStyle.A1 && value != default(SpreadsheetGear.ReferenceStyle))
                    throw new ArgumentException("Invalid ReferenceStyle");
                EnsureOwnCalcSettings();
                GetCalcSettings().ReferenceStyle = value;
                NotifyCommandManager(WorkbookSetChangeKind.ReferenceStyle);
            }
        }
    }

    internal SpreadsheetGear.ReferenceStyle GetReferenceStyle()
    {
        return GetCalcSettings().ReferenceStyle;
    }

    public int SheetsInNewWorkbook
    {
        get { return sheetsInNewWorkbook; }
        set
        {
            EnsureLock();
            SpreadsheetLimits.ValidateSheetCount(value);
            sheetsInNewWorkbook = value;
        }
    }

    public string StartupPath
    {
        get { return startupPath; }
        set
        {
            EnsureLock();
            startupPath = value;
        }
    }

    public SpreadsheetGear.IWorkbooks Workbooks
    {
        get { return workbookCollection; }
    }

    public void Add(SpreadsheetGear.CustomFunctions.Function customFunction)
    {
        EnsureLock();
        calcEngine.RegisterFunction(customFunction);
    }

    [Conditional("DEBUG")]
    internal void TraceStart()
    {
    }

    [Conditional("DEBUG")]
    internal void TraceEnd()
    {
    }

    public void BeginUpdate()
    {
        GetLock();
        updateDepth++;
        // Mutes notifications until the outermost EndUpdate restores the command manager. The lock
        // taken here is released by EndUpdate.
        pendingCommandManager = null;
    }

    public void Calculate()
    {
        EnsureLock();
        // Background mode is requested only when this thread holds the lock, background
        // calculation is on, and the mode is not the enum default.
        calcEngine.Recalculate(HasLock && BackgroundCalculation && CalculationMode() != default(SpreadsheetGear.Calculation), false);
    }

    public void CalculateFull()
    {
        EnsureLock();
        // The engine recomputes every formula, the volatile ones with them.
        calcEngine.MarkVolatile();
        CalculateWith(false);
    }

    internal void CalculateWith(bool rebuild)
    {
        calcEngine.RecalculateShallow(HasLock && BackgroundCalculation && CalculationMode() != default(SpreadsheetGear.Calculation), rebuild);
    }

    public void CalculateFullRebuild()
    {
        EnsureLock();
        calcEngine.Refresh();
    }

    public void CalculateIfNeeded()
    {
        EnsureLock();
        calcEngine.CalculateIfNeeded(false);
    }

    internal void EnsureLock()
    {
        // No check is made when requiresLock is false. That holds when no command manager is
        // attached, background calculation is off, or the mode is the enum default.
        if (requiresLock && !HasLock)
            ThrowNoLock();
    }

    private bool IsLockMissing()
    {
        return requiresLock && !HasLock;
    }

    [Conditional("DEBUG")]
    internal void AssertLock(bool check = true)
    {
        if (check && requiresLock && !HasLock)
            ThrowNoLock();
    }

    private void ThrowNoLock()
    {
        throw new InvalidOperationException(LockRequiredMessage);
    }

    internal void UpdateBackgroundFlag()
    {
        // Locking becomes mandatory only when a pool thread could be calculating at the same
        // moment.
        requiresLock = commandManager != null && backgroundCalculation && GetCalcSettings().Mode != default(SpreadsheetGear.Calculation);
    }

    internal bool IsBusy()
    {
        return isBusy;
    }

    internal void MarkBusy()
    {
        isBusy = true;
    }

    internal void RegisterListener(IndexAction listener)
    {
        calcEngine.Context.StateRef.AttachHandler(calcEngine, listener);
    }

    internal void ForEachCell(Action<RunStore> action)
    {
        for (int bookIndex = 0; bookIndex < workbookCount; bookIndex++)
        {
            Workbook2 workbook = workbooks[bookIndex];
            for (int sheetIndex = 0; sheetIndex < workbook.GetSheetCount(); sheetIndex++)
            {
                Worksheet2 sheet = workbook.GetSheetByIndex(sheetIndex);
                for (int storeIndex = 0; storeIndex < sheet.GetColumnCount(); storeIndex++)
                {
                    RunStore store = sheet.GetColumnRuns(storeIndex);
                    action(store);
                }
            }
        }
    }

    internal void RegisterDeferred(IRunnable action)
    {
        deferredActions.Add(action);
    }

    internal void RunDeferred()
    {
        // The busy flag is cleared before the deferred actions run.
        isBusy = false;
        int count = deferredActions.Count;
        if (count != 0)
        {
            for (int i = 0; i < count; i++)
                deferredActions[i].Run();
            deferredActions.Clear();
        }
    }

    public void Dispose()
    {
        if (!isDisposed)
        {
            // The lock is not taken when it is not required and no background work is queued or
            // running. Otherwise DisposeCore runs under the lock so it cannot overlap a pool
            // calculation.
            if (!IsLockMissing() && lockState == LockState.Idle)
            {
                EnsureLock();
                DisposeCore();
            }
            else
            {
                GetLock();
                try
                {
                    DisposeCore();
                }
                finally
                {
                    ReleaseLock();
                }
            }
        }
    }

    private void DisposeCore()
    {
        // Set first so ReleaseLock skips calculation and notification while the workbooks close.
        isClosing = true;
        workbookCollection.Close();
        NotifyCommandManager(WorkbookSetChangeKind.Disposed);
        if (viewMetrics != null)
        {
            viewMetrics.Reset();
            viewMetrics = null;
        }
        workbooks = null;
        workbookCollection = null;
        isDisposed = true;
    }

    public void EndUpdate()
    {
        // An unmatched call throws before ReleaseLock, so the lock count is left untouched.
        if (updateDepth != 0 && HasLock)
        {
            updateDepth--;
            if (updateDepth == 0)
            {
                // Restoring the manager here re-enables the notifications that BeginUpdate muted.
                pendingCommandManager = commandManager;
                if (pendingCommandManager != null)
                    pendingCommandManager.OnSelectionChanged();
            }
        }
        else
        {
            throw new InvalidOperationException("EndUpdate() without matching preceding BeginUpdate().");
        }
        ReleaseLock();
    }

    public string GetAddress(int row, int col)
    {
        EnsureLock();
        // scratchBuffer is shared by every address helper. Each call resets it, so a string must
        // be taken before the next call.
        scratchBuffer.SetLength(0);
        SpreadsheetLimits.ValidateRowColumn(row, col);
        AppendReference(new CellPosition(row, col), 0, 0, false, false, false, false, SpreadsheetGear.ReferenceStyle.A1, ref scratchBuffer);
        return scratchBuffer.ToString();
    }

    string SpreadsheetGear.IWorkbookSet.GetAddress(int firstRow, int firstColumn, int lastRow, int lastColumn, int baseRow, int baseColumn, bool firstRowAbsolute, bool firstColumnAbsolute, bool lastRowAbsolute, bool lastColumnAbsolute, bool forceRange, SpreadsheetGear.ReferenceStyle referenceStyle)
    {
        EnsureLock();
        scratchBuffer.SetLength(0);
        SpreadsheetLimits.ValidateRowColumnRange(firstRow, firstColumn, lastRow, lastColumn);
        SpreadsheetLimits.ValidateRowColumn(baseRow, baseColumn);
        AppendRange(firstRow, firstColumn, lastRow, lastColumn, baseRow, baseColumn, firstRowAbsolute, firstColumnAbsolute, lastRowAbsolute, lastColumnAbsolute, forceRange, false, referenceStyle, ref scratchBuffer);
        return scratchBuffer.ToString();
    }

    /// <summary>
    /// The returned buffer is the shared scratchBuffer. Its contents are overwritten by the next
    /// address call.
    /// </summary>
    internal CharBuffer GetAddressBuffer(int firstRow, int firstColumn, int lastRow, int lastColumn)
    {
        scratchBuffer.SetLength(0);
        // plainCells is true, so a full row or column is still written with both corners.
        AppendRange(firstRow, firstColumn, lastRow, lastColumn, 0, 0, false, false, false, false, false, true, SpreadsheetGear.ReferenceStyle.A1, ref scratchBuffer);
        return scratchBuffer;
    }

    internal string GetSheetAddress(Worksheet2 sheet, bool includeWorkbook)
    {
        scratchBuffer.SetLength(0);
        AppendSheetName(sheet, includeWorkbook, ref scratchBuffer);
        return scratchBuffer.ToString();
    }

    internal void AppendSheetName(Worksheet2 sheet, bool includeWorkbook, ref CharBuffer buffer)
    {
        int bookStart = 0;
        int bookLength = 0;
        // Quoting covers everything appended from this point, including the bracketed workbook
        // name.
        int start = buffer.Length();
        if (includeWorkbook)
        {
            buffer.Append('[');
            bookStart = buffer.Length();
            buffer.Append(sheet.parentWorkbook.Name);
            bookLength = buffer.Length() - bookStart;
            buffer.Append(']');
        }
        int sheetStart = buffer.Length();
        buffer.Append(sheet.Name);
        int sheetLength = buffer.Length() - sheetStart;
        // When either span check reports true, the whole written span is wrapped in single quotes.
        if (FormulaNodes.IsInvalidNameSpan(method_79(), ref buffer, bookStart, bookLength, true) || FormulaNodes.IsInvalidNameSpan(method_79(), ref buffer, sheetStart, sheetLength, false))
            buffer.Quote(start, buffer.Length() - start, '\'');
        // The locale's sheet separator goes after any closing quote.
        buffer.Append(method_79().SheetSeparator);
    }

    public void GetLock()
    {
        Thread current = Thread.CurrentThread;
        // Re-entry by the owner only bumps the count, so every GetLock needs its own ReleaseLock.
        if (lockOwner == current)
        {
            lockCount++;
            return;
        }
        lock (this)
        {
            // Loops because a pulse can wake this thread after another has already taken the lock.
            while (lockCount != 0)
            {
                // Asks a running pool calculation to yield. Run stops its loop when it sees
                // Requested.
                if (IsCalculatingNow())
                    lockState = LockState.Requested;
                waiterCount++;
                Monitor.Wait(this);
                waiterCount--;
            }
            lockCount = 1;
            lockOwner = current;
        }
    }

    internal long NextVersion()
    {
        // Never returns zero. With the counter at 0, the first call yields 1.
        while (currentVersion == 0L)
            currentVersion = ++versionCounter;
        return currentVersion;
    }

    internal void ResetVersion()
    {
        currentVersion = 0L;
    }

    public void ReleaseLock()
    {
        if (!HasLock)
            throw new InvalidOperationException("ReleaseLock() called without matching preceding GetLock().");
        int remaining = lockCount - 1;
        if (remaining == 0)
        {
            // On the last release, pending foreground calculation runs first. The manager is then
            // notified, and the monitor wakes the next waiter.
            if (!isClosing && pendingCommandManager != null)
            {
                if (!BackgroundCalculation && CalculationMode() != default(SpreadsheetGear.Calculation) && calcEngine.HasPendingWork() && !calcEngine.IsCalculating())
                    CalculateIfNeeded();
                IWorkbookNotifier notifier = pendingCommandManager;
                if (notifier != null)
                    notifier.OnEditModeChanged(false);
            }
            lock (this)
            {
                // A waiting thread gets the lock before any background work is queued.
                if (waiterCount != 0)
                {
                    Monitor.Pulse(this);
                }
                else if (requiresLock && lockState == LockState.Idle && CalculationMode() != default(SpreadsheetGear.Calculation) && calcEngine.HasPendingWork() && !calcEngine.IsCalculating())
                {
                    QueueBackgroundWork(this);
                    // Pending stops the next release from queueing a second work item before Run
                    // starts.
                    lockState = LockState.Pending;
                }
                lockOwner = null;
                lockCount = 0;
            }
        }
        else
        {
            lockCount = remaining;
        }
    }

    public void Remove(SpreadsheetGear.CustomFunctions.Function customFunction)
    {
        EnsureLock();
        calcEngine.RemoveFunction(customFunction);
    }

    /// <summary>
    /// Pair with UnwindLock. Passing its return value restores the previous nesting depth, and 0
    /// does nothing.
    /// </summary>
    public void RewindLock(int rewindCount)
    {
        if (rewindCount != 0)
        {
            GetLock();
            lockCount = rewindCount;
        }
    }

    internal void ThrowCorruptStream()
    {
        throw new System.IO.IOException("Corrupt Workbook Stream");
    }

    internal void ThrowIOError(string message)
    {
        throw new System.IO.IOException(message);
    }

    public int UnwindLock()
    {
        if (HasLock)
        {
            // Refused inside BeginUpdate/EndUpdate because releasing there would lose the update
            // depth.
            if (updateDepth == 0)
            {
                // Collapses every nesting level into one release and returns the old depth so
                // RewindLock can restore it. Returns 0 when this thread did not hold the lock.
                int count = lockCount;
                lockCount = 1;
                ReleaseLock();
                return count;
            }
            throw new InvalidOperationException("SpreadsheetGear.IWorkbookSet.UnwindLock cannot be called after calling IWorkbookSet.BeginUpdate and before calling IWorkbookSet.EndUpdate.");
        }
        return 0;
    }

    internal WorkbookContext() : this(CalculationSettings.Default)
    {
    }

    internal WorkbookContext(CultureInfo culture) : this(CalculationSettings.FromCulture(culture))
    {
    }

    internal WorkbookContext(CalculationSettings settings)
    {
        styleStore = new RunStore.RunBounds.StyleStore(this);
        locale = settings;
        localeId = settings.Lcid();
        fallbackFontName = "Tahoma";
        // 160 twips is 8 points.
        fallbackFontSize = 160;
        // The defaults depend on the locale id: 2052 uses SimSun at 12 pt, 1042 Malgun Gothic at
        // 11 pt, 1041 the font below at 11 pt, and all others Calibri at 11 pt with the minor
        // theme font.
        switch (localeId)
        {
            case 2052:
                defaultFontName = fallbackFontName = "SimSun";
                defaultFontSizeTwips = 240;
                defaultFontTheme = SpreadsheetGear.Themes.ThemeFont.None;
                break;
            case 1042:
                defaultFontName = fallbackFontName = "Malgun Gothic";
                defaultFontSizeTwips = 220;
                defaultFontTheme = SpreadsheetGear.Themes.ThemeFont.None;
                break;
            case 1041:
                defaultFontName = fallbackFontName = NonAsciiFontNames.JapaneseDefaultFont;
                defaultFontSizeTwips = 220;
                defaultFontTheme = SpreadsheetGear.Themes.ThemeFont.None;
                try
                {
                    // MS PGothic is used when the UI culture is not 1041. Failures reading the
                    // culture keep the font set above.
                    if (CultureInfo.CurrentUICulture.LCID != 1041)
                        defaultFontName = fallbackFontName = "MS PGothic";
                }
                catch
                {
                }
                break;
            default:
                defaultFontName = "Calibri";
                defaultFontSizeTwips = 220;
                defaultFontTheme = SpreadsheetGear.Themes.ThemeFont.Minor;
                break;
        }
        // Must exist before SetCalcSettings below, which pushes MaxChange into calcEngine.Context.
        calcEngine = new CalcEngine(this);
        workbookCollection = new WorkbookCollection(this);
        altStartupPath = libraryPath = startupPath = "";
        calculationOnDemand = false;
        formulaBuffer = new CharBuffer(29);
        sheetsInNewWorkbook = 1;
        bufferMark = default(CharBuffer.BufferMark);
        bufferMark.EnsureCapacity(25);
        scratchBuffer = new CharBuffer(127);
        renderState = default(NumberFormat2.RenderState);
        renderState.Reset();
        backgroundCalculation = true;
        readObjects = DefaultReadObjects;
        readVba = DefaultReadVba;
        // Starts on the shared defaults. EnsureOwnCalcSettings replaces them on the first change.
        SetCalcSettings(DefaultCalcSettings);
        workbooks = EmptyWorkbooks;
        UpdateBackgroundFlag();
    }

    internal Workbook2 GetWorkbookAt(int index)
    {
        return workbooks[index];
    }

    internal Workbook2 FindWorkbook(CharBuffer name)
    {
        // Two passes so a match with the flag true in any workbook wins over a match with false in
        // an earlier workbook.
        for (int i = 0; i < workbookCount; i++)
        {
            if (workbooks[i].FindSheetByReference(name, true))
                return workbooks[i];
        }
        for (int i = 0; i < workbookCount; i++)
        {
            if (workbooks[i].FindSheetByReference(name, false))
                return workbooks[i];
        }
        return null;
    }

    internal Workbook2 FindWorkbookByName(string name)
    {
        for (int i = 0; i < workbookCount; i++)
        {
            if (workbooks[i].FindSheetByName(name, true))
                return workbooks[i];
        }
        for (int i = 0; i < workbookCount; i++)
        {
            if (workbooks[i].FindSheetByName(name, false))
                return workbooks[i];
        }
        return null;
    }

    internal Workbook2 FindWorkbookByKey(FormulaCursor name)
    {
        for (int i = 0; i < workbookCount; i++)
        {
            if (workbooks[i].FindSheetByStruct(name, true))
                return workbooks[i];
        }
        for (int i = 0; i < workbookCount; i++)
        {
            if (workbooks[i].FindSheetByStruct(name, false))
                return workbooks[i];
        }
        return null;
    }

    internal FactoryType GetDisplayMode()
    {
        return displayMode;
    }

    internal void SetDisplayMode(FactoryType mode)
    {
        displayMode = mode;
    }

    internal IWorkbookNotifier GetCommandManager()
    {
        return commandManager;
    }

    internal void method_37(IWorkbookNotifier manager)
    {
        // Only one manager may be attached. Passing null detaches the current one.
        if (commandManager != null && manager != null)
            throw new Exception("Unable to attach workbook set to multiple command managers.");
        pendingCommandManager = commandManager = manager;
        // A manager attached during BeginUpdate stays muted until the matching EndUpdate.
        if (updateDepth != 0)
            pendingCommandManager = null;
        UpdateBackgroundFlag();
    }

    internal bool IsSupported()
    {
        return true;
    }

    internal string GetDefaultFontName()
    {
        return fallbackFontName;
    }

    internal int GetDefaultFontSizeTwips()
    {
        return fallbackFontSize;
    }

    internal int GetDefaultFontSize()
    {
        return defaultFontSizeTwips;
    }

    internal IWorkbookNotifier GetPendingCommandManager()
    {
        return pendingCommandManager;
    }

    internal bool IsDefaultCalcSettings()
    {
        return GetCalcSettings() == DefaultCalcSettings;
    }

    internal Worksheet2.CellArea.CellRangeSegment GetChangeHandler()
    {
        return changeHandler;
    }

    internal void SetChangeHandler(Worksheet2.CellArea.CellRangeSegment handler)
    {
        changeHandler = handler;
    }

    internal void NotifyCellChanged(Worksheet2 sheet, int row, int column, int count, FormulaNodes.FormulaNode node)
    {
        if (changeHandler != null)
            changeHandler.AddPendingFormula(sheet, row, column, count, node);
    }

    internal void NotifyCellEdit(FormulaNodes.IDataSeriesSink sink, FormulaNodes.FormulaNode node)
    {
        if (changeHandler != null)
            changeHandler.AddPendingSink(this, sink, node);
    }

    internal void NotifyCellValue(Worksheet2 sheet, int row, int column)
    {
        if (changeHandler != null)
        {
            RunStore.RunFilter filter = default(RunStore.RunFilter);
            sheet.ReadCell(ref filter, row, column);
            changeHandler.AddPendingFill(sheet, row, column, ref filter);
        }
    }

    internal string GetStatusText()
    {
        if (calcEngine.HasPendingWork())
            return "Calculate";
        return "Ready";
    }

    internal Workbook2[] GetWorkbookArray()
    {
        return workbooks;
    }

    internal int GetWorkbookCount()
    {
        return workbookCount;
    }

    internal void AddWorkbook(Workbook2 workbook)
    {
        if (workbookCount == workbooks.Length)
        {
            // Grows by 1.75, with a minimum of one slot: 0 becomes 1, 4 becomes 7.
            Workbook2[] grown = new Workbook2[Math.Max((int)(workbooks.Length * 1.75), workbookCount + 1)];
            ArrayUtil.CopyElementsAt(workbooks, 0, grown, 0, workbookCount);
            workbooks = grown;
        }
        workbooks[workbookCount++] = workbook;
        calcEngine.method_19(workbooks, workbookCount);
        calcEngine.MarkNeedsRecalc();
        calcEngine.RecalculateChildren();
    }

    internal void CopyStateToWorkbooks(Workbook2 source, int index)
    {
        for (int i = 0; i < workbookCount; i++)
            workbooks[i].CopyStateFrom(source, index);
    }

    internal void MoveSheetsStateInWorkbooks(Workbook2 source, int from, int to)
    {
        for (int i = 0; i < workbookCount; i++)
            workbooks[i].MoveSheetsState(source, from, to);
    }

    internal void ShiftReferencesInWorkbooks(Workbook2 source, int from, int to)
    {
        for (int i = 0; i < workbookCount; i++)
            workbooks[i].ShiftReferences(source, from, to);
    }

    internal bool ContainsWorkbook(SpreadsheetGear.IWorkbook workbook)
    {
        for (int i = 0; i < GetWorkbookCount(); i++)
        {
            if (workbooks[i] == workbook)
                return true;
        }
        return false;
    }

    internal static void Touch()
    {
    }

    internal void NotifyWorkbooks(FormulaNodes.NodeVisitor visitor)
    {
        for (int i = 0; i < workbookCount; i++)
            workbooks[i].ApplyDrawingSettings(visitor);
    }

    internal void AppendReference(CellPosition position, int baseRow, int baseColumn, bool rowAbsolute, bool columnAbsolute, bool omitRow, bool omitColumn, SpreadsheetGear.ReferenceStyle referenceStyle, ref CharBuffer buffer)
    {
        // Such a position is written as the locale's #REF! error text instead of an address.
        if (position.Highlighted())
        {
            buffer.Append(method_79().ErrorText(SpreadsheetGear.ValueError.Ref));
            return;
        }
        AppendCellRange(position.Row(), position.Column(), baseRow, baseColumn, rowAbsolute, columnAbsolute, omitRow, omitColumn, referenceStyle, ref buffer);
    }

    internal void AppendCellRange(int row, int column, int baseRow, int baseColumn, bool rowAbsolute, bool columnAbsolute, bool omitRow, bool omitColumn, SpreadsheetGear.ReferenceStyle referenceStyle, ref CharBuffer buffer)
    {
        if (referenceStyle == SpreadsheetGear.ReferenceStyle.A1)
        {
            if (!omitColumn)
            {
                if (columnAbsolute)
                    buffer.Append(method_79().AbsoluteMarker);
                AppendColumnLetters(column, ref buffer);
            }
            if (!omitRow)
            {
                if (rowAbsolute)
                    buffer.Append(method_79().AbsoluteMarker);
                // Rows are stored zero-based. Row 0 is written as 1.
                buffer.AppendInt(row + 1);
            }
        }
        else
        {
            if (!omitRow)
            {
                // In R1C1, an absolute index is written one-based. A relative offset is written in
                // brackets, for example row 5 from base 3 gives [2]. With no offset, only the
                // marker is written.
                buffer.Append(method_79().RowLetter);
                if (rowAbsolute)
                {
                    buffer.AppendInt(row + 1);
                }
                else if (row != baseRow)
                {
                    buffer.Append('[');
                    buffer.AppendInt(row - baseRow);
                    buffer.Append(']');
                }
            }
            if (!omitColumn)
            {
                buffer.Append(method_79().ColumnLetter);
                if (columnAbsolute)
                {
                    buffer.AppendInt(column + 1);
                }
                else if (column != baseColumn)
                {
                    buffer.Append('[');
                    buffer.AppendInt(column - baseColumn);
                    buffer.Append(']');
                }
            }
        }
    }

    internal void AppendArea(CellRange range, int baseRow, int baseColumn, bool firstRowAbsolute, bool firstColumnAbsolute, bool lastRowAbsolute, bool lastColumnAbsolute, bool forceRange, SpreadsheetGear.ReferenceStyle referenceStyle, ref CharBuffer buffer)
    {
        // A range spanning every column counts as entire rows only when both column-absolute flags
        // agree. Those rows are then written without column parts.
        bool entireRows = range.IsFullRow() && firstColumnAbsolute == lastColumnAbsolute;
        bool entireColumns = !entireRows && range.IsFullColumn() && firstRowAbsolute == lastRowAbsolute;
        AppendReference(range.startCell, baseRow, baseColumn, firstRowAbsolute, firstColumnAbsolute, entireColumns, entireRows, referenceStyle, ref buffer);
        // The second corner is written when forced or when the range has more than one cell. In
        // R1C1 a single whole row or column is written once, while A1 always writes both ends, as
        // in 3:3.
        if (forceRange && (referenceStyle == SpreadsheetGear.ReferenceStyle.A1 || !(entireColumns | entireRows))
            || range.IsDirty() && (referenceStyle == SpreadsheetGear.ReferenceStyle.A1 || !(entireColumns | entireRows) || (entireRows ? range.RowCount() : range.ColumnCount()) > 1))
        {
            buffer.Append(method_79().RangeSeparator);
            AppendReference(range.endCell, baseRow, baseColumn, lastRowAbsolute, lastColumnAbsolute, entireColumns, entireRows, referenceStyle, ref buffer);
        }
    }

    internal void AppendRange(int firstRow, int firstColumn, int lastRow, int lastColumn, int baseRow, int baseColumn, bool firstRowAbsolute, bool firstColumnAbsolute, bool lastRowAbsolute, bool lastColumnAbsolute, bool forceRange, bool plainCells, SpreadsheetGear.ReferenceStyle referenceStyle, ref CharBuffer buffer)
    {
        bool entireRows = false;
        bool entireColumns = false;
        if (!plainCells)
        {
            // 16383 and 1048575 are the last indices allowed by MaxColumns and MaxRows.
            entireRows = firstColumn == 0 && lastColumn == SpreadsheetLimits.MaxColumnIndex && firstColumnAbsolute == lastColumnAbsolute;
            entireColumns = !entireRows && firstRow == 0 && lastRow == SpreadsheetLimits.MaxRowIndex && firstRowAbsolute == lastRowAbsolute;
        }
        AppendCellRange(firstRow, firstColumn, baseRow, baseColumn, firstRowAbsolute, firstColumnAbsolute, entireColumns, entireRows, referenceStyle, ref buffer);
        if (forceRange && (referenceStyle == SpreadsheetGear.ReferenceStyle.A1 || !(entireColumns | entireRows))
            || (firstRow != lastRow || firstColumn != lastColumn) && (referenceStyle == SpreadsheetGear.ReferenceStyle.A1 || !(entireColumns | entireRows) || (entireRows ? lastRow - firstRow : lastColumn - firstColumn) != 0))
        {
            buffer.Append(method_79().RangeSeparator);
            AppendCellRange(lastRow, lastColumn, baseRow, baseColumn, lastRowAbsolute, lastColumnAbsolute, entireColumns, entireRows, referenceStyle, ref buffer);
        }
    }

    internal string GetColumnLetters(int column)
    {
        scratchBuffer.SetLength(0);
        AppendColumnLetters(column, ref scratchBuffer);
        return scratchBuffer.ToString();
    }

    /// <summary>
    /// Turns a zero-based index into letters. 0 becomes A, 25 Z, 26 AA, 701 ZZ, 702 AAA and 16383
    /// XFD.
    /// </summary>
    internal static void AppendColumnLetters(int column, ref CharBuffer buffer)
    {
        bool hasThirdLetter = false;
        if (column >= 702)
        {
            // For 16383 this gives (16383-26)/676 = 24, which is X. The remainder is 159, which
            // gives F (6) then D (3).
            int first = (column - 26) / 676;
            buffer.Append((char)(first + 'A' - 1));
            column -= first * 676;
            hasThirdLetter = true;
        }
        if (column >= 26)
        {
            int second = column / 26;
            buffer.Append((char)(second + 'A' - 1));
            column -= second * 26;
        }
        else if (hasThirdLetter)
        {
            buffer.Append('A');
        }
        buffer.Append((char)(column + 'A'));
    }

    internal ViewMetrics GetFormulaCache(ViewMetrics metrics, Workbook2 workbook, bool printing, int zoom)
    {
        WindowInfo factory = WindowInfo.GetFactory(GetDisplayMode(), GetCommandManager());
        CellFormat format = workbook.GetCellStyleHelper();
        // Tries the caller's metrics first, then the cached ones. A new cached context is built
        // only when both fail.
        if (factory.TryLayoutCell(metrics, printing, zoom, format))
            return metrics;
        if (factory.TryLayoutCell(viewMetrics, printing, zoom, format))
            return viewMetrics;
        viewMetrics = factory.CreateContext();
        viewMetrics.ApplyWorkbook(workbook, printing, zoom);
        return viewMetrics;
    }

    internal CalculationSettings GetLocaleFor(int lcid)
    {
        if (lcid == localeId)
            return method_79();
        // An id the platform rejects falls back to this set's locale.
        try
        {
            return new CalculationSettings(lcid);
        }
        catch (Exception)
        {
        }
        return method_79();
    }

    internal void RaiseEndCalculate(CalculationState state)
    {
        if (EndCalculate != null)
        {
            try
            {
                // The argument tells handlers whether the call comes from the pool calculation.
                // Exceptions thrown by handlers are swallowed so the notification below still
                // runs.
                EndCalculate(this, IsCalculatingNow() ? SpreadsheetGear.EndCalculateEventArgs.BackgroundThread : SpreadsheetGear.EndCalculateEventArgs.OtherThread);
            }
            catch
            {
            }
        }
        if (pendingCommandManager != null)
            pendingCommandManager.OnCalculationStateChanged(state);
    }

    internal void NotifyCommandManager(WorkbookSetChangeKind kind)
    {
        if (pendingCommandManager != null)
            pendingCommandManager.OnWorkbookSetChanged(kind);
    }

    internal void RemoveWorkbook(Workbook2 workbook)
    {
        // The workbook must be present. The scan starts at the end and does no bounds check.
        int index = workbookCount - 1;
        while (workbooks[index] != workbook)
            index--;
        for (; index + 1 < workbookCount; index++)
            workbooks[index] = workbooks[index + 1];
        workbookCount--;
        // Clears the freed slot so the array holds no stale reference past the count.
        workbooks[workbookCount] = null;
        calcEngine.method_19(workbooks, workbookCount);
        if (workbookCount == 0)
        {
            // Closing the last workbook returns the set to the shared default settings.
            SetCalcSettings(DefaultCalcSettings);
            UpdateBackgroundFlag();
        }
    }

    [Conditional("DEBUG")]
    internal void TraceRecalc()
    {
    }

    [Conditional("DEBUG")]
    internal void TraceLoad()
    {
    }

    [Conditional("DEBUG")]
    internal void TraceSave()
    {
    }

    internal void SetBackgroundMode(SpreadsheetGear.Calculation mode)
    {
        if (BackgroundCalculation)
        {
            EnsureOwnCalcSettings();
            GetCalcSettings().Mode = mode;
            UpdateBackgroundFlag();
        }
    }

    internal SpreadsheetGear.Calculation SuspendBackgroundMode()
    {
        // Returns the previous mode so it can be restored later. The mode changes to Manual only
        // when background calculation is on.
        SpreadsheetGear.Calculation previous = GetCalcSettings().Mode;
        if (BackgroundCalculation)
        {
            EnsureOwnCalcSettings();
            GetCalcSettings().Mode = SpreadsheetGear.Calculation.Manual;
            UpdateBackgroundFlag();
        }
        return previous;
    }

    internal void CopyWindowStateToWorkbooks(Workbook2 source)
    {
        for (int i = 0; i < workbookCount; i++)
            workbooks[i].CopyWindowStateFrom(source);
    }

    internal static void QueueBackgroundWork(IInitializable work)
    {
        ThreadPool.QueueUserWorkItem(BackgroundCallback, work);
    }

    internal void RecalculateAll()
    {
        for (int i = 0; i < workbookCount; i++)
            workbooks[i].RecalculateAllSheets();
    }

    internal static void CheckLicense()
    {
        // Runs once per process. The flag is checked again inside the lock so concurrent first
        // calls do the work once.
        if (licenseChecked)
            return;
        Type type = typeof(WorkbookContext);
        lock (type)
        {
            if (licenseChecked)
                return;
            string[] parts = type.Assembly.FullName.Split(',');
            string assemblyName = parts[0];
            string version = "";
            int build = 0;
            byte[] token = new byte[0];
            foreach (string part in parts)
            {
                if (part.Contains("Version="))
                {
                    version = part.Split('=')[1];
                    int dot = version.LastIndexOf('.');
                    if (dot >= 0)
                        build = int.Parse(version.Substring(dot + 1, version.Length - (dot + 1)));
                }
                else if (part.Contains("PublicKeyToken=XXX"))
                {
                    string hex = part.Split('=')[1];
                    int count = hex.Length / 2;
                    token = new byte[count];
                    int i = 0;
                    do
                    {
                        token[i] = (byte)int.Parse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
                        i++;
                    }
                    while (i < count);
                }
            }
            ProductInfo.method_18(' ');
            ProductInfo.method_35(version);
            if (assemblyName != null
                && (assemblyName.Length == 19 || assemblyName.Length == 24 || assemblyName.Length == 39 || assemblyName.Length == 46)
                && token != null && token.Length == 0)
            {
                licenseValid = true;
                buildNumber = build;
                CanRun = true;
                // Odd builds and builds below 100 are marked with a suffix and go through the
                // checks below.
                if ((buildNumber & 1) != 0 || buildNumber < 100)
                {
                    ProductInfo.method_35(buildNumber < 100 ? " Beta" : " Evaluation");
                    CanRun = false;
                    DateTime now = DateTime.Now;
                    bool expired = now.Year > 2099
                        || (now.Year == 2099 && (now.Month > 10 || (now.Month == 10 && now.Day >= 20)));
                    if (expired)
                    {
                        DaysRemaining = int.MinValue;
                    }
                    else if (buildNumber < 100)
                    {
                        CanRun = true;
                    }
                    else
                    {
                        string valueName = "7.4.5";
                        double startDay = DateHelper.smethod_9(now.Ticks, false);
                        object stored = MathHelper.smethod_3(startDay * 1.2345678e+07).ToString();
                        try
                        {
                            RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true);
                            if (key == null)
                                key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
                            using (key)
                            {
                                if (key != null)
                                {
                                    object existing = key.GetValue(valueName);
                                    if (existing != null)
                                        stored = existing;
                                    else
                                        key.SetValue(valueName, stored);
                                }
                            }
                            try
                            {
                                startDay = MathHelper.smethod_4(long.Parse(stored.ToString())) / 1.2345678e+07;
                            }
                            catch
                            {
                            }
                            double elapsed = DateHelper.smethod_9(now.Ticks, false) - startDay;
                            // Counts down from 30. After 10 elapsed days, 20 remain.
                            DaysRemaining = -(int)elapsed + 30;
                            if (elapsed >= -1d)
                            {
                                if (elapsed <= 30d)
                                    CanRun = true;
                                else if (elapsed <= 45d)
                                    InGracePeriod = true;
                            }
                        }
                        catch
                        {
                            CanRun = true;
                        }
                    }
                }
                DefaultCalcSettings = new LoadSettings2();
            }
            licenseChecked = true;
        }
    }

    private void EnsureOwnCalcSettings()
    {
        // Copy on write. The shared defaults are replaced by a fresh instance with constructor
        // defaults before the first change.
        if (IsDefaultCalcSettings())
        {
            SetCalcSettings(new LoadSettings2());
            UpdateBackgroundFlag();
        }
    }

    void IInitializable.Run()
    {
        Thread current = Thread.CurrentThread;
        bool stillPending = false;
        lock (this)
        {
            // Gives up if the set is disposed, background calculation is off, or a thread holds or
            // awaits the lock. Resetting to Idle lets a later release queue work again.
            if (isDisposed || !BackgroundCalculation || waiterCount != 0 || lockCount != 0)
            {
                lockState = LockState.Idle;
                return;
            }
            lockCount = 1;
            lockOwner = current;
            lockState = LockState.Calculating;
        }
        try
        {
            while (true)
            {
                if (commandManager != null)
                    commandManager.SetSuspended(true);
                try
                {
                    CalculateIfNeeded();
                }
                finally
                {
                    if (commandManager != null)
                        commandManager.SetSuspended(false);
                }
                // Stops early when a foreground thread has requested the lock. Otherwise goal
                // seeking may step and calculate again.
                stillPending = IsCalculationPending() && calcEngine.HasPendingWork();
                if (stillPending || goalSeeker == null || !goalSeeker.TryStep())
                    break;
            }
        }
        finally
        {
            lock (this)
            {
                // The state is reset before notifying so the notifier sees the set as idle. The
                // lock is freed only after that.
                lockState = LockState.Idle;
            }
            if (pendingCommandManager != null)
                pendingCommandManager.OnEditModeChanged(stillPending);
            lock (this)
            {
                lockOwner = null;
                lockCount = 0;
                // Wakes a thread that was blocked in GetLock while this calculation ran.
                if (waiterCount != 0)
                    Monitor.Pulse(this);
            }
        }
    }

    private static void RunQueuedWork(object state)
    {
        ((IInitializable)state).Run();
    }

    internal static void ThrowUnsupportedPlatform()
    {
        throw new InvalidOperationException("Platform does not support this feature.");
    }

    internal LoadSettings2 GetCalcSettings()
    {
        return calcSettings;
    }

    internal void SetCalcSettings(LoadSettings2 settings)
    {
        calcSettings = settings;
        UpdateBackgroundFlag();
        // Keeps the engine's MaxChange in step with the active settings.
        calcEngine.Context.StateRef.set_Tolerance(settings.MaxChange2);
    }

    internal RunStore.RunBounds[] GetStyleTables()
    {
        return styleStore.chainEntries;
    }

    internal CalculationSettings method_79()
    {
        return locale;
    }

    internal byte NextByteCounter()
    {
        byte next = (byte)(byteCounter + 1);
        byteCounter = next;
        // The counter skips zero: 255 wraps to 1.
        if (next == 0)
            byteCounter++;
        return byteCounter;
    }

    internal void AccumulateStats(ref long value0, ref long value1, ref long value2, ref long value3, ref long value4, ref long value5, ref long value6, ref long value7, ref long value8, ref long value9, ref long value10, ref double total0, ref double total1)
    {
        for (int i = 0; i < workbookCount; i++)
            GetWorkbookAt(i).AccumulateSheetStats(ref value0, ref value1, ref value2, ref value3, ref value4, ref value5, ref value6, ref value7, ref value8, ref value9, ref value10, ref total0, ref total1);
    }

    /// <summary>
    /// True once a foreground thread has asked a running pool calculation to yield.
    /// </summary>
    internal bool IsCalculationPending()
    {
        return lockState == LockState.Requested;
    }

    internal bool IsIdle()
    {
        return lockState == LockState.Idle;
    }

    internal bool IsCalculatingNow()
    {
        return lockState == LockState.Calculating;
    }

    internal bool IsPendingState()
    {
        return lockState == LockState.Pending;
    }

    internal bool IsCalcFlagged()
    {
        return calcFlagged;
    }

    internal void SetCalcFlagged()
    {
        calcFlagged = true;
    }

    internal void BeginNestedCall()
    {
        nestedCallDepth++;
    }

    internal void EndNestedCall()
    {
        nestedCallDepth--;
    }

    internal bool IsNested()
    {
        return nestedCallDepth != 0;
    }

    [Conditional("DEBUG")]
    internal void TraceCheck()
    {
    }

    static WorkbookContext()
    {
        Licensed = true;
        FeatureEnabled = true;
        LockRequiredMessage = "SpreadsheetGear.IWorkbookSet.GetLock must be called to acquire a lock on the workbook set. See the SpreadsheetGear.IWorkbookSet.GetLock Help Remarks for more information.";
        ProductInfo = new CharBuffer("SpreadsheetGear");
        ExtraOptionA = false;
        ExtraOptionB = false;
        ExpiredMessage = "The 30-Day SpreadsheetGear 2012 Evaluation period has expired.\r\n\r\nTo continue using SpreadsheetGear 2012, the license agreement\r\nrequires purchasing one developer license for each developer working on\r\nany application which utilizes SpreadsheetGear 2012. You may purchase\r\ndeveloper licenses now and immediately download SpreadsheetGear 2012\r\nat www.vendor.example.\r\n\r\nExample Vendor LLC\r\n(555) 010-0100 (Toll free in the United States)\r\n(555) 010-0199 (Phone)\r\nsales@vendor.example\r\n";
        DaysRemaining = 30;
        EmptyWorkbooks = new Workbook2[0];
        DefaultReadObjects = true;
        DefaultReadVba = true;
        try
        {
            // Built before CheckLicense below, so queueing background work after construction has
            // a callback.
            BackgroundCallback = new WaitCallback(RunQueuedWork);
        }
        catch (Exception ex)
        {
            AssertHelper.WriteMessage("Got exception trying to get WaitCallBack\r\n\t" + ex.ToString());
        }
        RegistryKeyPath = DecodeAscii(new byte[] { 80, 76, 65, 67, 69, 72, 79, 76, 68, 69, 82 });
        CheckLicense();
    }

    private static string DecodeAscii(byte[] bytes)
    {
        StringBuilder builder = new StringBuilder(bytes.Length);
        for (int i = 0; i < bytes.Length; i++)
            builder.Append((char)bytes[i]);
        return builder.ToString();
    }

    bool IToggle.IsOn()
    {
        return toggleState;
    }

    void IToggle.SetOn(bool value)
    {
        toggleState = value;
    }

    void IToggle.Visit(Action<CellSortKey> action)
    {
        for (int bookIndex = 0; bookIndex < workbookCount; bookIndex++)
        {
            Workbook2 workbook = workbooks[bookIndex];
            for (int sheetIndex = 0; sheetIndex < workbook.GetSheetCount(); sheetIndex++)
                workbook.GetSheetByIndex(sheetIndex).ForEachCellRegion(action);
        }
    }
}
