/*
 * Handles keys for shapes through the ShapeEditorBase given at construction. Delete and Backspace
 * clear the editor's shape range, arrows move the selection one unit, Tab either finishes a text
 * edit or cycles to the next visible shape, and Escape finishes the edit or drops the selection.
 * Each result goes into the args' tertiary flag. The edit, function and page handlers ask
 * WorkbookCommandHandler first.
 */
using System.Runtime.CompilerServices;

using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

internal abstract class ShapeInputHandler : WorkbookCommandHandler
{
	private ShapeEditorBase shapeEditor;

	internal ShapeInputHandler(KeyHandlerBase handler, ShapeEditorBase editor)
		: base(handler)
	{
		shapeEditor = editor;
	}

	internal override bool TryHandleEditKey(OptionsState args)
	{
		bool result;
		// The base runs first, so C, V, X, Y and Z are settled there; Back, Delete and D are
		// looked at only when it returned false, Alt is up and edit commands are allowed.
		if (!(result = base.TryHandleEditKey(args)) && !IsLocked() && GetWorkbook().AllowEditCommands)
		{
			switch (args.ReadMode())
			{
			case Key.Back:
			case Key.Delete:
				if (GetValidator().CanUseShapeSelection)
				{
					Command command = new ShapeRangeCommand.ClearShapesCommand(GetShapeRange());
					RunCommand(command, true);
					result = true;
				}
				break;
			// D reports handled with Ctrl down and Shift up when shape selection is usable, but
			// runs no command.
			case Key.D:
				if (IsObjectSelected() && !IsEditing() && GetValidator().CanUseShapeSelection)
				{
					result = true;
				}
				break;
			}
		}
		return result;
	}

	internal override bool TryHandleFunctionKey(OptionsState args)
	{
		bool result;
		if (!(result = base.TryHandleFunctionKey(args)))
		{
			Key key = args.ReadMode();
			if (key == Key.F6)
			{
				// Same conditions as the chart handler's F6, but checked against
				// AllowShapeExplorer and a ShapeExplorer pane.
				if (!IsLocked() && !IsObjectSelected() && IsEditing() && GetWorkbook().AllowShapeExplorer && FindPane("ShapeExplorer") != null)
				{
					result = true;
				}
			}
		}
		return result;
	}

	internal override void ProcessKey(OptionsState args)
	{
		args.WriteTertiary(true);
		switch (args.ReadMode())
		{
		case Key.Back:
		case Key.Delete:
			args.WriteTertiary(TryHandleEditKey(args));
			break;
		case Key.Escape:
			args.WriteTertiary(HandleEscape(args));
			break;
		case Key.Tab:
		case Key.Enter:
			args.WriteTertiary(HandleTabKey(args));
			break;
		case Key.PageUp:
		case Key.PageDown:
			args.WriteTertiary(TryHandlePageKey(args));
			break;
		case Key.Left:
		case Key.Up:
		case Key.Right:
		case Key.Down:
			args.WriteTertiary(HandleArrowKey(args));
			break;
		case Key.C:
		case Key.D:
		case Key.V:
		case Key.X:
		case Key.Y:
		case Key.Z:
			args.WriteTertiary(TryHandleEditKey(args));
			break;
		case Key.F2:
		case Key.F3:
		case Key.F5:
		case Key.F6:
		case Key.F9:
		case Key.F12:
			args.WriteTertiary(TryHandleFunctionKey(args));
			break;
		// Key.ProcessKey starts an empty text edit session through ClearStatus when none is
		// active.
		case Key.ProcessKey:
			args.WriteTertiary(ClearStatus(args));
			break;
		case Key.End:
		case Key.Home:
		case Key.F4:
		case Key.F7:
		default:
			args.WriteTertiary(false);
			break;
		}
	}

	internal override void ProcessKeyUp(OptionsState args)
	{
		args.WriteTertiary(true);
	}

	internal override bool TryHandlePageKey(OptionsState args)
	{
		bool result;
		if (!(result = base.TryHandlePageKey(args)))
		{
			bool unlocked = !IsLocked();
			bool pageDown = args.ReadMode() == Key.PageDown;
			GetOverlay().ProcessRows(unlocked, pageDown ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, true, 1);
			result = true;
		}
		return result;
	}

