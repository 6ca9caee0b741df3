/*
 * Coordinates one workbook set with its user interface: a single instance is created on demand,
 * stored on the set, and later looked up there. Engine notifications are wrapped in HostEventArgs
 * and marshalled to the thread of the active window or host form. There ProcessEvent takes the
 * set's lock, updates the recent-range history, and passes each event in turn to the command
 * manager, window state, cell-edit controller, explorers, host and chart window. Cell and header
 * changes are merged into one pending range per worksheet until another sheet arrives or
 * FlushPending runs. Dialogs, and the opening, saving and closing of workbooks, go through the
 * dialog service and command-manager commands.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

internal class WorkbookSetContext : IWorkbookNotifier
{
	/// <summary>
	/// Signature used to marshal a HostEventArgs through BeginInvoke to OnPostedEvent.
	/// </summary>
	private delegate void EventArgsHandler(HostEventArgs A_0);

	/// <summary>
	/// Signature used to marshal a status string through BeginInvoke to SetStatusText.
	/// </summary>
	private delegate void StringHandler(string A_0);

	/// <summary>
	/// Optional label source for shapes; while it is unset, GetShapeObject returns null.
	/// </summary>
	private IShapeLabelProvider shapeInspector;

	private IWorkbookSet workbookSet;

	/// <summary>
	/// Host form; IsHosted is true while this is non-null, and clearing it through SetHost can
	/// release the whole context.
	/// </summary>
	private IWorkbookForm host;

	/// <summary>
	/// Edit session bound to this context; it receives every processed event last, and
	/// RefreshChartWindow cancels its edit.
	/// </summary>
	private IEditSession chartWindow;

	private WorkbookStateManager workbookState;

	private EventRegistry explorers;

	private CellEditController cellEditController;

	private CommandManager commandManager;

	private SelectionCommands selectionCommands;

	private HyperlinkOpener hyperlinkOpener;

	private SortHistory sortHistory;

	/// <summary>
	/// Recently visited ranges, oldest at the head and newest at the tail, with no two Equals-equal
	/// entries and at most MaxRecentRanges items.
	/// </summary>
	private LinkedList<IRange> recentRanges;

	/// <summary>
	/// Override set by AttachWindowInfo; while non-null, ResolveWindowInfo returns it instead of
	/// the active window's info.
	/// </summary>
	private WindowInfo windowInfo;

	/// <summary>
	/// Chooses the shorter save prompt in CloseWorkbook and skips its confirmation for unmodified
	/// books.
	/// </summary>
	private bool suppressed;

	/// <summary>
	/// When false, CloseWorkbook closes without any prompt.
	/// </summary>
	private bool validationEnabled;

	/// <summary>
	/// The two selection flags captured by SaveEditFlags and put back by RestoreEditFlags.
	/// </summary>
	private bool savedFirstEditFlag;

	private bool savedSecondEditFlag;

	/// <summary>
	/// Sticky for the current pending range: once any merged notification passes true, the flush
	/// reports an IRange change instead of a CellsChanged event.
	/// </summary>
	private bool pendingIsRangeChange;

	private CellRange pendingRange;

	/// <summary>
	/// Sheet of the pending merged change; null means nothing is pending, and this null check
	/// drives every flush.
	/// </summary>
	private IWorksheet pendingWorksheet;

	private const int MaxRecentRanges = 10;

	/// <summary>
	/// Joins.Round marks the recent-range history as stale; the history is cleared only when the
	/// next const_4 event is processed.
	/// </summary>
	private Joins changeFlags;

	/// <summary>
	/// Path kept by OpenWorkbook so that the password callback can retry the open.
	/// </summary>
	private string pendingOpenPath;

	/// <summary>
	/// Lets InitializeFirstActivation do its work only once per context.
	/// </summary>
	private bool firstActivation = true;

	/// <summary>
	/// The helpers receive this unfinished instance; commandManager stays null until
	/// GetForWorkbookSet assigns it, so nothing should reach it before then.
	/// </summary>
	private WorkbookSetContext(IWorkbookSet A_0)
	{
		workbookSet = A_0;
		workbookState = new WorkbookStateManager(this);
		explorers = new EventRegistry(this);
		cellEditController = new CellEditController(this);
		selectionCommands = new SelectionCommands(this);
		hyperlinkOpener = new HyperlinkOpener(this);
		sortHistory = new SortHistory(this);
		recentRanges = new LinkedList<IRange>();
		validationEnabled = true;
	}

	/// <summary>
	/// The set must be a WorkbookContext, or the cast throws. Its slot, read through
	/// GetCommandManager, holds this context; the context is stored with method_37 before its
	/// command manager is created. Later calls return the stored instance until ReleaseEmptyHost
	/// clears the slot, after which a new context is built.
	/// </summary>
	internal static WorkbookSetContext GetForWorkbookSet(IWorkbookSet workbookSet)
	{
		if (workbookSet == null)
		{
			throw new ArgumentException("IWorkbookSet cannot be null.");
		}
		WorkbookContext context = (WorkbookContext)workbookSet;
		if (context.GetCommandManager() == null)
		{
			WorkbookSetContext setContext = new WorkbookSetContext(workbookSet);
			context.method_37(setContext);
			setContext.commandManager = CommandManager.CreateCommandManager(workbookSet);
		}
		return (WorkbookSetContext)context.GetCommandManager();
	}

	[SpecialName]
	WindowInfo IWorkbookNotifier.GetWindowInfo()
	{
		return ResolveWindowInfo();
	}

	/// <summary>
	/// true posts "Calculating" and false posts the set's own status text, both asynchronously on
	/// the host's thread; any exception is swallowed, so the engine's call never fails because of
	/// the UI.
	/// </summary>
	[SpecialName]
	void IWorkbookNotifier.SetSuspended(bool A_0)
	{
		try
		{
			if (IsHosted())
			{
				string arg;
				if (!A_0)
				{
					arg = ((WorkbookContext)GetWorkbookSet()).GetStatusText();
				}
				else
				{
					arg = "Calculating";
				}
				GetHost().BeginInvoke(new StringHandler(SetStatusText), new object[]
				{
					arg
				});
			}
		}
		catch
		{
		}
	}

	void IWorkbookNotifier.OnCalculationStateChanged(CalculationState state)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.Calculate);
		eventArgs.SetCalculationState(state);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnSelectionChanged()
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.const_2);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnRangeChanged(IRange range, CalcRequest request)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.RangeChanged);
		eventArgs.SetRange(range);
		eventArgs.SetCalcRequest(request);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnShapesChanged(IWorksheetShapes shapes, ObjectChangeKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.ShapesChanged);
		eventArgs.SetShapes(shapes);
		eventArgs.SetObjectChangeKind(kind);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnChartChanged(IChart chart, CellEventKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.ChartChanged);
		eventArgs.SetChart(chart);
		eventArgs.SetChartChange(kind);
		PostEvent(eventArgs);
	}

	/// <summary>
	/// Leaving edit mode first flushes the merged cell change, so listeners receive it before the
	/// const_4 event; entering edit mode only defers the window-state refresh.
	/// </summary>
	void IWorkbookNotifier.OnEditModeChanged(bool A_0)
	{
		if (!A_0)
		{
			FlushPending();
			HostEventArgs eventArgs = CreateEventArgs(EventKind.const_4);
			PostEvent(eventArgs);
		}
		else
		{
			GetWorkbookState().DeferRefresh();
		}
	}

	/// <summary>
	/// Packs the two indices into a CellRange with zeros in the other two positions and reports
	/// them as a RowsChanged event.
	/// </summary>
	void IWorkbookNotifier.OnActiveCellChanged(IWorksheet worksheet, int A_1, int A_2)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.RowsChanged);
		eventArgs.SetSheet(worksheet);
		eventArgs.SetCells(new CellRange(A_1, 0, A_2, 0));
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnSheetChanged(ISheet sheet, SheetChangeKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.SheetChanged);
		eventArgs.SetSheet(sheet);
		eventArgs.SetSheetChangeKind(kind);
		PostEvent(eventArgs);
	}

	/// <summary>
	/// Merges into the pending range when the sheet matches; a different sheet first raises the old
	/// sheet's event. For example, calls for Sheet1 at (2,3) and then (5,1) leave one range
	/// covering both, and a later call for Sheet2 raises Sheet1's event before starting Sheet2's
	/// range.
	/// </summary>
	void IWorkbookNotifier.OnHeadersChanged(IWorksheet sheet, int A_1, int A_2, bool A_3)
	{
		if (pendingWorksheet == sheet)
		{
			pendingRange.GrowToIncludeCell(A_1, A_2);
			pendingIsRangeChange = (pendingIsRangeChange || A_3);
			return;
		}
		if (pendingWorksheet != null)
		{
			RaisePendingRangeEvent();
		}
		pendingRange = new CellRange(A_1, A_2);
		pendingWorksheet = sheet;
		pendingIsRangeChange = A_3;
	}

	/// <summary>
	/// Same merging as OnHeadersChanged, but it adds a whole area rather than a single cell.
	/// </summary>
	void IWorkbookNotifier.OnCellsChanged(IWorksheet worksheet, int A_1, int A_2, int A_3, int A_4, bool A_5)
	{
		if (pendingWorksheet == worksheet)
		{
			pendingRange.GrowToIncludeArea(A_1, A_2, A_3, A_4);
			pendingIsRangeChange = (pendingIsRangeChange || A_5);
			return;
		}
		if (pendingWorksheet != null)
		{
			RaisePendingRangeEvent();
		}
		pendingRange = new CellRange(A_1, A_2, A_3, A_4);
		pendingWorksheet = worksheet;
		pendingIsRangeChange = A_5;
	}

	/// <summary>
	/// pendingWorksheet is cleared before each event goes out, so anything the event triggers sees
	/// nothing pending. pendingRange is not reset; the next change on a new sheet overwrites it.
	/// </summary>
	private void RaisePendingRangeEvent()
	{
		if (pendingIsRangeChange)
		{
			// Turns the merged bounds into a live IRange and reports it as a value recalculation
			// request.
			IRange value = pendingWorksheet.Cells[pendingRange.Top(), pendingRange.FirstColumn(), pendingRange.Bottom(), pendingRange.LastColumn()];
			pendingWorksheet = null;
			((IWorkbookNotifier)this).OnRangeChanged(value, CalcRequest.Values);
			pendingIsRangeChange = false;
		}
		else
		{
			HostEventArgs eventArgs = CreateEventArgs(EventKind.CellsChanged);
			eventArgs.SetSheet(pendingWorksheet);
			eventArgs.SetCells(pendingRange);
			pendingWorksheet = null;
			PostEvent(eventArgs);
		}
	}

	void IWorkbookNotifier.OnWorkbookOpened(IWorkbook workbook)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.const_9);
		eventArgs.SetWorkbook(workbook);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnEditOperation(IWorkbook workbook, EditOperation operation)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.WorkbookChanged);
		eventArgs.SetWorkbook(workbook);
		eventArgs.SetEditOperation(operation);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnWorkbookStateChanged(IWorkbook workbook, WorkbookEmptyKind kind)
	{
	}

	void IWorkbookNotifier.OnWorkbookClosing(IWorkbook workbook, ref bool A_1)
	{
	}

	void IWorkbookNotifier.OnWorkbookClosed(IWorkbook workbook)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.const_11);
		eventArgs.SetWorkbook(workbook);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnWorkbookActivated(IWorkbook workbook)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.const_12);
		eventArgs.SetWorkbook(workbook);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnWorkbookSetChanged(WorkbookSetChangeKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.WorkbookSetChanged);
		eventArgs.SetWorkbookSet(GetWorkbookSet());
		eventArgs.SetWorkbookSetChangeKind(kind);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnWorkbookWindowChanged(IWorkbookWindowInfo windowInfo, WorkbookEventKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.WorkbookWindowChanged);
		eventArgs.SetWorkbookWindowInfo(windowInfo);
		eventArgs.SetWorkbookEventKind(kind);
		PostEvent(eventArgs);
	}

	void IWorkbookNotifier.OnWorksheetWindowChanged(IWorksheetWindowInfo windowInfo, ActivateKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(EventKind.WorksheetWindowChanged);
		eventArgs.SetWorksheetWindowInfo(windowInfo);
		eventArgs.SetActivateKind(kind);
		PostEvent(eventArgs);
	}

	internal void FlushPending()
	{
		if (pendingWorksheet != null)
		{
			RaisePendingRangeEvent();
		}
	}

	/// <summary>
	/// The active window is preferred over the host. With neither present, the event is dropped.
	/// Off the UI thread it is queued asynchronously; on the UI thread it runs at once.
	/// </summary>
	private void PostEvent(HostEventArgs eventArgs)
	{
		ISynchronizedInvoke @interface = GetUiContext();
		if (@interface != null)
		{
			if (@interface.InvokeRequired)
			{
				Delegate d = new EventArgsHandler(OnPostedEvent);
				object[] args = new object[]
				{
					eventArgs
				};
				@interface.BeginInvoke(d, args);
				return;
			}
			ProcessEvent(eventArgs);
		}
	}

	private void OnPostedEvent(HostEventArgs args)
	{
		ProcessEvent(args);
	}

	private void SetStatusText(string A_0)
	{
		GetHost().SetStatusText(A_0);
	}

	private HostEventArgs CreateEventArgs(EventKind kind)
	{
		HostEventArgs eventArgs = new HostEventArgs();
		eventArgs.SetKind(kind);
		return eventArgs;
	}

	/// <summary>
	/// The lock is held for the whole sequence, and finally releases it even if a listener throws.
	/// The command manager sees the event before the bookkeeping below; the window state, cell-edit
	/// controller, explorers, host and chart window then follow in that order.
	/// </summary>
	private void ProcessEvent(HostEventArgs args)
	{
		AcquireLock();
		try
		{
			GetCommandManager().UIStateChange(this, args);
			switch (args.GetKind())
			{
			case EventKind.const_19:
				// While the cell-edit controller has an active session, the chart window's edit is
				// left alone.
				if (!HasPendingNotifications())
				{
					RefreshChartWindow();
				}
				break;
			case EventKind.WindowInfoChanged:
				GetWorkbookState().SetChangingWindow(null);
				break;
			case EventKind.WindowInfoChanging:
				GetWorkbookState().SetChangingWindow(args.GetWindow());
				break;
			// Renamed sheets, sheet-set edits and closed workbooks can leave stored addresses
			// dangling, so the history is marked stale here and cleared at the next const_4.
			case EventKind.SheetChanged:
				if (args.GetSheetChangeKind() == SheetChangeKind.Renamed)
				{
					MarkRangesStale();
				}
				break;
			case EventKind.WorkbookChanged:
				if (args.GetEditOperation() == EditOperation.SheetsChanged)
				{
					MarkRangesStale();
				}
				break;
			case EventKind.const_11:
				MarkRangesStale();
				break;
			case EventKind.const_4:
				ClearStaleRanges();
				break;
			}
			GetWorkbookState().DispatchEvent(this, args);
			GetNotifier().OnHostEvent(this, args);
			GetExplorers().DispatchEvent2(this, args);
			if (IsHosted())
			{
				GetHost().OnHostChanged(this, args);
			}
			if (HasChartWindow())
			{
				GetChartWindow().OnHostChanged(this, args);
			}
		}
		finally
		{
			ReleaseLock5();
		}
	}

	private void MarkRangesStale()
	{
		this.changeFlags |= Joins.Round;
	}

	/// <summary>
	/// Resets every flag, whether or not the history was cleared.
	/// </summary>
	private void ClearStaleRanges()
	{
		if ((changeFlags & Joins.Round) != 0)
		{
			ClearRecentRanges();
		}
		this.changeFlags = Joins.NoneJoin;
	}

	/// <summary>
	/// Forwards explorer status events under the set's lock.
	/// </summary>
	internal void HandleExplorerEvent(object sender, StatusEventArgs e)
	{
		AcquireLock();
		try
		{
			GetExplorers().DispatchEvent1(sender, e);
		}
		finally
		{
			ReleaseLock5();
		}
	}

	/// <summary>
	/// Runs synchronously on the caller's thread and skips PostEvent; a const_19 event is always
	/// followed by a const_4 event, which also clears a stale history.
	/// </summary>
	internal void RaiseStateEvent(IApplicationWindow window, EventKind kind)
	{
		HostEventArgs eventArgs = CreateEventArgs(kind);
		eventArgs.SetWindow(window);
		ProcessEvent(eventArgs);
		if (kind == EventKind.const_19)
		{
			eventArgs = CreateEventArgs(EventKind.const_4);
			ProcessEvent(eventArgs);
		}
	}

	[SpecialName]
	internal IApplicationWindow ActiveWorkbookState()
	{
		return GetWorkbookState().GetActiveWindow();
	}

	[SpecialName]
	internal bool IsDesignerAvailable()
	{
		// True with a host form, or when the active window allows the workbook designer.
		return IsHosted() || (HasWorkbookState() && ActiveWorkbookState().AllowWorkbookDesigner);
	}

	[SpecialName]
	internal bool IsSuppressed()
	{
		return suppressed;
	}

	[SpecialName]
	internal void SetSuppressed(bool A_0)
	{
		suppressed = A_0;
	}

	[SpecialName]
	internal CommandManager GetCommandManager()
	{
		return commandManager;
	}

	/// <summary>
	/// Assigning the current instance does nothing; otherwise the old manager's commands are
	/// cleared before the swap and the new one refreshes its undo state.
	/// </summary>
	[SpecialName]
	internal void SetCommandManager(CommandManager A_0)
	{
		if (commandManager != A_0)
		{
			if (commandManager != null)
			{
				commandManager.ClearCommands();
			}
			commandManager = A_0;
			commandManager.UpdateUndo();
		}
	}

	[SpecialName]
	internal ICommandFactory GetSheetView()
	{
		if (!HasWorkbookState())
		{
			return null;
		}
		return ActiveWorkbookState().GetCommandFactory();
	}

	/// <summary>
	/// The active window is preferred over the host, so events run on the active window's thread
	/// whenever one exists.
	/// </summary>
	[SpecialName]
	internal ISynchronizedInvoke GetUiContext()
	{
		ISynchronizedInvoke @interface = ActiveWorkbookState();
		if (@interface == null)
		{
			@interface = GetHost();
		}
		return @interface;
	}

	/// <summary>
	/// The active window's shape host is preferred, then the host's; when neither exists, the
	/// dialog helpers below return fixed default answers.
	/// </summary>
	[SpecialName]
	internal IShapeHost GetDialogService()
	{
		if (HasWorkbookState())
		{
			return ActiveWorkbookState().GetShapeHost();
		}
		if (IsHosted())
		{
			return GetHost().GetShapeHost();
		}
		return null;
	}

	[SpecialName]
	internal CellEditController GetNotifier()
	{
		return cellEditController;
	}

	[SpecialName]
	internal IPageSource GetFormulaView()
	{
		if (!HasWorkbookState())
		{
			return null;
		}
		return ActiveWorkbookState().GetPageSource();
	}

	[SpecialName]
	internal EventRegistry GetExplorers()
	{
		return explorers;
	}

	[SpecialName]
	internal WindowInfo ResolveWindowInfo()
	{
		if (windowInfo != null)
		{
			return windowInfo;
		}
		if (!HasWorkbookState())
		{
			return null;
		}
		return ActiveWorkbookState().GetWindowInfo();
	}

	[SpecialName]
	internal IEditSession GetChartWindow()
	{
		return chartWindow;
	}

	[SpecialName]
	internal void SetChartWindow(IEditSession session)
	{
		chartWindow = session;
	}

	/// <summary>
	/// True when the window state has an active window.
	/// </summary>
	[SpecialName]
	internal bool HasWorkbookState()
	{
		return GetWorkbookState().HasActiveWindow();
	}

	[SpecialName]
	internal bool HasSheetView()
	{
		return GetSheetView() != null;
	}

	[SpecialName]
	internal bool HasUiContext()
	{
		return GetUiContext() != null;
	}

	[SpecialName]
	internal bool HasDialogService()
	{
		return GetDialogService() != null;
	}

	[SpecialName]
	internal bool HasFormulaView()
	{
		return GetFormulaView() != null;
	}

	[SpecialName]
	internal bool HasShapeInspector()
	{
		return GetShapeInspector() != null;
	}

	[SpecialName]
	internal bool HasChartWindow()
	{
		return GetChartWindow() != null;
	}

	[SpecialName]
	internal bool HasWorkbookLock()
	{
		return GetWorkbookSet().HasLock;
	}

	[SpecialName]
	internal bool IsActive()
	{
		return IsHosted() || HasWorkbookState();
	}

	[SpecialName]
	internal bool IsHosted()
	{
		return GetHost() != null;
	}

	[SpecialName]
	internal HyperlinkOpener GetDataStore()
	{
		return hyperlinkOpener;
	}

	[SpecialName]
	internal IntegrationFactory GetDataStoreHolder()
	{
		return GetViewStateHelper();
	}

	[SpecialName]
	internal bool HasPendingNotifications()
	{
		return GetNotifier().HasActiveSession();
	}

	[SpecialName]
	internal bool IsTrial()
	{
		return GetWorkbookSet().IsTrial;
	}

	/// <summary>
	/// Restricted only when the set is a trial and WorkbookContext.CanRun is false.
	/// </summary>
	[SpecialName]
	internal bool IsTrialRestricted()
	{
		return IsTrial() && !WorkbookContext.CanRun;
	}

	[SpecialName]
	internal CalculationSettings GetCalculationSettings()
	{
		return GetWorkbookSetExtension().method_79();
	}

	[SpecialName]
	internal bool IsValidationEnabled()
	{
		return validationEnabled;
	}

	[SpecialName]
	internal void SetValidationEnabled(bool A_0)
	{
		validationEnabled = A_0;
	}

	[SpecialName]
	internal SelectionCommands GetSelectionTracker()
	{
		return selectionCommands;
	}

	[SpecialName]
	internal SortHistory GetContext()
	{
		return sortHistory;
	}

	[SpecialName]
	internal IShapeLabelProvider GetShapeInspector()
	{
		return shapeInspector;
	}

	[SpecialName]
	internal void SetShapeInspector(IShapeLabelProvider provider)
	{
		shapeInspector = provider;
	}

	[SpecialName]
	internal IWorkbookForm GetHost()
	{
		return host;
	}

	/// <summary>
	/// The set's host, which supplies custom shape controls when it is a UIManager.
	/// </summary>
	internal object GetUIManager()
	{
		return host;
	}

	/// <summary>
	/// The host must be a UIManager, or the cast throws.
	/// </summary>
	internal object GetCustomControl(IShape shape)
	{
		return ((UIManager)GetUIManager()).GetCustomControl(shape);
	}

	/// <summary>
	/// Clearing the host releases the context if no windows remain.
	/// </summary>
	[SpecialName]
	internal void SetHost(IWorkbookForm A_0)
	{
		host = A_0;
		if (host == null)
		{
			ReleaseEmptyHost();
		}
	}

	[SpecialName]
	internal IWorkbooks GetWorkbooks()
	{
		return GetWorkbookSet().Workbooks;
	}

	[SpecialName]
	internal IWorkbookSet GetWorkbookSet()
	{
		return workbookSet;
	}

	[SpecialName]
	internal WorkbookContext GetWorkbookSetExtension()
	{
		return this.GetWorkbookSet() as WorkbookContext;
	}

	[SpecialName]
	internal WorkbookStateManager GetWorkbookState()
	{
		return workbookState;
	}

	/// <summary>
	/// Shows the host first. When the workbook has no window, nothing is activated and null is
	/// returned. A_1 is passed on to RegisterWorkbookState.
	/// </summary>
	internal IApplicationWindow ActivateWorkbook(IWorkbook workbook, bool A_1)
	{
		if (IsHosted())
		{
			GetHost().Show();
		}
		IApplicationWindow @interface = GetWorkbookState().GetWindow(workbook);
		if (@interface != null)
		{
			RegisterWorkbookState(@interface, A_1);
		}
		return @interface;
	}

	/// <summary>
	/// Activates the window and binds its edit session; the host attaches the window only when A_1
	/// is true.
	/// </summary>
	internal void RegisterWorkbookState(IApplicationWindow window, bool A_1)
	{
		GetWorkbookState().Activate(window);
		AttachChartWindowOf(window);
		if (A_1 && IsHosted())
		{
			GetHost().Attach(window);
		}
	}

	internal void UnregisterWorkbookState(IApplicationWindow window)
	{
		GetWorkbookState().Deactivate(window);
	}

	/// <summary>
	/// Skips the session when it is already the chart window or already bound to this context.
	/// Otherwise the current one is detached first. The field itself is assigned through
	/// SetChartWindow, not here.
	/// </summary>
	internal void AttachChartWindow(IEditSession editSession)
	{
		if (chartWindow != editSession && editSession.GetWorkbookSetContext() != this)
		{
			DetachChartWindow();
			editSession.SetWorkbookSetContext(this);
		}
	}

	/// <summary>
	/// Removal comes before ReleaseEmptyHost so that the window count it checks is already reduced.
	/// </summary>
	internal void RemoveWorkbookState(IApplicationWindow window)
	{
		GetWorkbookState().Remove(window);
		ReleaseEmptyHost();
		GetCommandManager().ClearCommands(window);
	}

	/// <summary>
	/// Acts only with no windows and no host: it clears the context stored on the set under the
	/// lock, so the next GetForWorkbookSet builds a fresh context, and then unbinds the chart
	/// window.
	/// </summary>
	internal void ReleaseEmptyHost()
	{
		if (GetWorkbookState().GetWindows().Count == 0 && !IsHosted())
		{
			AcquireLock();
			try
			{
				GetWorkbookSetExtension().method_37(null);
			}
			finally
			{
				ReleaseLock5();
			}
			DetachChartWindow();
		}
	}

	internal object GetShapeObject(IShape shape)
	{
		if (HasShapeInspector())
		{
			return GetShapeInspector().GetLabel(shape);
		}
		return null;
	}

	/// <summary>
	/// Does work only on the first call; it binds the active window's edit session if no chart
	/// window is attached yet.
	/// </summary>
	internal void InitializeFirstActivation(IApplicationWindow appWindow)
	{
		if (firstActivation)
		{
			firstActivation = false;
			if (!HasChartWindow())
			{
				AttachChartWindowOf(ActiveWorkbookState());
			}
		}
	}

	private void AttachChartWindowOf(IApplicationWindow window)
	{
		if (window != null)
		{
			IEditSession @interface = window.GetEditSession();
			if (@interface != null)
			{
				AttachChartWindow(@interface);
			}
		}
	}

	/// <summary>
	/// A disposed session is neither unbound nor cleared from the field.
	/// </summary>
	private void DetachChartWindow()
	{
		if (HasChartWindow() && !GetChartWindow().IsDisposed)
		{
			GetChartWindow().SetWorkbookSetContext(null);
			chartWindow = null;
		}
	}

	internal void RefreshChartWindow()
	{
		if (HasChartWindow())
		{
			GetChartWindow().CancelEdit();
		}
	}

	/// <summary>
	/// Every caller in this class pairs this with ReleaseLock5 in a finally block.
	/// </summary>
	internal void AcquireLock()
	{
		GetWorkbookSet().GetLock();
	}

	internal void ReleaseLock5()
	{
		GetWorkbookSet().ReleaseLock();
	}

	internal void RefreshHostView()
	{
		if (HasUiContext())
		{
			GetUiContext().Focus();
		}
	}

	/// <summary>
	/// Stores the override in every case, but returns a view range only for a
	/// Worksheet2.ColumnOutline window and null for any other.
	/// </summary>
	internal ViewMetrics AttachWindowInfo(WindowInfo info, IWorksheetWindowInfo sheetWindow)
	{
		windowInfo = info;
		if (sheetWindow is Worksheet2.ColumnOutline)
		{
			return ((Worksheet2.ColumnOutline)sheetWindow).GetViewRange();
		}
		return null;
	}

	internal void ClearWindowInfo()
	{
		windowInfo = null;
	}

	internal IntegrationFactory GetViewStateHelper()
	{
		return IntegrationFactory.Create(this);
	}

	/// <summary>
	/// Saves the active window's two selection flags and then forces both to true until
	/// RestoreEditFlags runs.
	/// </summary>
	internal void SaveEditFlags()
	{
		IApplicationWindow @interface = ActiveWorkbookState();
		if (@interface != null)
		{
			savedFirstEditFlag = @interface.GetOutlineSelection();
			savedSecondEditFlag = @interface.GetThickSelection();
			@interface.SetOutlineSelection(true);
			@interface.SetThickSelection(true);
		}
	}

	/// <summary>
	/// If no window was active at save time, this writes back the fields' defaults of false.
	/// </summary>
	internal void RestoreEditFlags()
	{
		IApplicationWindow @interface = ActiveWorkbookState();
		if (@interface != null)
		{
			@interface.SetOutlineSelection(savedFirstEditFlag);
			@interface.SetThickSelection(savedSecondEditFlag);
		}
	}

	/// <summary>
	/// An existing equal entry is moved to the tail, and the oldest entries are dropped past the
	/// cap. For example, with ten ranges A to J, adding K drops A, while re-adding C moves it to
	/// the tail and keeps the count at ten.
	/// </summary>
	internal void RememberRecentRange(IRange A_0)
	{
		AcquireLock();
		try
		{
			for (LinkedListNode<IRange> linkedListNode = recentRanges.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				if (linkedListNode.Value.Equals(A_0))
				{
					recentRanges.Remove(linkedListNode);
					break;
				}
			}
			recentRanges.AddLast(A_0);
			TrimRecentRanges();
		}
		finally
		{
			ReleaseLock5();
		}
	}

	private void ClearRecentRanges()
	{
		while (recentRanges.Count != 0)
		{
			recentRanges.RemoveFirst();
		}
	}

	private void TrimRecentRanges()
	{
		while (recentRanges.Count > MaxRecentRanges)
		{
			recentRanges.RemoveFirst();
		}
	}

	/// <summary>
	/// A_0 adds the history newest first. Each address is absolute A1 and marked external when its
	/// range lies on another sheet. Entries that no longer resolve from the active worksheet are
	/// dropped from the history during the walk. Visible names with a target range follow.
	/// </summary>
	internal List<string> GetValidationAddresses(bool A_0)
	{
		AcquireLock();
		List<string> result;
		try
		{
			List<string> list = new List<string>();
			IWorksheet worksheet = GetCommandManager().ActiveValidator.Worksheet;
			if (worksheet != null)
			{
				if (A_0)
				{
					LinkedListNode<IRange> linkedListNode = recentRanges.Last;
					while (linkedListNode != null)
					{
						IRange value = linkedListNode.Value;
						bool flag = value.Worksheet != worksheet;
						string text = value.GetAddress(true, true, ReferenceStyle.A1, flag, null);
						IRange range = worksheet.EvaluateRange(text);
						if (range != null)
						{
							list.Add(text);
						}
						// Stepping to the previous node before the removal keeps the walk valid.
						linkedListNode = linkedListNode.Previous;
						if (range == null)
						{
							recentRanges.Remove(value);
						}
					}
				}
				INames names = worksheet.Workbook.Names;
				for (int i = 0; i < names.Count; i++)
				{
					IName name = names[i];
					if (name.Visible)
					{
						IRange refersToRange = name.RefersToRange;
						if (refersToRange != null)
						{
							// Names for which IsHiddenName is false are added by full name without
							// a duplicate check. The others are added by short name only when they
							// refer to this sheet, and only once.
							if (!RangeHelper.IsHiddenName(name))
							{
								string name2 = name.Name;
								list.Add(name2);
							}
							else if (RangeHelper.NameRefersToSheet(name, worksheet))
							{
								string text2 = RangeHelper.GetShortName(name);
								if (!list.Contains(text2))
								{
									list.Add(text2);
								}
							}
						}
					}
				}
			}
			result = list;
		}
		finally
		{
			ReleaseLock5();
		}
		return result;
	}

	internal void ValidateInput(string A_0)
	{
		// Speed.Crawl is the scroll speed used for typed input.
		ValidateTarget(A_0, Speed.Crawl);
	}

	/// <summary>
	/// Does nothing when the active validator has no worksheet.
	/// </summary>
	internal void ValidateTarget(string A_0, Speed A_1)
	{
		SelectionState activeValidator = GetCommandManager().ActiveValidator;
		if (activeValidator.HasActiveWorksheet)
		{
			ApplyValidationRange(activeValidator.Worksheet, A_0, A_1);
		}
	}

	/// <summary>
	/// Throws ArgumentException for text that does not resolve. The current selection is saved to
	/// the history before the jump, so the history records where the user came from. The target's
	/// workbook is activated and attached to the host, then scrolled to and sent const_27.
	/// </summary>
	internal void ApplyValidationRange(IWorksheet worksheet, string A_1, Speed A_2)
	{
		AcquireLock();
		try
		{
			SelectionState activeValidator = GetCommandManager().ActiveValidator;
			IRange range = RangeHelper.EvaluateRangeOnSheet(worksheet, A_1);
			if (range == null)
			{
				throw new System.ArgumentException("Invalid range reference or defined name.");
			}
			if (activeValidator.HasSelectionRange)
			{
				RememberRecentRange(activeValidator.SelectionRange);
			}
			IApplicationWindow @interface = ActivateWorkbook(range.Worksheet.Workbook, true);
			if (@interface != null)
			{
				@interface.ScrollTo(range, A_2, true);
				@interface.RaiseEvent(EventKind.const_27);
			}
		}
		finally
		{
			ReleaseLock5();
		}
	}

	/// <summary>
	/// With no dialog service, the answer is Checkbox, which callers such as SaveWorkbook treat as
	/// not accepted.
	/// </summary>
	internal ShapeKind RequestValidation(WorkbookHolder holder)
	{
		if (HasDialogService())
		{
			return GetDialogService().ApplyStyle(holder);
		}
		return ShapeKind.Checkbox;
	}

	/// <summary>
	/// With no dialog service, the answer is Button. CloseWorkbook then closes without saving, and
	/// its confirmation counts as accepted.
	/// </summary>
	internal ShapeKind PromptUser(string A_0, ResolveMode mode)
	{
		if (HasDialogService())
		{
			return GetDialogService().ResolveName(A_0, mode);
		}
		return ShapeKind.Button;
	}

	/// <summary>
	/// Only the exception's message is shown; with no dialog service nothing is shown.
	/// </summary>
	internal void ShowException(System.Exception exception)
	{
		ShowMessage(exception.Message);
	}

	internal void ShowMessage(string A_0)
	{
		if (HasDialogService())
		{
			GetDialogService().Remove(A_0);
		}
	}

	internal void ShowValidationException(DataValidationException exception)
	{
		if (HasDialogService())
		{
			GetDialogService().HandleError(exception);
		}
	}

	/// <summary>
	/// With no dialog service, A_3 is null and the answer is Checkbox.
	/// </summary>
	internal ShapeKind PromptPassword(PasswordRequestHandler handler, string A_1, bool A_2, out string A_3)
	{
		if (HasDialogService())
		{
			return GetDialogService().Invoke(handler, A_1, A_2, out A_3);
		}
		A_3 = null;
		return ShapeKind.Checkbox;
	}

	internal IWindowBounds ShowExplorer(object A_0, string A_1)
	{
		return GetExplorers().CreateNamed(A_0, A_1, true);
	}

	internal IWindowBounds ShowExplorerForType(object A_0, System.Type type)
	{
		return GetExplorers().CreateOfType(A_0, type);
	}

	internal IWindowBounds ShowExplorerWithOptions(object A_0, string A_1, DialogArgs dialogArgs)
	{
		return GetExplorers().CreateNamedWith(A_0, A_1, dialogArgs, true);
	}

	internal IWindowBounds ShowExplorerTypeWithOptions(object A_0, System.Type type, DialogArgs dialogArgs)
	{
		return GetExplorers().CreateOfTypeWith(A_0, type, dialogArgs);
	}

	/// <summary>
	/// The four explorer helpers differ only in the explorer name; each passes fixed true and false
	/// as the last two DialogArgs flags.
	/// </summary>
	internal IWindowBounds ShowChartExplorer(object A_0, object A_1, string A_2, bool A_3, bool A_4)
	{
		DialogArgs args = DialogArgs.Create(A_1, A_2, A_3, A_4, true, false);
		return ShowExplorerWithOptions(A_0, "ChartExplorer", args);
	}

	internal IWindowBounds ShowRangeExplorer(object A_0, object A_1, string A_2, bool A_3, bool A_4)
	{
		DialogArgs args = DialogArgs.Create(A_1, A_2, A_3, A_4, true, false);
		return ShowExplorerWithOptions(A_0, "RangeExplorer", args);
	}

	internal IWindowBounds ShowShapeExplorer(object A_0, object A_1, string A_2, bool A_3, bool A_4)
	{
		DialogArgs args = DialogArgs.Create(A_1, A_2, A_3, A_4, true, false);
		return ShowExplorerWithOptions(A_0, "ShapeExplorer", args);
	}

	internal IWindowBounds ShowWorkbookExplorer(object A_0, object A_1, string A_2, bool A_3, bool A_4)
	{
		DialogArgs args = DialogArgs.Create(A_1, A_2, A_3, A_4, true, false);
		return ShowExplorerWithOptions(A_0, "WorkbookExplorer", args);
	}

	/// <summary>
	/// Null when no dialog service exists.
	/// </summary>
	internal IWorkbookForm GetHostFor(object A_0)
	{
		if (HasDialogService())
		{
			return GetDialogService().Wrap(A_0);
		}
		return null;
	}

	internal IWorkbookForm GetHostForPair(object A_0, object A_1)
	{
		if (HasDialogService())
		{
			return GetDialogService().WrapPair(A_0, A_1);
		}
		return null;
	}

	/// <summary>
	/// Returns true when book is not in the set, since there is nothing to close. In the save
	/// prompts, Checkbox cancels the close, Textbox saves first and closes only if the save
	/// succeeds, and any other answer closes without saving.
	/// </summary>
	internal bool CloseWorkbook(IWorkbook book)
	{
		AcquireLock();
		bool result;
		try
		{
			// Starts as true, so with validation disabled the book goes straight to the close
			// command.
			bool flag = true;
			if (GetWorkbooks().Contains(book))
			{
				if (IsValidationEnabled())
				{
					// In suppressed mode an unmodified book closes without any prompt.
					if (IsSuppressed())
					{
						if (book.IsModified)
						{
							string text = "Do you want to save the changes to " + book.FullName + "?";
							ShapeKind enum48 = PromptUser(text, ResolveMode.Partial);
							ShapeKind enum49 = enum48;
							if (enum49 != ShapeKind.Checkbox)
							{
								if (enum49 == ShapeKind.Textbox)
								{
									flag = SaveWorkbook(book, false, false);
								}
							}
							else
							{
								flag = false;
							}
						}
					}
					else if (book.IsModified)
					{
						string text2 = "This workbook will be permanently removed from the workbook set.\r\nDo you want to save the changes to " + book.FullName + "?";
						ShapeKind enum48 = PromptUser(text2, ResolveMode.Partial);
						ShapeKind enum49 = enum48;
						if (enum49 != ShapeKind.Checkbox)
						{
							if (enum49 == ShapeKind.Textbox)
							{
								flag = SaveWorkbook(book, false, false);
							}
						}
						else
						{
							flag = false;
						}
					}
					else
					{
						// An unmodified book in normal mode needs an explicit Button confirmation.
						flag = (PromptUser("This workbook will be permanently removed from the workbook set.", ResolveMode.Exact) == ShapeKind.Button);
					}
				}
				if (flag)
				{
					// The command manager's result becomes the return value, so a failed close
					// command reports false.
					flag = GetCommandManager().Execute(new WorkbookCommand.CloseWorkbookCommand(book));
				}
			}
			result = flag;
		}
		finally
		{
			ReleaseLock5();
		}
		return result;
	}

	/// <summary>
	/// Executes an AddWorkbookCommand for path A_0 and reports success through A_1. On success with
	/// both a file name and a workbook, the host's menus are refreshed; on failure because the file
	/// is missing, the path is removed from the host's recent files. The command is returned either
	/// way.
	/// </summary>
	internal WorkbookSetCommand.AddWorkbookCommand SaveWorkbookAs(string A_0, out bool A_1)
	{
		WorkbookSetCommand.AddWorkbookCommand @class = new WorkbookSetCommand.AddWorkbookCommand(GetWorkbookSet(), A_0);
		A_1 = GetCommandManager().Execute(@class);
		if (A_1)
		{
			if (@class.HasFileName() && @class.HasWorkbook() && IsHosted())
			{
				GetHost().UpdateMenus();
			}
		}
		else if (@class.IsMissingFile() && IsHosted())
		{
			GetHost().RemoveRecentFile(A_0);
		}
		return @class;
	}

	internal IWorkbook OpenWorkbook(string A_0)
	{
		try
		{
			GetWorkbooks().Open(A_0);
		}
		catch (System.Exception ex)
		{
			// Only the engine's invalid-password message leads to a prompt; any other exception is
			// thrown again.
			if (string.Equals(ex.Message, GetCalculationSettings().InvalidPasswordMessage))
			{
				this.pendingOpenPath = A_0;
				string text;
				// GetFileName can throw on a malformed path; a failure or an empty result falls
				// back to a generic label, while "reports\q1.xlsx" yields "'q1.xlsx'".
				try
				{
					text = Path.GetFileName(A_0);
				}
				catch
				{
					text = null;
				}
				if (string.IsNullOrEmpty(text))
				{
					text = "protected workbook";
				}
				else
				{
					text = "'" + text + "'";
				}
				string text2;
				// Any answer other than Button returns null; Button continues to the lookup below.
				if (PromptPassword(new PasswordRequestHandler(OpenWithPassword), "&Password to open " + text + ":", false, out text2) != ShapeKind.Button)
				{
					return null;
				}
			}
			else
			{
				throw ex;
			}
		}
		// Returns whichever workbook is last in the collection after the open.
		return this.GetWorkbooks()[this.GetWorkbooks().Count - 1];
	}

	/// <summary>
	/// Retries the remembered path with the entered password; any failure is reported back through
	/// e.Cancel.
	/// </summary>
	private void OpenWithPassword(object sender, PasswordEventArgs e)
	{
		try
		{
			GetWorkbooks().Open(pendingOpenPath, e.ReadPassword());
		}
		catch (System.Exception)
		{
			e.Cancel = true;
		}
	}

	/// <summary>
	/// A protected book with save-as not allowed is saved directly in Excel8 format. Every other
	/// case goes through the dialog service and succeeds only on Button, so with no dialog service
	/// it returns false.
	/// </summary>
	internal bool SaveWorkbook(IWorkbook workbook, bool allowSaveAs, bool showMsgsIfReadOnly)
	{
		if (!allowSaveAs && RangeHelper.IsWorkbookProtected(workbook))
		{
			return GetCommandManager().Execute(new WorkbookCommand.SaveWorkbookCommand(workbook, FileFormat.Excel8, null, false));
		}
		WorkbookHolder @class = new WorkbookHolder();
		@class.WriteWorkbook(workbook);
		@class.WriteChanged(showMsgsIfReadOnly);
		return RequestValidation(@class) == ShapeKind.Button;
	}

	/// <summary>
	/// The same as SaveWorkbook, but it holds the set's lock for the whole call.
	/// </summary>
	internal bool SaveWorkbookLocked(IWorkbook workbook, bool allowSaveAs, bool showMsgsIfReadOnly)
	{
		AcquireLock();
		try
		{
			return SaveWorkbook(workbook, allowSaveAs, showMsgsIfReadOnly);
		}
		finally
		{
			ReleaseLock5();
		}
	}
}
