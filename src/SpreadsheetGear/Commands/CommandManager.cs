using System;
using System.Collections.Generic;
using SpreadsheetGear.Printing;

namespace SpreadsheetGear.Commands
{
	///<summary>
	/// Provides the base Commands classes that can be executed to change a workbook, with unlimited undo / redo capabilities.  The commands executed by this manager operate against the workbooks, sheet and ranges in an IWorkbookSet.
	/// <para>
	/// There is one builtin, global command manager for each IWorkbookSet which can be access via the IWorkbookSet.CommandManager property.
	///	</para>
	/// <para>
	/// A CommandManage object will actually allow execution of Commands against any workbook set, but to maintain the undo/redo stack associated with a particular set of workbooks, we recommend using the IWorkbookSet.CommandManager for a given set of workbook objects.
	/// </para>
	///</summary>
	///<remarks>
	/// <para>
	/// Creating a Command associated with this manager will let you later Execute the command.
	/// Once a command is executed, it gets added to the fixed size undo stack where it can later be "undone".  A managed exception is thrown when no undo commands are available.
	/// When a command is undone that previously executed command will get stored the "redo" stack which can later be used to "redo" the command.  A managed exception is thrown when no redo commands are available.
	/// </para>
	/// <para>
	/// Any time a command changes a workbook, the redo stack is empty (as those commands are assumed to not relevant anymore).  Thus, both undo and redo commands will move through the same size and ordered stack.  It is important to note that one should be careful with udno or redo when changes are made to the workbook in between.
	/// </para>
	/// <para>
	/// It is important to note that the command manager is tracking actual SpreadsheetGear object which have lifetimes.  For example, if a command deletes a sheet the undo will reinsert the sheet and the redo will delete the sheet.  Thus, it is important not to Undo or Redo any commands that reference sheets or other objects that have since been disposed fo.
	/// </para>
	/// <para>
	/// If all commands for a given workbook will to be cleared out of the undo to redo stack, than ClearCommands can be called.
	/// </para>
	///</remarks>
	public class CommandManager
	{
		#region Private Fields

		WorkbookSetContext _uiManager;
		SelectionState _activeValidator;
		/// <summary>
		/// The Last node is the top of each stack, and the First node is the oldest entry, which is
		/// dropped first when the limit trims.
		/// </summary>
		LinkedList<Command> _undoList;
		LinkedList<Command> _redoList;
		/// <summary>
		/// Non-null only while Execute, Undo or Redo runs. CheckExecuting uses it to refuse nested
		/// runs.
		/// </summary>
		Command _executingCommand;
		/// <summary>
		/// At most this many entries are kept on each stack. Zero turns undo off.
		/// </summary>
		int _undoLimit;
		/// <summary>
		/// When true, the core events in UIStateChange do not wipe the stacks.
		/// </summary>
		internal bool DontClearCommandsCoreEvents;

		#endregion

		#region Constructors

		protected CommandManager(IWorkbookSet workbookSet)
		{
			_uiManager = WorkbookSetContext.GetForWorkbookSet(workbookSet);
			_activeValidator = new SelectionState(workbookSet);
			_undoList = new LinkedList<Command>();
			_redoList = new LinkedList<Command>();
			_executingCommand = null;
			_undoLimit = 16;
			// The workbook set lock is held while this manager registers itself with the context,
			// so other threads do not see it half set up.
			workbookSet.GetLock();
			try
			{
				_uiManager.SetCommandManager(this);
			}
			finally
			{
				workbookSet.ReleaseLock();
			}
		}

		#endregion

		#region Static Methods

