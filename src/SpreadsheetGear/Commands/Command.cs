using System;
using System.Data;
using SpreadsheetGear;

namespace SpreadsheetGear.Commands
{
	#region Command
	/// <summary>
	/// Base class for all commands.  Provides undo support and prompting the user
	/// for confirmation.
	/// </summary>
	public abstract class Command : IDisposable
	{
		#region constructor
		/// <summary>
		/// Public constructor.  Initializes the command for the workbook set of the given workbook.
		/// </summary>
		public Command(IWorkbook workbook)
		{
			this.Init(workbook);
		}

		internal Command(IWorkbookSet workbookSet)
		{
			this.Init(workbookSet);
		}

		/// <summary>
		/// Leaves the command without a context; Init must run before any lock or UIManager member
		/// is used, or they fail on null.
		/// </summary>
		internal Command()
		{
		}
		#endregion constructor

		#region Init
		internal void Init(IWorkbook workbook)
		{
			this.Init(workbook.WorkbookSet);
			// Set after the set-level Init, which clears _workbook to null.
			_workbook = workbook;
		}

		/// <summary>
		/// Resets the workbook, stored exception and display flag, so a reused command starts with
		/// no error and with errors shown.
		/// </summary>
		internal void Init(IWorkbookSet workbookSet)
		{
			_uiManager = WorkbookSetContext.GetForWorkbookSet(workbookSet);
			_workbook = null;
			_exception = null;
			_displayException = true;
		}
		#endregion Init

		#region Dispose
		public virtual void Dispose()
		{
			_uiManager = null;
			_workbook = null;
			_activeTab = null;
			_activeWorkbookView = null;
		}
		#endregion Dispose

		#region DisposeInternal
		internal void DisposeInternal()
		{
			// Disposal takes the workbook set lock so fields are not cleared while another holder
			// of the lock is using this command.
			IWorkbookSet workbookSet = this.WorkbookSet;
			workbookSet.GetLock();
			try
			{
				Dispose();
			}
			finally
			{
				workbookSet.ReleaseLock();
			}
		}
		#endregion DisposeInternal

		#region Undo
		/// <summary>
		/// method to undo an action.
		/// </summary>
		protected virtual bool Undo()
		{
			return true;
		}
		#endregion

		#region BeforeUndo
		internal virtual void BeforeUndo()
		{
			this.Activate();
		}
		#endregion BeforeUndo

		#region UndoInternal
		internal bool UndoInternal()
		{
			IWorkbookSet workbookSet = this.WorkbookSet;
			workbookSet.GetLock();
			try
			{
				// Restores the window and tab captured at first execution before Undo runs, all
				// under the same lock.
				BeforeUndo();
				return Undo();
			}
			catch (System.Exception ex)
			{
				// Same handling as execution: a failed undo records the exception and returns
				// false rather than throwing.
				HandleException(ex);
				return false;
			}
			finally
			{
				workbookSet.ReleaseLock();
			}
		}

		#endregion UndoInternal

		#region Exception

		// helper to throw notificaiton at UI layer
		private void HandleException(System.Exception exc)
		{
			_exception = exc;
			// The exception is stored even when display is turned off, so HasException still
			// reports it.
			if (this.DisplayException)
				this.UIManager.ShowException(exc);
		}

		internal bool HasException
		{
			get { return (this.Exception != null); }
		}

		internal System.Exception Exception
		{
			get { return _exception; }
		}

		internal bool DisplayException
		{
			get { return _displayException; }
			set { _displayException = value; }
		}

		#endregion Exception

		#region Protected Properties
		internal CommandManager CommandManager
		{ get { return this.UIManager.GetCommandManager(); } }

		internal ICommandFactory CommandManagerDelegate
		{ get { return this.UIManager.GetSheetView(); } }

		internal bool HasCommandManagerDelegate
		{ get { return this.UIManager.HasSheetView(); } }

		internal WorkbookSetContext UIManager
		{
			get { return _uiManager; }
		}

		internal IWorkbook Workbook
		{
			get { return _workbook; }
		}

		internal IWorkbookSet WorkbookSet
		{
			get { return this.UIManager.GetWorkbookSet(); }
		}

		internal IApplicationWindow WorkbookView
		{
			get { return _activeWorkbookView; }
		}
		#endregion Protected Properties

		#region ActiveTab, ActiveWorkbookView Properties;

		private IApplicationWindow _activeWorkbookView;
		private ActiveSheetInfo _activeTab;

		private void Activate()
		{
			// Nothing is restored when no window was active at first execution.
			if (_activeWorkbookView != null)
			{
				_activeWorkbookView.Activate();
				// The tab is selected only if its workbook still lists it, since the sheet may
				// have been removed after the command ran.
				if ((_activeTab != null) && _activeTab.GetTabs().Tabs().Contains(_activeTab))
					_activeTab.Activate(false);
			}
		}

		#endregion ActiveTab, ActiveWorkbookView Properties;

		private WorkbookSetContext _uiManager;
		private IWorkbook _workbook;
		private System.Exception _exception;
		private bool _displayException;

		#region ExectueInternal

		internal virtual void BeforeExecute(bool redo)
		{
			if (redo)
				this.Activate();
			else
			{
				_activeWorkbookView = this.UIManager.ActiveWorkbookState();
				if (_activeWorkbookView != null)
					_activeTab = _activeWorkbookView.GetActiveSheetInfo();
			}
		}

		/// <summary>
		/// method that does the actual work of the command
		/// </summary>
		/// <returns>bool representing whether the command was executed or not</returns>
		protected abstract bool Execute();

		/// <summary>
		/// method used to go from the UI classes to execute a command.  It's a wrapper to execute that holds the
		/// workbook set lock while the command runs
		/// </summary>
		/// <returns>bool representing whether command was executed or not</returns>
		internal bool ExecuteInternal(bool redo)
		{
			// Every run, first or redo, holds the workbook set lock from capturing the active
			// state through Execute; the finally releases it even when Execute throws.
			IWorkbookSet workbookSet = this.WorkbookSet;
			workbookSet.GetLock();
			try
			{
				// On first run this records the window and tab to return to later; on redo it
				// restores them instead, so the recording from the first run is kept.
				BeforeExecute(redo);
				return Execute();
			}
			catch (System.Exception ex)
			{
				// Exceptions never escape: they are stored, shown unless DisplayException is
				// false, and reported as a false result.
				HandleException(ex);
				return false;
			}
			finally
			{
				workbookSet.ReleaseLock();
			}
		}
		#endregion ExectueInternal

		#region UIManager Interface
		internal ShapeKind ShowConfirmationWithEvent(string message, ResolveMode button)
		{
			return this.UIManager.PromptUser(message, button);
		}

		#endregion UIManager Interface


		internal virtual bool HasValidUndoState
		{ get { return true; } }

		/// <summary>
		/// The displayText of the command.
		/// </summary>
		public abstract string DisplayText
		{ get; }


		public abstract CommandUndoSupport UndoSupport
		{ get; }

		internal bool UseIntegration;
	}
	#endregion Command
}
