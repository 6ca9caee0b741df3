/*
 * Base for the keyboard handlers. It holds the KeyHandlerBase and reaches the window, workbook
 * set, command manager and edit controller through it. Key-down and key-up come in through
 * PreProcessKeyDown and HandleKeyUp, which do nothing while the input handler is tracking;
 * otherwise they call the abstract ProcessKey or ProcessKeyUp unless the args' tertiary flag is
 * already set. The virtual Try methods give the shared behaviour for clipboard, undo, function and
 * page keys. The lock, selection and editing checks read Alt, Ctrl and Shift, and the drawing
 * check reads scroll lock.
 */
using System;
using System.Runtime.CompilerServices;

using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

internal abstract class WorkbookCommandHandler
{
	private KeyHandlerBase keyHandler;

	internal WorkbookCommandHandler(KeyHandlerBase handler)
	{
		keyHandler = handler;
	}

	internal abstract void ProcessKey(OptionsState args);

	internal abstract void ProcessKeyUp(OptionsState args);

	[SpecialName]
	internal SelectionState GetValidator()
	{
		return GetCommandManager().ActiveValidator;
	}

	[SpecialName]
	internal bool IsLocked()
	{
		return GetView().IsAltDown();
	}

	[SpecialName]
	internal CommandManager GetCommandManager()
	{
		return GetWorkbookHost().GetCommandManager();
	}

	[SpecialName]
	internal bool IsObjectSelected()
	{
		return GetView().IsCtrlDown();
	}

	[SpecialName]
	internal IShapeHost GetDesignerHost()
	{
		return GetWorkbook().GetShapeHost();
	}

	[SpecialName]
	internal CellEditController GetStatusBar()
	{
		return GetWorkbookHost().GetNotifier();
	}

	[SpecialName]
	internal KeyHandlerBase GetView()
	{
		return keyHandler;
	}

	[SpecialName]
	internal SheetInputHandler GetInputState()
	{
		return GetView().GetInputHandler();
	}

	[SpecialName]
	internal SheetViewHost GetOverlay()
	{
		return GetView().GetViewHost();
	}

	[SpecialName]
	internal bool IsDrawingActive()
	{
		return GetView().IsScrollLockOn();
	}

	[SpecialName]
	internal ViewControllerBase GetCommandTarget()
	{
		return GetWorkbook().GetViewController();
	}

	[SpecialName]
	internal bool IsEditing()
	{
		return GetView().IsShiftDown();
	}

	[SpecialName]
	internal WorkbookSetContext GetWorkbookHost()
	{
		return GetWorkbook().GetWorkbookSetContext();
	}

	[SpecialName]
	internal IApplicationWindow GetWorkbook()
	{
		return GetView().GetWindow();
	}

	internal bool RunCommand(Command command, bool refresh)
	{
		return GetCommandTarget().ExecuteCommand(command, refresh);
	}

	internal void SetCommandFlags(Targets targets)
	{
		GetCommandTarget().NotifyHost(targets);
	}

	internal virtual bool TryHandleEditKey(OptionsState args)
	{
		bool result = false;
		// Every case needs Alt up and edit commands allowed, then Ctrl down, Shift up and one more
		// condition: C copies when the validator allows sizing, V pastes when it allows copying, X
		// cuts when it allows moving, and Y and Z need redo or undo enabled.
		if (!IsLocked() && GetWorkbook().AllowEditCommands)
		{
			switch (args.ReadMode())
			{
			case Key.C:
				if (IsObjectSelected() && !IsEditing() && GetValidator().CanSizeSelection)
				{
					GetWorkbook().Copy();
					result = true;
				}
				break;
			case Key.V:
				if (IsObjectSelected() && !IsEditing() && GetValidator().CanCopySelection)
				{
					GetWorkbook().Paste();
					result = true;
				}
				break;
			case Key.X:
				if (IsObjectSelected() && !IsEditing() && GetValidator().CanMoveSelection)
				{
					GetWorkbook().Cut();
					result = true;
				}
				break;
			case Key.Y:
				if (IsObjectSelected() && !IsEditing() && GetCommandManager().RedoEnabled)
				{
					GetCommandManager().Redo();
					result = true;
				}
				break;
			case Key.Z:
				if (IsObjectSelected() && !IsEditing() && GetCommandManager().UndoEnabled)
				{
					GetCommandManager().Undo();
					result = true;
				}
				break;
			}
		}
		return result;
	}