		internal static CommandManager CreateCommandManager(IWorkbookSet workbookSet)
		{
			return new CommandManager(workbookSet);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Returns true if there are commands on the redo stack.
		/// </summary>
		public bool CanRedo
		{
			// Reads the list with no lock, unlike the display text properties.
			get { return CurrentRedo != null; }
		}

		/// <summary>
		/// Returns true if there are commands on the undo stack.
		/// </summary>
		public bool CanUndo
		{
			get { return CurrentUndo != null; }
		}

		/// <summary>
		/// Returns text reflecting the Redo state (e.g. Cell Changes, Formatting),
		/// prefixed with the string "Redo".
		/// </summary>
		public string RedoDisplayText
		{
			get
			{
				GetLock();
				try
				{
					string text = "Redo";
					if (CurrentRedo != null)
						text += " " + CurrentRedo.DisplayText;
					return text;
				}
				finally
				{
					ReleaseLock();
				}
			}
		}

		/// <summary>
		/// Returns text reflecting the Undo state (e.g. Cell Changes, Formatting),
		/// prefixed with the string "Undo".
		/// </summary>
		public string UndoDisplayText
		{
			get
			{
				GetLock();
				try
				{
					string text = "Undo";
					if (CurrentUndo != null)
						text += " " + CurrentUndo.DisplayText;
					return text;
				}
				finally
				{
					ReleaseLock();
				}
			}
		}

		/// <summary>
		/// Returns or sets the maximum available depth for the undo stack.  The default is 16.
		/// A value of zero means that undo/redo is not supported. Setting this to a smaller value will remove commands from the stack if the set value is smaller than the number of commands in the stack.
		/// </summary>
		public int UndoLimit
		{
			get { return _undoLimit; }
			set
			{
				if (_undoLimit != value)
				{
					_undoLimit = value;
					// Both stacks are trimmed from their oldest end. For a limit of 3 with 5
					// undos, the two oldest are disposed.
					ClearCommandsRedosToLimits();
					ClearCommandsUndosToLimits();
					UpdateUndo();
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Clears all commands from the command manager undo and repeat stacks.
		/// </summary>
		public void ClearCommands()
		{
			ClearCommandsUndos();
			ClearCommandsRedos();
		}

		/// <summary>
		/// Clears all commands associated with the specified IWorkbook.
		/// </summary>
		/// <param name="workbook">The IWorkbook for which to clear associated commands in the undo and redo stacks.</param>
		public void ClearCommands(IWorkbook workbook)
		{
			// Removes matching commands from anywhere in either stack, not only from the top.
			ClearCommands(_undoList, workbook);
			ClearCommands(_redoList, workbook);
		}

		/// <summary>
		/// This creates a Command object for clearing cell formats and formulas, but doesn't actually clear the range.
		/// </summary>
		/// <param name="range">Range that is used to create the command.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandClear(IRange range)
		{
			return new CommandRange.Clear(range);
		}

		/// <summary>
		/// This creates a Command object that support Clear, but doesn't actually clear the range.
		/// </summary>
		/// <param name="range">Range that is used to create the command.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandClearContents(IRange range)
		{
			return new CommandRange.ClearContents(range);
		}

		/// <summary>
		/// This creates a Command object that supports ClearFormats, but doesn't actually clear the range.
		/// </summary>
		/// <param name="range">Range that is used to create the command.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandClearFormats(IRange range)
		{
			return new CommandRange.ClearFormats(range);
		}

		/// <summary>
		/// This creates a Command object that supports Copy to an application Window's Clipboard.
		/// </summary>
		/// <param name="range">The range to copy to the Clipboard when the CreateCommandCopy is executed.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandCopy(IRange range)
		{
			return new CommandRange.Copy(range);
		}

		/// <summary>
		/// This creates a Command object that support Cut from an application Window to its Clipboard.
		/// </summary>
		/// <param name="range">The range to copy to the Clipboard and then Clear if this command is executed.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandCut(IRange range)
		{
			return new CommandRange.Cut(range);
		}

		/// <summary>
		/// This creates a Command object that support Delete, but doesn't actually Delete the range.
		/// </summary>
		/// <param name="range">The range to test for shift direction.</param>
		/// <returns>The command that will delete the range.</returns>
		public virtual Command CreateCommandDelete(IRange range)
		{
			return new CommandRange.Delete(range);
		}

		/// <summary>
		/// This creates a Command that supports Delete, but doesn't actually delete the range.
		/// </summary>
		/// <param name="range">The range to test for shift direction.</param>
		/// <param name="shiftDirection">The shift direction for delete in case of multiple cells.</param>
		/// <returns>The command that will delete the range.</returns>
		public virtual Command CreateCommandDelete(IRange range, DeleteShiftDirection shiftDirection)
		{
			return new CommandRange.Delete(range, shiftDirection);
		}


		/// <summary>
		/// This creates a Command that supports Insert, but doesn't actually insert the range.
		/// </summary>
		/// <param name="range">The range that will be inserted into.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandInsert(IRange range)
		{
			return new CommandRange.Insert(range);
		}

		/// <summary>
		/// This creates a Command that supports Insert, but doesn't actually Insert the range.
		/// </summary>
		/// <param name="range">The range to test for shift direction.</param>
		/// <param name="shiftDirection">The shift direction for Insert in case of multiple cells.</param>
		/// <returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandInsert(IRange range, InsertShiftDirection shiftDirection)
		{
			return new CommandRange.Insert(range, shiftDirection);
		}

		/// <summary>
		/// This creates a Command that supports Paste from an application Window's Clipboard.
		/// </summary>
		/// <param name="range">The range to where to paste.</param>
		/// <returns>The command that will paste the range.</returns>
		public virtual Command CreateCommandPaste(IRange range)
		{
			return new CommandRange.Paste(range);
		}

		/// <summary>
		/// This creates a Command that supports paste special operation.
		/// </summary>
		/// <param name="range">The range to paste on.</param>
		/// <param name="pasteType">The type of paste.</param>
		/// <param name="pasteOperation">The paste operation to perform.</param>
		/// <param name="skipBlanks">Set true to prevent pasting empty cells from paste range</param>
		/// <param name="transpose">Set true to Transpose columns and cells on paste</param>
		/// <returns>The command that will perform the paste special operation on the range.</returns>
		public virtual Command CreateCommandPasteSpecial(IRange range, PasteType pasteType, PasteOperation pasteOperation, bool skipBlanks, bool transpose)
		{
			return new CommandRange.PasteSpecial(range, pasteType, pasteOperation, skipBlanks, transpose);
		}

		///<summary>
		/// This create a Command object that supports printing.  Returns null when no print command provider is available.
		///</summary>
		///<param name="sheet">The ISheet used to print.</param>
		///<param name="printWhat">The print scope -- a combination of PrintWhat enum options.</param>
		///<param name="printPreview">True if print preview mode should be entered instead of printing.</param>
		///<param name="showPrintDialog">Set to false to supress print UI and print the sheet immediately.</param>
		///<returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandPrint(ISheet sheet, PrintWhat printWhat, bool printPreview, bool showPrintDialog)
		{
			// With no sheet view, the print commands return null and do not throw.
			if (HasCommandManagerDelegate)
				return CommandManagerDelegate.CreatePrintCommand(sheet, printWhat, printPreview, showPrintDialog);
			return null;
		}

		///<summary>
		/// This create a Command object that supports printing.  Returns null when no print command provider is available.
		///</summary>
		///<param name="printables">The ISheets or IRanges that will be printed.</param>
		///<param name="printPreview">True if print preview mode should be entered instead of printing.</param>
		///<param name="showPrintDialog">Set to false to supress print UI and print the sheet immediately.</param>
		///<returns>The Command object created by this method.</returns>
		public virtual Command CreateCommandPrint(ICollection<IPrintable> printables, bool printPreview, bool showPrintDialog)
		{
			if (HasCommandManagerDelegate)
				return CommandManagerDelegate.CreatePrintCommand(printables, printPreview, showPrintDialog);
			return null;
		}
		/// <summary>
		/// Executes the specified command.
		/// </summary>
		/// <param name="command">The Command object that should be executed.  If null is passed, false is returned.</param>
		/// <returns>True if the command was executed.</returns>
		public virtual bool Execute(Command command)
		{
			// The check comes before the null test, so a null command during a run still throws.
			CheckExecuting();

			if (command == null)
				return false;

			_executingCommand = command;
			bool disposeExecutingCommand = true;

			try
			{
				// Passing false marks this as a first run and not a redo.
				bool executed = command.ExecuteInternal(false);

				if (executed)
				{
					// When undo is off, a new command does not clear the redo stack. With a limit
					// of zero that stack is already trimmed to empty.
					if (UndoSupported)
					{
						// Now, if we are supporting undos we might want to add it to the undo list.
						if (AddUndo(command))
							disposeExecutingCommand = false;

						// Now, when we execute a new command, we need to clear out
						// any existing redo commands
						ClearCommandsRedos();

						// Tell listeners (e.g. the Undo button) that the undo state has changed.
						ValidateUndo();
					}
					return true;
				}

				// If we got here, the command could not be executed.
				return false;
			}
			finally
			{
				// Commands not kept on the undo stack are disposed here, also when ExecuteInternal
				// throws.
				if (disposeExecutingCommand)
					_executingCommand.DisposeInternal();

				UIManager.FlushPending();
				_executingCommand = null;
			}
		}

		/// <summary>
		/// If there is command on the repeat stack, this executes that command in an undo context.
		/// </summary>
		/// <returns>The result of Command.Execute</returns>
		public virtual bool Redo()
		{
			// Make sure that we are not already executing, and get the current redo command.
			CheckExecuting();
			Command c = CurrentRedo;
			if (c == null)
				throw new InvalidOperationException("Nothing to Redo.");

			// Remove the current redo - this needs to be done before execution
			RemoveLastRedo();

			// Mark this command as executing.
			_executingCommand = c;
			bool disposeExecutingCommand = true;

			try
			{
				// Passing true marks this as a redo. Unlike Execute, a redo leaves the rest of the
				// redo stack in place.
				if (c.ExecuteInternal(true))
				{
					// Now that we executed the command, we need to 
					// add it back to the undo list.
					// AddUndo will return true if the command was successfully added,
					// in which case we don't need to dispose the executing command.
					if (AddUndo(c))
						disposeExecutingCommand = false;

					return true;
				}
			}
			finally
			{
				if (disposeExecutingCommand)
					_executingCommand.DisposeInternal();

				UIManager.FlushPending();
				_executingCommand = null;
				ValidateUndo();
			}

			// If we got here, the command could not be executed.
			return false;
		}

		/// <summary>
		/// If there is command on the undo stack, this executes this command in an undo context.
		/// </summary>
		/// <returns>The result of Command.Execute</returns>
		public virtual bool Undo()
		{
			// Make sure that we are not already executing, and get the current undo command.
			CheckExecuting();
			Command c = CurrentUndo;
			if (c == null)
				throw new InvalidOperationException("Nothing to Undo.");

			// Remove the current undo - this needs to be done before execution
			RemoveLastUndo();

			// Mark this command as executing.
			_executingCommand = c;
			bool disposeExecutingCommand = true;

			try
			{
				if (c.UndoInternal())
				{
					// Now that we executed the command, we need to 
					// add it to the redo stack.
					AddRedo(c);

					// We don't need to dispose the executing command.
					disposeExecutingCommand = false;

					return true;
				}
			}
			finally
			{
				if (disposeExecutingCommand)
					_executingCommand.DisposeInternal();

				UIManager.FlushPending();
				_executingCommand = null;
				ValidateUndo();
			}

			// If we got here, the command could not be executed.
			return false;
		}
		#endregion

		#region Internal Properties

		internal SelectionState ActiveValidator
		{
			get { return _activeValidator; }
		}

		internal Command CurrentUndo
		{
			get
			{
				if (_undoList.Count == 0)
					return null;
				return _undoList.Last.Value;
			}
		}

		internal Command ExecutingCommand
		{
			get { return _executingCommand; }
		}

		internal bool IsExecuting
		{
			// If we are currently executing a command...
			get { return _executingCommand != null; }
		}

		internal bool RedoEnabled
		{
			// Turned off while UI notifications are pending, unless a cell-edit query is running.
			get { return CanRedo && (!UIManager.HasPendingNotifications() || EditManager.IsQueryRunning()); }
		}

		internal bool UndoEnabled
		{
			get { return CanUndo && (!UIManager.HasPendingNotifications() || EditManager.IsQueryRunning()); }
		}

		internal bool UndoSupported
		{
			get { return UndoLimit > 0; }
		}

		internal IWorkbookSet WorkbookSet
		{
			get { return UIManager.GetWorkbookSet(); }
		}

		internal void UIStateChange(object sender, HostEventArgs e)
		{
			// Most events clear both stacks, through ClearCommandsCoreEvents, or mark the
			// selection state dirty. Events that run during a command do not clear the stacks,
			// because the IsExecuting guard blocks it.
			switch (e.GetKind())
			{
				case EventKind.ChartChanged:
					ClearCommandsCoreEvents();
					break;

				case EventKind.const_2:
					ClearCommandsCoreEvents();
					InvalidateValidator();
					break;

				case EventKind.RangeChanged:
					ClearCommandsCoreEvents();
					InvalidateValidator();
					break;

				case EventKind.const_4:
					ValidateUndo();
					break;

				case EventKind.ShapesChanged:
					bool choiceB = false;
					ObjectChangeKind changeKind = e.GetObjectChangeKind();

					switch (changeKind)
					{
						case ObjectChangeKind.const_0:
						case ObjectChangeKind.const_1:
						case ObjectChangeKind.const_3:
							choiceB = true;
							InvalidateValidator();
							break;

						case ObjectChangeKind.const_5:
						case ObjectChangeKind.const_8:
						case ObjectChangeKind.const_9:
							//Don't invalidate.
							break;

						default:
							choiceB = true;
							break;
					}

					// The stacks are cleared only if at least one of the affected shapes is not
					// locked by ShapeHelpers2.
					if (choiceB)
					{
						IWorksheetShapes workbooks = e.GetShapes();
						for (int i = 0, c = workbooks.Count; i < c; i++)
						{
							if (!ShapeHelpers2.IsLockedByObj(workbooks[i]))
							{
								ClearCommandsCoreEvents();
								break;
							}
						}
					}
					break;

				case EventKind.SheetChanged:
					switch (e.GetSheetChangeKind())
					{
						case SheetChangeKind.Protection:
						case SheetChangeKind.Visibility:
						case SheetChangeKind.PageSetup:
							ClearCommandsCoreEvents();
							break;
					}

					// For any state change, we need to validate the commands
					InvalidateValidator();
					break;

				case EventKind.CellsChanged:
					ClearCommandsCoreEvents();
					InvalidateValidator();
					break;

				case EventKind.WorkbookChanged:
					switch (e.GetEditOperation())
					{
						case EditOperation.Protection:
						case EditOperation.Palette:
						case EditOperation.DrawingObjects:
							break;
						default:
							ClearCommandsCoreEvents();
							break;
					}

					// For any state change, we need to validate the commands
					InvalidateValidator();
					break;

				case EventKind.const_11:
					ClearCommandsCoreEvents();
					InvalidateValidator();
					break;

				case EventKind.const_12:
					InvalidateValidator();
					break;

				case EventKind.const_9:
				case EventKind.WorkbookSetChanged:
				case EventKind.WorkbookWindowChanged:
				case EventKind.WorksheetWindowChanged:
					InvalidateValidator();
					break;

				case EventKind.const_19:
					InvalidateValidator();
					break;

				case EventKind.const_23:
					InvalidateValidator();
					InvalidateUndo();
					break;

				case EventKind.const_17:
				case EventKind.const_22:
				case EventKind.RangeSelectionChanged:
				case EventKind.ShapeSelectionChanged:
					break;

				case EventKind.RowsChanged:
				case EventKind.PaneActivated:
				case EventKind.const_18:
				case EventKind.WindowInfoChanged:
				case EventKind.WindowInfoChanging:
				case EventKind.const_24:
				case EventKind.const_25:
				case EventKind.const_26:
				case EventKind.const_27:
				case EventKind.RangeSelectionCanceled:
				case EventKind.ScrollPositionChanged:
					break;

				default:
					InvalidateValidator();
					break;
			}
		}

		internal void UpdateUndo()
		{
			InvalidateUndo();
			ValidateUndo();
		}

		private ICommandFactory CommandManagerDelegate
		{
			get { return UIManager.GetSheetView(); }
		}

		private Command CurrentRedo
		{
			get
			{
				if (_redoList.Count == 0)
					return null;
				return _redoList.Last.Value;
			}
		}

		private CellEditController EditManager
		{
			get { return UIManager.GetNotifier(); }
		}

		private bool HasCommandManagerDelegate
		{
			get { return UIManager.HasSheetView(); }
		}

		private WorkbookSetContext UIManager
		{
			get { return _uiManager; }
		}

		#endregion

		#region Private Methods

		private void AddRedo(Command command)
		{
			_redoList.AddLast(command);
			ClearCommandsRedosToLimits();
			InvalidateUndo();
		}

		/// <summary>
		/// Commands with UndoSupport None, or with Full support but no valid undo state, are not
		/// kept. They also clear every command for their workbook from both stacks. Other support
		/// values are neither added nor cause a clear.
		/// </summary>
		private bool AddUndo(Command command)
		{
			bool added = false;
			bool doFullClear = false;

			// Now the type of command will determine if we add it to the undo list.
			switch (command.UndoSupport)
			{
				case CommandUndoSupport.None:
					doFullClear = true;
					break;

				case CommandUndoSupport.Full:
					// If the command has a valid undo state we can add, otherwise we need to do a full clear.
					if (command.HasValidUndoState)
						added = true;
					else
						doFullClear = true;
					break;
			}

			// Add the command to the undo list.
			if (added)
			{
				_undoList.AddLast(command);
				// Adding past the limit drops the oldest undo. For a limit of 16, the 17th add
				// disposes the first.
				ClearCommandsUndosToLimits();
			}

			// If we set this flag, then this command has invalidated all of
			// our existing commands.
			if (doFullClear)
				ClearCommands(command.Workbook);

			InvalidateUndo();
			return added;
		}

		private void CheckExecuting()
		{
			if (IsExecuting)
				throw new InvalidOperationException("Command Manager cannot execute until current execution is finished.");
		}

		internal void ClearCommands(IApplicationWindow workbookView)
		{
			ClearCommands(_undoList, workbookView);
			ClearCommands(_redoList, workbookView);
		}

		private void ClearCommands(LinkedList<Command> list, IWorkbook workbook)
		{
			// Next is saved before the node is removed, so the walk goes on after a removal.
			// Commands are matched to the workbook by reference.
			for (LinkedListNode<Command> node = list.First, next; node != null; node = next)
			{
				next = node.Next;
				if (node.Value.Workbook == workbook)
				{
					node.Value.DisposeInternal();
					list.Remove(node);
					InvalidateUndo();
				}
			}
		}

		private void ClearCommands(LinkedList<Command> list, IApplicationWindow workbookView)
		{
			for (LinkedListNode<Command> node = list.First, next; node != null; node = next)
			{
				next = node.Next;
				if (node.Value.WorkbookView == workbookView)
				{
					node.Value.DisposeInternal();
					list.Remove(node);
					InvalidateUndo();
				}
			}
		}

		private void ClearCommandsCoreEvents()
		{
			if (!IsExecuting && !DontClearCommandsCoreEvents)
			{
				ClearCommandsUndos();
				ClearCommandsRedos();
			}
		}

		internal void ClearCommandsRedos()
		{
			while (_redoList.Count != 0)
			{
				// Each command is disposed before its node is removed, so nothing is left
				// undisposed.
				_redoList.First.Value.DisposeInternal();
				RemoveFirstRedo();
			}
		}

		private void ClearCommandsRedosToLimits()
		{
			while (_redoList.Count > UndoLimit)
			{
				_redoList.First.Value.DisposeInternal();
				RemoveFirstRedo();
			}
		}

		internal void ClearCommandsUndos()
		{
			while (_undoList.Count != 0)
			{
				_undoList.First.Value.DisposeInternal();
				RemoveFirstUndo();
			}
		}

		private void ClearCommandsUndosToLimits()
		{
			while (_undoList.Count > UndoLimit)
			{
				_undoList.First.Value.DisposeInternal();
				RemoveFirstUndo();
			}
		}

		private void GetLock()
		{
			WorkbookSet.GetLock();
		}

		private void ReleaseLock()
		{
			WorkbookSet.ReleaseLock();
		}

		private void RemoveFirstRedo()
		{
			_redoList.RemoveFirst();
			InvalidateUndo();
		}

		private void RemoveFirstUndo()
		{
			_undoList.RemoveFirst();
			InvalidateUndo();
		}

		private void RemoveLastRedo()
		{
			_redoList.RemoveLast();
			InvalidateUndo();
		}

		private void RemoveLastUndo()
		{
			_undoList.RemoveLast();
			InvalidateUndo();
		}

		// Called when we are changing UI state and want to make sure a cached UI value is reloaded.
		private void InvalidateUndo()
		{
			// Only a hosting UI gets refresh calls. Without a host the stacks change with no
			// notice.
			if (UIManager.IsHosted())
				UIManager.GetHost().InvalidateUndo();
		}

		// Called when we are changing UI state and want to make sure a cached UI value is reloaded.
		private void ValidateUndo()
		{
			if (UIManager.IsHosted())
				UIManager.GetHost().ValidateUndo();
		}

		private void InvalidateValidator()
		{
			ActiveValidator.MarkDirty();
		}
		#endregion
	}
}
