using System;
using System.Windows.Forms;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// The formula bar: the name box, with the address of the active cell, and the formula text box,
	/// with its formula. Placed among the controls around a WorkbookView, it is found by the view
	/// and attached to the view's workbook set, shows the active cell of the set's active view, and
	/// edits that cell through the set's cell edit controller: a click or a key in the text box
	/// begins the edit, and the keys, text changes and clicks of the box go to the edit session.
	/// </summary>
	public class FormulaBar : Control, IEditSession
	{
		private readonly FormulaComboBox nameBox;

		private readonly FormulaTextBox formulaTextBox;

		private WorkbookSetContext uiManager;

		/// <summary>
		/// True while the bar writes its own boxes, so the text change is not taken as typing.
		/// </summary>
		private bool refreshing;

		public FormulaBar()
		{
			nameBox = new FormulaComboBox(this);
			nameBox.Dock = DockStyle.Left;
			nameBox.Width = 120;
			// Neither box takes the focus on Tab; the sheet keeps it until the user clicks a box.
			nameBox.TabStop = false;
			formulaTextBox = new FormulaTextBox(this);
			formulaTextBox.Dock = DockStyle.Fill;
			formulaTextBox.TabStop = false;
			// The text box is added first so that it fills what the name box leaves.
			Controls.Add(formulaTextBox);
			Controls.Add(nameBox);
			Height = Math.Max(nameBox.Height, formulaTextBox.Height);
		}

		internal bool HasUIManager
		{
			get { return uiManager != null; }
		}

		internal WorkbookSetContext UIManager
		{
			get { return uiManager; }
		}

		/// <summary>
		/// Whether a cell or shape of the workbook set is being edited.
		/// </summary>
		internal bool IsEditing
		{
			get { return HasUIManager && uiManager.GetNotifier().HasActiveSession(); }
		}

		/// <summary>
		/// While the text box has the focus, the edit session types into it instead of the in-cell
		/// box.
		/// </summary>
		internal void HandleGotFocus()
		{
			if (HasUIManager)
			{
				uiManager.GetNotifier().IsSelectionLocked(true);
			}
		}

		internal void HandleLostFocus()
		{
			if (HasUIManager)
			{
				uiManager.GetNotifier().IsSelectionLocked(false);
			}
		}

		/// <summary>
		/// The boxes' input reaches the workbook set with the set locked, as the view's input does.
		/// </summary>
		private void RunLocked(MethodInvoker action)
		{
			if (!HasUIManager)
			{
				return;
			}
			uiManager.AcquireLock();
			try
			{
				action();
			}
			finally
			{
				uiManager.ReleaseLock5();
			}
		}

		internal void HandleKeyDown(object sender, OptionsState e, bool nameBoxKey)
		{
			RunLocked(delegate { HandleKeyDownLocked(sender, e, nameBoxKey); });
		}

		internal void HandleKeyPress(object sender, TextState e)
		{
			RunLocked(delegate { HandleKeyPressLocked(sender, e); });
		}

		internal void HandleKeyUp(object sender, OptionsState e, bool nameBoxKey)
		{
			RunLocked(delegate { HandleKeyUpLocked(sender, e, nameBoxKey); });
		}

		internal void HandleMouseDown(object sender, SlotLayout e)
		{
			RunLocked(delegate { HandleMouseDownLocked(sender, e); });
		}

		internal void HandleTextChanged(object sender)
		{
			RunLocked(delegate { HandleTextChangedLocked(sender); });
		}

		/// <summary>
		/// In the name box, Enter goes to the typed address and Escape or Tab returns to the sheet.
		/// In the text box the key goes to the edit session, which commits on Enter and Tab and
		/// cancels on Escape; once the edit has ended the sheet takes the focus back. Delete begins
		/// an edit, as typing does.
		/// </summary>
		private void HandleKeyDownLocked(object sender, OptionsState e, bool nameBoxKey)
		{
			if (!HasUIManager)
			{
				return;
			}
			Key key = e.ReadMode();
			if (nameBoxKey)
			{
				if (key == Key.Enter)
				{
					Goto(e, nameBox.Text);
					MarkHandled(e);
				}
				else if (key == Key.Escape || key == Key.Tab)
				{
					ReturnToSheet();
					MarkHandled(e);
				}
				return;
			}
			if (!IsEditing)
			{
				if (key == Key.Enter || key == Key.Escape || key == Key.Tab)
				{
					ReturnToSheet();
					MarkHandled(e);
					return;
				}
				if (key != Key.Delete)
				{
					return;
				}
				if (!BeginEdit())
				{
					MarkHandled(e);
					return;
				}
			}
			uiManager.GetNotifier().AddKeyHandler(sender, e);
			if (!IsEditing)
			{
				ReturnToSheet();
			}
		}

		/// <summary>
		/// A typed character begins an edit when none is active; where the cell cannot be edited the
		/// character is dropped.
		/// </summary>
		private void HandleKeyPressLocked(object sender, TextState e)
		{
			if (!HasUIManager)
			{
				return;
			}
			if (!IsEditing && !BeginEdit())
			{
				e.WriteActive(true);
				return;
			}
			uiManager.GetNotifier().AddMouseHandler(sender, e);
		}

		private void HandleKeyUpLocked(object sender, OptionsState e, bool nameBoxKey)
		{
			if (!nameBoxKey && IsEditing)
			{
				uiManager.GetNotifier().AddKeyUpHandler(sender, e);
			}
		}

		/// <summary>
		/// A click in the text box begins an edit of the active cell, or is passed to the edit that
		/// is active.
		/// </summary>
		private void HandleMouseDownLocked(object sender, SlotLayout e)
		{
			if (!HasUIManager)
			{
				return;
			}
			if (IsEditing)
			{
				uiManager.GetNotifier().AddFocusHandler(sender, e);
			}
			else
			{
				BeginEdit();
			}
		}

		/// <summary>
		/// The typed text goes to the edit session, which shows it in the cell too.
		/// </summary>
		private void HandleTextChangedLocked(object sender)
		{
			if (refreshing || !IsEditing)
			{
				return;
			}
			CellEditController controller = uiManager.GetNotifier();
			EditSnapshot snapshot = controller.SessionData().GetChange().CreateNamed(formulaTextBox.GetEditorText(), false);
			controller.AddSnapshotHandler(sender, snapshot);
		}

		/// <summary>
		/// Selects the range or defined name in the active view. With Shift the selection is extended
		/// to it, with Ctrl it is added as another area. An address that does not resolve is
		/// reported and the name box shows the active cell again.
		/// </summary>
		internal void Goto(OptionsState e, string text)
		{
			// A selection change of the name box that the bar's own refresh caused is no request.
			if (!HasUIManager || refreshing)
			{
				return;
			}
			Speed speed = Speed.Crawl;
			if (e.ReadExtended())
			{
				speed = Speed.Normal;
			}
			else if (e.ReadSecondary())
			{
				speed = Speed.Slow;
			}
			try
			{
				uiManager.ValidateTarget(text, speed);
			}
			catch (Exception ex)
			{
				uiManager.ShowException(ex);
			}
			ReturnToSheet();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && HasUIManager)
			{
				((IEditSession)this).SetWorkbookSetContext(null);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Begins an edit of the active cell (or shape) in Edit mode. The in-cell editor takes the
		/// focus when it shows, so the text box takes it back, and the caret stays where the user put
		/// it, although the session loads the text with the caret at the end.
		/// </summary>
		private bool BeginEdit()
		{
			if (uiManager.ActiveWorkbookState() == null)
			{
				return false;
			}
			int start = formulaTextBox.SelectionStart;
			int length = formulaTextBox.SelectionLength;
			if (!uiManager.GetNotifier().BeginEdit(DataType.Normal))
			{
				return false;
			}
			formulaTextBox.Focus();
			formulaTextBox.Select(start, length);
			return true;
		}

		private void ReturnToSheet()
		{
			RefreshBar();
			uiManager.RefreshHostView();
		}

		private static void MarkHandled(OptionsState e)
		{
			e.WriteTertiary(true);
			e.WriteAdvanced(true);
		}

		/// <summary>
		/// Shows the address and the formula of the active cell of the set's active view; empty
		/// boxes when there is no view or no active cell (a chart sheet). Addresses follow the
		/// set's reference style, absolute in R1C1.
		/// </summary>
		private void RefreshBar()
		{
			string address = string.Empty;
			string formula = string.Empty;
			if (HasUIManager)
			{
				uiManager.AcquireLock();
				try
				{
					IApplicationWindow window = uiManager.ActiveWorkbookState();
					IRange cell = (window == null) ? null : window.ActiveCell;
					if (cell != null)
					{
						ReferenceStyle style = cell.WorkbookSet.ReferenceStyle;
						bool absolute = style == ReferenceStyle.R1C1;
						address = cell.GetAddress(absolute, absolute, style, false, null);
						formula = cell.Formula;
					}
				}
				finally
				{
					uiManager.ReleaseLock5();
				}
			}
			refreshing = true;
			try
			{
				nameBox.Text = address;
				formulaTextBox.SetEditorText(formula);
			}
			finally
			{
				refreshing = false;
			}
		}

		#region IEditSession

		ITextEditor IEditSession.GetTextEditor()
		{
			return formulaTextBox;
		}

		/// <summary>
		/// The text box, which the edit session compares with the sender of a change.
		/// </summary>
		object IEditSession.GetValue()
		{
			return formulaTextBox;
		}

		WorkbookSetContext IEditSession.GetWorkbookSetContext()
		{
			return uiManager;
		}

		/// <summary>
		/// Attaches the bar to a workbook set, as the set's formula bar, or detaches it (null).
		/// </summary>
		void IEditSession.SetWorkbookSetContext(WorkbookSetContext value)
		{
			if (uiManager == value)
			{
				return;
			}
			if (uiManager != null && uiManager.GetChartWindow() == this)
			{
				uiManager.SetChartWindow(null);
			}
			uiManager = value;
			if (uiManager != null)
			{
				uiManager.SetChartWindow(this);
			}
			RefreshBar();
		}

		/// <summary>
		/// The edit has ended: the bar shows the cell as it is now.
		/// </summary>
		void IEditSession.EndEdit()
		{
			RefreshBar();
		}

		void IEditSession.OnHostChanged(object sender, HostEventArgs e)
		{
			if (!IsEditing)
			{
				RefreshBar();
			}
		}

		void IEditSession.CancelEdit()
		{
			RefreshBar();
		}

		void IEditSession.ApplySnapshot(EditSnapshot snapshot)
		{
			refreshing = true;
			try
			{
				((ITextEditor)formulaTextBox).ApplySnapshot(snapshot);
			}
			finally
			{
				refreshing = false;
			}
		}

		#endregion
	}
}