	[SpecialName]
	private ShapeLayout GetShapeLayout()
	{
		return GetEditor().Selection();
	}

	[SpecialName]
	private ShapeEditorBase GetEditor()
	{
		return shapeEditor;
	}

	[SpecialName]
	private IShapeEditor GetShapeHost()
	{
		return GetEditor().ShapeHost();
	}

	[SpecialName]
	private IShapes GetShapes()
	{
		return GetEditor().Shapes();
	}

	[SpecialName]
	private IShapeRange GetShapeRange()
	{
		return GetEditor().ShapeRange();
	}

	private void ClearSelection()
	{
		// Goes through the same apply-then-commit path as Tab selection, but with a null shape.
		SelectShape(null, Count2.Four, Permission.Write);
	}

	private void FinishTextEdit()
	{
		GetStatusBar().CanEnterEdit();
		IShapeRange shapeRange = GetShapeRange();
		bool lockedPosition;
		bool lockedSize;
		// The lock state is read from the first shape of the range, so the range must be
		// non-empty. A shape whose position is locked does not stay selected.
		GetShapeHost().GetLockState(shapeRange[0], out lockedPosition, out lockedSize);
		if (lockedPosition)
		{
			ClearSelection();
		}
	}

	private bool HandleArrowKey(OptionsState args)
	{
		if (!IsLocked() && !IsEditing())
		{
			// num is the horizontal step and num2 the vertical one; Right gives MoveShapes(1, 0,
			// 1, 0, Empty) and Up gives MoveShapes(0, -1, 0, -1, Empty).
			int num = 0;
			int num2 = 0;
			switch (args.ReadMode())
			{
			case Key.Left:
				num = -1;
				break;
			case Key.Up:
				num2 = -1;
				break;
			case Key.Right:
				num = 1;
				break;
			case Key.Down:
				num2 = 1;
				break;
			}
			// SaveShapes comes before the move and OnSelectionIdle after it; arrows report handled
			// only on this Alt-up, Shift-up path.
			GetEditor().SaveShapes();
			GetEditor().MoveShapes(num, num2, num, num2, LayoutRegion.Empty);
			GetEditor().OnSelectionIdle();
			return true;
		}
		return false;
	}

	private bool HandleTabKey(OptionsState args)
	{
		// Enter returns false and is left unhandled; only Tab acts.
		if (args.ReadMode() == Key.Enter)
		{
			return false;
		}
		if (GetStatusBar().HasActiveSession())
		{
			FinishTextEdit();
		}
		else
		{
			IShapes shapes = GetShapes();
			int count = shapes.Count;
			// With zero or one shape there is nothing to cycle to, and Tab only reports handled.
			if (count > 1)
			{
				IShape shape = GetShapeLayout().ActiveShape();
				int num = ShapeHelpers2.IndexOfShape(shapes, shape);
				int num2 = num;
				while (true)
				{
					// Shift steps backwards and no Shift steps forwards, wrapping at both ends:
					// with three shapes and the active one at index 2, Tab moves to 0, while
					// Shift+Tab from 0 moves to 2.
					if (IsEditing())
					{
						num2--;
						if (num2 < 0)
						{
							num2 = count - 1;
						}
					}
					else
					{
						num2++;
						if (num2 > count - 1)
						{
							num2 = 0;
						}
					}
					IShape next = shapes[num2];
					// Hidden shapes are skipped; the starting index is checked last, and the loop
					// stops if that shape is hidden too, leaving the selection as it is.
					if (next.Visible)
					{
						SelectShape(next, Count2.One, Permission.Read);
						break;
					}
					if (num2 == num)
					{
						break;
					}
				}
			}
		}
		return true;
	}

	private bool HandleEscape(OptionsState args)
	{
		// An active edit session is finished first; Escape clears the shape selection only when
		// there is no session.
		if (GetStatusBar().HasActiveSession())
		{
			FinishTextEdit();
		}
		else
		{
			ClearSelection();
		}
		return true;
	}

	private void SelectShape(IShape shape, Count2 count, Permission permission)
	{
		// The step is applied to cells and shapes, then committed in a separate call.
		GetEditor().ApplySelectionStep(shape, count, permission, Targets.Cells | Targets.Shapes);
		GetEditor().CommitSelection();
	}
}