	internal virtual bool TryHandleFunctionKey(OptionsState args)
	{
		bool result = false;
		switch (args.ReadMode())
		{
		case Key.F3:
			// F3 acts only when Alt, Ctrl and Shift are all up and the designer is allowed, and it
			// wraps the active sheet through the designer host.
			if (!IsLocked() && !IsObjectSelected() && !IsEditing() && GetWorkbook().AllowWorkbookDesigner)
			{
				GetDesignerHost().Wrap(GetWorkbook().ActiveSheet);
				result = true;
			}
			break;
		case Key.F5:
			// F5 and F6 run no command here; they report handled only when FindPane returns a
			// pane.
			if (!IsLocked() && !IsObjectSelected() && !IsEditing() && FindPane("GotoDialog") != null)
			{
				result = true;
			}
			break;
		case Key.F6:
			if (!IsLocked() && !IsObjectSelected() && !IsEditing() && GetWorkbook().AllowWorkbookExplorer && FindPane("WorkbookExplorer") != null)
			{
				result = true;
			}
			break;
		case Key.F9:
			// F9 always reports handled: Ctrl together with Alt runs a full calculation of the
			// workbook set, and any other combination runs a normal Calculate.
			if (IsObjectSelected() && IsLocked())
			{
				GetWorkbookHost().GetWorkbookSet().CalculateFull();
			}
			else
			{
				GetWorkbookHost().GetWorkbookSet().Calculate();
			}
			result = true;
			break;
		}
		return result;
	}

	internal virtual void ProcessMouseMove(TextState state)
	{
		// Fires when Alt and Ctrl are both down or both up; the state is marked active first, then
		// an edit session begins with the state's text and EditOptions.Replace.
		if (IsLocked() == IsObjectSelected())
		{
			state.WriteActive(true);
			GetStatusBar().BeginEditSession(DataType.Text, EditMode.Enter, EditOptions.Replace, state.ReadText());
		}
	}

	internal virtual bool TryHandlePageKey(OptionsState args)
	{
		bool result = false;
		bool unlocked = !IsLocked();
		bool pageDown = args.ReadMode() == Key.PageDown;
		// Ctrl takes precedence and scrolls the sheet tabs; otherwise, with scroll lock on, rows
		// scroll unless Shift is down and the key still reports handled; with neither, the result
		// is false, so subclasses can act.
		if (IsObjectSelected())
		{
			GetWorkbook().GetTabBar().ScrollTabs(pageDown);
			result = true;
		}
		else if (IsDrawingActive())
		{
			if (!IsEditing())
			{
				GetOverlay().ProcessRows(unlocked, pageDown ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, true, 1);
			}
			result = true;
		}
		return result;
	}

	internal virtual bool ClearStatus(OptionsState args)
	{
		if (!GetStatusBar().HasActiveSession())
		{
			// Skipped when a session is already running, so a repeated key does not start a second
			// one; the notifier is set suspended before the empty text session begins.
			GetStatusBar().IsSuspended(true);
			GetStatusBar().BeginEditSession(DataType.Text, EditMode.Enter, EditOptions.Replace, "");
		}
		return true;
	}

	internal void PreProcessKeyDown(OptionsState args)
	{
		if (GetInputState().IsTracking())
		{
			return;
		}
		// A set tertiary flag means the key was already answered, so ProcessKey is skipped.
		if (!args.ReadTertiary())
		{
			ProcessKey(args);
		}
		switch (args.ReadMode())
		{
		case Key.Back:
		case Key.Tab:
		case Key.Enter:
		case Key.Escape:
		case Key.PageUp:
		case Key.PageDown:
		case Key.End:
		case Key.Home:
		case Key.Left:
		case Key.Up:
		case Key.Right:
		case Key.Down:
			// Navigation keys, Back, Tab, Enter and Escape get the advanced flag whether or not
			// ProcessKey ran or reported handling.
			args.WriteAdvanced(true);
			break;
		}
	}

	internal void HandleMouseMove(TextState state)
	{
		if (GetInputState().IsTracking())
		{
			return;
		}
		// As with key-down, a state that is already active skips the handler.
		if (!state.ReadActive())
		{
			ProcessMouseMove(state);
		}
	}

	internal void HandleKeyUp(OptionsState args)
	{
		if (GetInputState().IsTracking())
		{
			return;
		}
		if (!args.ReadTertiary())
		{
			ProcessKeyUp(args);
		}
	}

	internal IWindowBounds FindPane(string name)
	{
		// A null result means no pane with this name is available for the window's owner; the F5
		// and F6 checks use it as their condition.
		return GetWorkbookHost().ShowExplorer(GetWorkbook().GetOwner(), name);
	}
}
