/*
 * Coordinates in-place editing for a workbook host by holding at most one EditSession at a time,
 * either a shape editor or a cell editor, chosen in BeginEditSession from the current selection.
 * Most query accessors return null, LineStyle3.None or false whenever HasActiveSession is false,
 * so callers can probe without checking first. Commits, input queries and host events are routed
 * to the session and end it through EndSession, which closes it and clears the field. The
 * beginning, isEnabled and querying flags block re-entrant starts, commits and queries while one
 * is in progress.
 */
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal class CellEditController
{
    private WorkbookSetContext host;
    private EditSession session;
    /// <summary>
    /// Set only while BeginEditSession runs, so a nested call made during Begin starts nothing and
    /// just reports whether a session is active.
    /// </summary>
    private bool beginning;
    /// <summary>
    /// True only around RunSessionQuery's call to ProcessInput; a nested query made then returns
    /// Direction.Up instead of processing input again.
    /// </summary>
    private bool querying;
    /// <summary>
    /// Re-entrancy guard for CommitWithOptions; the IsEnabled accessors read and write
    /// editingAllowed, not this field.
    /// </summary>
    private bool isEnabled;
    private bool editingAllowed;
    private bool selectionLocked;
    private bool suspended;
    [SpecialName]
    internal IApplicationWindow CurrentCell()
    {
        return host.ActiveWorkbookState();
    }

    [SpecialName]
    internal bool IsEditActive()
    {
        return HasActiveSession();
    }

    [SpecialName]
    internal bool IsSessionOpen()
    {
        return HasActiveSession();
    }

    [SpecialName]
    internal bool IsSessionLive()
    {
        return HasActiveSession();
    }

    [SpecialName]
    internal bool IsCellEditable()
    {
        return HasActiveSession() && this.Session().IsStyleSet();
    }

    [SpecialName]
    internal IFont EditFont()
    {
        return this.Session().GetStyleFont();
    }

    [SpecialName]
    internal EditSession Session()
    {
        if (!HasActiveSession())
        {
            return null;
        }
        return session;
    }

    [SpecialName]
    internal EditSession.EditSessionState SessionData()
    {
        if (!HasActiveSession())
        {
            return null;
        }
        return session.GetSession();
    }

    [SpecialName]
    internal IPageSource SelectionSource()
    {
        return host.GetFormulaView();
    }

    [SpecialName]
    internal ISheet ActiveSheet()
    {
        if (!HasActiveSession())
        {
            return null;
        }
        return session.GetSheet();
    }

    [SpecialName]
    internal LineStyle3 EditState()
    {
        if (!HasActiveSession())
        {
            return LineStyle3.None;
        }
        return session.GetMode();
    }

    [SpecialName]
    internal IWorkbook ActiveWorkbook()
    {
        if (!HasActiveSession())
        {
            return null;
        }
        return session.GetWorkbook();
    }

    [SpecialName]
    internal IApplicationWindow SessionCell()
    {
        if (!HasActiveSession())
        {
            return null;
        }
        return session.GetHostView();
    }

    [SpecialName]
    internal ActiveSheetInfo SessionDocument()
    {
        if (!HasActiveSession())
        {
            return null;
        }
        return session.GetSessionTarget();
    }

    [SpecialName]
    internal bool HasSelection()
    {
        return host.HasFormulaView();
    }

    [SpecialName]
    internal bool IsQueryRunning()
    {
        return querying;
    }

    [SpecialName]
    internal bool HasActiveSession()
    {
        // A session object left in the field after its state has gone counts as inactive, so every
        // guarded member treats it the same as null.
        return session != null && session.HasState();
    }

    [SpecialName]
    internal bool IsEditingValue()
    {
        // True only for the Solid and Dashed modes; with no session EditState returns None, so the
        // result is false.
        LineStyle3 state = EditState();
        if (state != LineStyle3.Solid)
        {
            if (state != LineStyle3.Dashed)
            {
                return false;
            }
        }
        return true;
    }

    [SpecialName]
    internal bool IsSessionCommitting()
    {
        return HasActiveSession() && session.IsPointMode();
    }

    [SpecialName]
    internal bool IsEnabled()
    {
        return editingAllowed;
    }

    [SpecialName]
    internal void IsEnabled(bool value)
    {
        editingAllowed = value;
    }

    [SpecialName]
    internal bool IsSelectionLocked()
    {
        return selectionLocked;
    }

    [SpecialName]
    internal void IsSelectionLocked(bool value)
    {
        selectionLocked = value;
    }

    [SpecialName]
    internal bool IsSuspended()
    {
        return suspended;
    }

    [SpecialName]
    internal void IsSuspended(bool value)
    {
        suspended = value;
    }

    [SpecialName]
    internal CalculationSettings ViewOptions()
    {
        return host.GetCalculationSettings();
    }

    [SpecialName]
    internal bool CanCommit()
    {
        return HasActiveSession() && session.IsPointing();
    }

    [SpecialName]
    internal WorkbookSetContext Host()
    {
        return host;
    }

    internal CellEditController(WorkbookSetContext context)
    {
        host = context;
        // Editing starts out allowed; this field is what the IsEnabled accessors expose.
        editingAllowed = true;
    }

    internal bool BeginEdit(DataType dataType)
    {
        return BeginEditSession(dataType, EditMode.Edit, EditOptions.None, null);
    }

    /// <summary>
    /// Starts a session only when none is active and no start is already in progress; otherwise it
    /// skips to the final check, so a call while a session exists returns true. A single selected
    /// shape accepted by CanShowPopup gets a ShapeEditor, any other sheet context gets a
    /// CellEditor, and the field is set only when that editor's Begin returns true.
    /// </summary>
    internal bool BeginEditSession(DataType dataType, EditMode mode, EditOptions options, string initialText)
    {
        if (!HasActiveSession() && !beginning)
        {
            beginning = true;
            try
            {
                if (HasSelection())
                {
                    // With const_3 set, starting is refused while the current window's default
                    // input handler is tracking; the finally block still clears beginning on this
                    // early return.
                    if ((options & EditOptions.const_3) != 0 && CurrentCell().GetDefaultInputHandler().IsTracking())
                    {
                        return false;
                    }
                    SheetContext sheetContext;
                    if ((sheetContext = CurrentCell().GetSheetContext()) != null)
                    {
                        if (sheetContext.HasShapeSelection())
                        {
                            ShapeEditorBase shapeSelection = sheetContext.SheetView();
                            // A shape selection with more than one shape, or one that CanShowPopup
                            // rejects, falls through without starting a session and without an
                            // error message.
                            if (shapeSelection.ShapeRange().Count == 1 && ShapeHelpers2.CanShowPopup(shapeSelection.ShapeRange()[0]))
                            {
                                ShapeEditor shapeEditor = this.SelectionSource().Header();
                                if (shapeEditor != null)
                                {
                                    ShapeEditor.ShapeEditContext editContext = new ShapeEditor.ShapeEditContext(shapeEditor, sheetContext.GetSheetInfo(), shapeSelection, dataType, mode, initialText);
                                    if (shapeEditor.Begin(editContext))
                                    {
                                        session = shapeEditor;
                                    }
                                }
                            }
                        }
                        else
                        {
                            CellEditor cellEditor = SelectionSource().Pages();
                            if (cellEditor != null)
                            {
                                CellEditor.RangeEditor rangeEditor = new CellEditor.RangeEditor(cellEditor, sheetContext, dataType, mode, initialText);
                                if (cellEditor.Begin(rangeEditor))
                                {
                                    session = cellEditor;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The error message is shown only when there is no selection view or no
                        // sheet context; a Begin that returns false is silent.
                        ShowEditError("Unable to edit the current selection.");
                    }
                }
                else
                {
                    ShowEditError("Unable to edit the current selection.");
                }
            }
            finally
            {
                beginning = false;
            }
        }
        return HasActiveSession();
    }

    internal bool Commit()
    {
        return CommitWithOptions(EditOptions.None);
    }

    internal bool CommitPending()
    {
        return CommitWithOptions(EditOptions.Force);
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so a forced commit is attempted only when window is the
    /// session's host view.
    /// </summary>
    internal bool IsCommitPendingFor(IApplicationWindow window)
    {
        return window == this.SessionCell() && CommitPending();
    }

    /// <summary>
    /// Asks the session to finish and ends it only when Finish returns true; a false result leaves
    /// the session open and the method returns false. A call made while a commit is already running
    /// skips Finish and returns true because isEnabled is still set, and with no session the result
    /// is also true.
    /// </summary>
    internal bool CommitWithOptions(EditOptions options)
    {
        if (HasActiveSession() && !isEnabled)
        {
            isEnabled = true;
            try
            {
                if (session.Finish(options))
                {
                    EndSession();
                }
            }
            finally
            {
                isEnabled = false;
            }
        }
        return !HasActiveSession() || isEnabled;
    }

    internal void FinishSession()
    {
        if (HasActiveSession())
        {
            session.Confirm();
        }
    }

    internal void SetSessionFlag(bool value)
    {
        if (HasActiveSession())
        {
            session.UpdateControl(value);
        }
    }

    internal void ShowEditError(string message)
    {
        host.ShowMessage(message);
    }

    /// <summary>
    /// Returns false only for Down or Right; with no session or during another query
    /// RunSessionQuery returns Up, which gives true.
    /// </summary>
    internal bool CanEnterEdit()
    {
        Direction result = RunSessionQuery(Axis.X, EditOptions.None);
        if (result != Direction.Down)
        {
            if (result != Direction.Right)
            {
                return true;
            }
        }
        return false;
    }

    internal bool CanNavigateAway()
    {
        // Same as CanEnterEdit, but const_1 lets the session answer Center through TryPointing
        // without processing input, which also gives true.
        Direction result = RunSessionQuery(Axis.X, EditOptions.const_1);
        if (result != Direction.Down)
        {
            if (result != Direction.Right)
            {
                return true;
            }
        }
        return false;
    }

    internal bool RequestSessionClose()
    {
        // Forces the query and ignores its result, so the method returns true whatever happens to
        // the session.
        this.RunSessionQuery(Axis.X, EditOptions.Force);
        return true;
    }

    internal bool IsCloseRequestedFor(IApplicationWindow window)
    {
        // Only a window matching the session's host view triggers the close request.
        return window == this.SessionCell() && RequestSessionClose();
    }

    /// <summary>
    /// Passes axis and options to ProcessInput and ends the session for every result except Right,
    /// so Right is the only answer that keeps editing open. Center comes back without processing
    /// input when const_1 is set and TryPointing succeeds; Up means there was no session or a query
    /// was already running.
    /// </summary>
    internal Direction RunSessionQuery(Axis axis, EditOptions options)
    {
        if (HasActiveSession() && !querying)
        {
            if ((options & EditOptions.const_1) != 0 && session.TryPointing())
            {
                return Direction.Center;
            }
            querying = true;
            Direction result;
            try
            {
                Direction direction = session.ProcessInput(axis, options);
                if (direction != Direction.Right)
                {
                    EndSession();
                }
                result = direction;
            }
            finally
            {
                querying = false;
            }
            return result;
        }
        return Direction.Up;
    }

    internal bool IsSession(EditSession candidate)
    {
        return session == candidate;
    }

    /// <summary>
    /// These three call the session field directly, so they require a session to be set.
    /// </summary>
    internal void StepSessionForward()
    {
        session.CutSelection();
    }

    internal void StepSessionBackward()
    {
        session.CopySelection();
    }

    internal void StepSessionUp()
    {
        this.session.PasteSelection();
    }

    internal void RefreshHost()
    {
        host.AcquireLock();
    }

    /// <summary>
    /// This and the following forwards drop events when no session is active.
    /// </summary>
    internal void AddKeyHandler(object sender, OptionsState state)
    {
        if (HasActiveSession())
        {
            session.HandleEvent1(sender, state);
        }
    }

    internal void AddMouseHandler(object sender, TextState state)
    {
        if (HasActiveSession())
        {
            session.HandleEvent2(sender, state);
        }
    }

    internal void AddKeyUpHandler(object sender, OptionsState state)
    {
        if (HasActiveSession())
        {
            session.HandleEvent3(sender, state);
        }
    }

    internal void AddFocusHandler(object sender, SlotLayout layout)
    {
        if (HasActiveSession())
        {
            session.HandleEvent4(sender, layout);
        }
    }

    internal void AddSnapshotHandler(object sender, EditSnapshot snapshot)
    {
        if (HasActiveSession())
        {
            session.ApplyChange(sender, snapshot);
        }
    }

    internal void RefreshHostView()
    {
        host.ReleaseLock5();
    }

    /// <summary>
    /// WorkbookChanged forces a commit only when its edit operation is zero; const_11 always forces
    /// one; other kinds are ignored.
    /// </summary>
    internal void OnHostEvent(object sender, HostEventArgs e)
    {
        EventKind kind = e.GetKind();
        switch (kind)
        {
        case EventKind.WorkbookChanged:
        {
            EditOperation operation = e.GetEditOperation();
            if (operation != 0)
            {
                return;
            }
            this.CommitPending();
            return;
        }
        case EventKind.const_11:
            CommitPending();
            return;
        }
    }

    /// <summary>
    /// Closes the session and drops the reference even when HasState is already false, unlike the
    /// members guarded by HasActiveSession.
    /// </summary>
    private void EndSession()
    {
        if (session != null)
        {
            session.Close();
            session = null;
        }
    }
}
