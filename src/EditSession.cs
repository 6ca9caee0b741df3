/*
 * An abstract cell editor that the owning CellEditController drives, paired with a nested
 * per-session state object. SetSession attaches an EditSessionState built over an ActiveSheetInfo,
 * through which the state reaches the sheet, workbook, host window and view controller. End
 * releases the session: it focuses the host view when the owner is enabled, detaches the state and
 * clears it, so HasSession stays false until the next SetSession. The state turns text into an
 * EditSnapshot through SetText, while subclasses supply colors, format, format runs and the Begin,
 * Finish and ProcessInput behavior. The editor's own editMode starts at Ready, while a new state
 * starts at Enter with mode Normal.
 */
using SpreadsheetGear;

internal abstract class EditSession
{

	#region Class EditSessionState

	/// <summary>
	/// Per-session data: the owning editor, the ActiveSheetInfo being edited, the current snapshot,
	/// an EditMode, a DataType mode and a formula flag. Subclasses supply colors, format,
	/// editability and format runs.
	/// </summary>
	internal abstract class EditSessionState
	{
		#region Variables

		private EditSession _editBox;
		private ActiveSheetInfo _workbookWindow;
		private EditSnapshot _textEditor;
		private EditMode _state;
		private DataType _expandControl;
		private bool _focusEditControlAfterFilteredListBox;

		#endregion

		#region Constructor

		/// <summary>
		/// A null windowSupport makes the state detached from the start. Every getter that goes
		/// through GetBook (sheet, workbook, host, selection, settings) needs a non-null
		/// ActiveSheetInfo, because it calls straight into it.
		/// </summary>
		internal EditSessionState(EditSession owner, ActiveSheetInfo windowSupport)
		{
			_editBox = owner;
			_workbookWindow = windowSupport;
			SetState(EditMode.Enter);
			SetMode(DataType.Normal);
		}

		#endregion

		#region Public Properties

		[System.Runtime.CompilerServices.SpecialName]
		internal EditMode GetState()
		{
			return _state;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetState(EditMode state)
		{
			_state = state;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal DataType GetMode()
		{
			return _expandControl;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetMode(DataType mode)
		{
			_expandControl = mode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal EditSession GetEditor()
		{
			return _editBox;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal CellEditController GetOwner()
		{
			// Reaches the controller through the editor rather than storing it, so it always
			// matches the editor's owner.
			return GetEditor().GetOwner();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal EditSnapshot GetChange()
		{
			return _textEditor;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string GetChangeText()
		{
			// Needs SetText or SetChange to have run first, because until then the snapshot field
			// is null.
			return GetChange().get_Content();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsDetached()
		{
			// True after Detach has cleared the ActiveSheetInfo, or when the state was built with
			// null.
			return _workbookWindow == null;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsFormula()
		{
			return _focusEditControlAfterFilteredListBox;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetFormula(bool pending)
		{
			_focusEditControlAfterFilteredListBox = pending;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool SupportsText()
		{
			// Tests the Inline bit of the editor's LoadStage capability flags. SupportsFormulas
			// does the same with the Formula bit.
			return (GetEditor().GetCapabilities() & LoadStage.Inline) != 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ISheet GetSheet()
		{
			return GetBook().GetSheet();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ViewControllerBase GetSelection()
		{
			return GetHost().GetViewController();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool SupportsFormulas()
		{
			return (GetEditor().GetCapabilities() & LoadStage.Formula) != 0;
		}


		[System.Runtime.CompilerServices.SpecialName]
		internal WorkbookSetContext GetBookSettings()
		{
			return GetHost().GetWorkbookSetContext();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal IWorkbook GetWorkbook()
		{
			return GetBook().GetWorkbook();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal IApplicationWindow GetHost()
		{
			return GetBook().GetWindow();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ActiveSheetInfo GetBook()
		{
			return _workbookWindow;
		}

		#endregion

		/// <summary>
		/// Does nothing when detached or when the window's IsDetached is true. Otherwise the host
		/// always gets Invalidate(true), and the pending view is applied only when apply is set.
		/// </summary>
		internal void ApplyPending(bool apply)
		{
			if (!IsDetached() && !GetBook().IsDetached())
			{
				GetHost().Invalidate(true);
				if (apply)
				{
					GetBook().Activate(false);

					GetSelection().ApplyPendingView();
				}
			}
		}

		internal virtual void Detach()
		{
			// Only the ActiveSheetInfo reference is dropped; the snapshot, mode and flags keep
			// their values.
			_workbookWindow = null;
		}

		/// <summary>
		/// Builds a fresh snapshot each call. Line ends are normalized to CRLF only for
		/// Inline-capable editors. Format runs come from the subclass only for Formula-capable
		/// editors and text longer than one character. For example, "=A1" on a formula editor asks
		/// GetRuns, while "5" always gets the single default run. The finished snapshot gets caret
		/// offset -1 and is installed through SetChange.
		/// </summary>
		internal virtual void SetText(string text)
		{
			if (SupportsText() && text != null)
				text = TextAndByteHelpers.NormalizeToCrLf(text);
			CharBuffer formulaOrString = new CharBuffer(text);
			CharBuffer.TextRun[] structArray = null;
			if (SupportsFormulas() &&
				text != null &&
				text.Length > 1)
				GetRuns(out structArray);
			// Covers both cases: GetRuns was not called, or it left the array null. One run
			// starting at offset 0 with the subclass's format then spans the whole text.
			if (structArray == null)
			{
				structArray = new CharBuffer.TextRun[1];
				structArray[0] = new CharBuffer.TextRun(0, GetFormat());
			}
			EditSnapshot inner = new EditSnapshot();
			inner.Initialize();
			inner.LoadRuns(ref formulaOrString, structArray, GetFormat());
			inner.SetCaretOffset(-1);
			SetChange(inner);
		}


		/// <summary>
		/// Stores the snapshot and binds it to this state's editor through Session. A null snapshot
		/// fails on that call.
		/// </summary>
		internal virtual void SetChange(EditSnapshot editBox)
		{
			_textEditor = editBox;
			_textEditor.Session(_editBox);
		}

		internal void Flush()
		{
			// Flush takes the lock on the WorkbookSetContext reached through the host window, and
			// Discard releases it through the same context.
			GetBookSettings().AcquireLock();
		}

		internal void Discard()
		{
			GetBookSettings().ReleaseLock5();
		}

		internal void ReportChange()
		{
			GetHost().RaiseEvent(EventKind.const_23);
		}

		#region InheritorGet

		/// <summary>
		/// Abstract accessors that subclasses implement to give the edit its fill, line and font
		/// colors, its cell format and whether it may be edited.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal abstract SpreadsheetGear.Color GetFillColor();

		[System.Runtime.CompilerServices.SpecialName]
		internal abstract SpreadsheetGear.Color GetLineColor();

		[System.Runtime.CompilerServices.SpecialName]
		internal abstract SpreadsheetGear.Color GetFontColor();

		[System.Runtime.CompilerServices.SpecialName]
		internal abstract CellFormat GetFormat();

		[System.Runtime.CompilerServices.SpecialName]
		internal abstract bool IsEditable();

		#endregion

		#region InheritorSet

		/// <summary>
		/// Called only by SetText, for Formula-capable editors and text of two or more characters.
		/// Leaving runs null makes SetText fall back to the single default run.
		/// </summary>
		internal abstract void GetRuns(out CharBuffer.TextRun[] runs);

		#endregion

	}

	#endregion

	#region Variables

	/// <summary>
	/// The controller is fixed at construction. The state field is null outside a session and is
	/// set only by SetSession and cleared by End.
	/// </summary>
	private CellEditController _workbookGui;
	private EditSession.EditSessionState _editorHostContext;

	/// <summary>
	/// Starts at Ready and is written directly by subclasses. HasState is true for any other value,
	/// and IsTransitioning covers both Enter and Edit.
	/// </summary>
	protected EditMode editMode;

	#endregion

	#region Constructor

	internal EditSession(CellEditController workbookGui)
	{
		_workbookGui = workbookGui;
		editMode = EditMode.Ready;
	}

	#endregion

	#region Private Properties

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract ITextEditor GetStyle();

	[System.Runtime.CompilerServices.SpecialName]
	internal IApplicationWindow GetHost()
	{
		// Comes from the owner's current cell. GetHostView instead goes through the session state
		// and returns null when no session is attached.
		return GetOwner().CurrentCell();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Commands.CommandManager GetCommandManager()
	{
		return GetBookView().GetCommandManager();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsStyleSet()
	{
		return GetStyle().IsFontSet();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IFont GetStyleFont()
	{
		return GetStyle().GetFont();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal EditSessionState GetSession()
	{
		return _editorHostContext;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellEditController GetOwner()
	{
		return _workbookGui;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string GetSessionText()
	{
		return GetSession().GetChangeText();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string GetSessionValue()
	{
		return GetSession().GetChange().get_Title();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.ISheet GetSheet()
	{
		// The session-dependent getters (sheet, workbook, host view, target) return null when no
		// session is attached instead of failing.
		if (!HasSession())
			return null;
		return GetSession().GetSheet();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.IWorkbook GetWorkbook()
	{
		if (!HasSession())
			return null;
		return GetSession().GetWorkbook();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IApplicationWindow GetHostView()
	{
		if (!HasSession())
			return null;
		return GetSession().GetHost();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal ActiveSheetInfo GetSessionTarget()
	{
		if (!HasSession())
			return null;
		return GetSession().GetBook();
	}
	/// <summary>
	/// IsEditing and GetEditSource both go through the owner's WorkbookSetContext. IsSourceOf
	/// checks IsEditing first, so the chart window is read only when HasChartWindow is true.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal IEditSession GetEditSource()
	{
		return GetBookView().GetChartWindow();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasSession()
	{
		return GetSession() != null;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEditing()
	{
		return GetBookView().HasChartWindow();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasState()
	{
		return editMode != EditMode.Ready;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEnterMode()
	{
		return editMode == EditMode.Enter;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEditMode()
	{
		return editMode == EditMode.Edit;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsTransitioning()
	{
		return IsEnterMode() || IsEditMode();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsPointMode()
	{
		return editMode == EditMode.Point;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsRecalculating()
	{
		return GetOwner().IsSelectionLocked();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsSameSheet()
	{
		// Compares references and needs an attached session, since GetHostView returns null
		// without one.
		return GetHostView().GetActiveSheetInfo() == GetSessionTarget();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal CalculationSettings GetSettings()
	{
		return GetOwner().ViewOptions();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal WorkbookSetContext GetBookView()
	{
		return GetOwner().Host();
	}

	#endregion

	internal void Confirm()
	{
		// Confirm tolerates a null text editor. The cut, copy and paste helpers call GetStyle
		// without that check.
		if (GetStyle() != null)
			GetStyle().Focus();
	}

	internal void CutSelection()
	{
		GetStyle().Cut();
	}

	internal void CopySelection()
	{
		GetStyle().Copy();
	}

	internal void PasteSelection()
	{
		GetStyle().Paste();
	}

	internal void LockHost()
	{
		GetOwner().RefreshHost();
	}

	internal bool IsSourceOf(object source)
	{
		// Uses reference equality with the edit source's value and short-circuits to false when
		// IsEditing is false.
		return IsEditing() && source == GetEditSource().GetValue();
	}

	#region InheritorGet

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract LineStyle3 GetMode();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract LoadStage GetCapabilities();

	[System.Runtime.CompilerServices.SpecialName]
	internal virtual bool IsPointing()
	{
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal virtual bool TryPointing()
	{
		return false;
	}

	#endregion

	#region InheritorSet

	internal abstract bool Begin(EditSessionState state);

	internal abstract bool Finish(EditOptions options);

	internal abstract void UpdateControl(bool relayout);

	/// <summary>
	/// Replaces the state without detaching the one it held before; End is the only path here that
	/// detaches.
	/// </summary>
	internal virtual void SetSession(EditSessionState editorHostContext)
	{
		_editorHostContext = editorHostContext;
	}

	/// <summary>
	/// Needs an attached, not yet detached session. GetHostView goes through its ActiveSheetInfo
	/// when the owner is enabled, and the state is used directly before the field is cleared.
	/// </summary>
	internal virtual void End()
	{
		if (GetOwner().IsEnabled())
			GetHostView().Focus();
		_editorHostContext.Detach();
		_editorHostContext = null;
	}

	internal virtual void Close()
	{
	}

	internal abstract Direction ProcessInput(Axis axis, EditOptions options);

	internal virtual void ResetControl()
	{
	}

	/// <summary>
	/// The default reports no pending change. The HandleEvent hooks below likewise do nothing
	/// unless overridden.
	/// </summary>
	internal virtual EditSnapshot GetPendingChange()
	{
		return null;
	}

	internal virtual void HandleEvent1(object sender, OptionsState state)
	{
	}

	internal virtual void HandleEvent2(object sender, TextState state)
	{
	}

	internal virtual void HandleEvent3(object sender, OptionsState state)
	{
	}


	internal virtual void HandleEvent4(object sender, SlotLayout layout)
	{
	}

	internal abstract void ApplyChange(object sender, EditSnapshot snapshot);
	#endregion

	internal void UnlockHost()
	{
		GetOwner().RefreshHostView();
	}

	internal virtual void Show()
	{
	}
}
