/*
 * Routes keys for the chart builder passed in at construction and leaves most of the logic to
 * WorkbookCommandHandler. Each Try method calls its base version first and adds its own case only
 * when the base returns false. ProcessKey writes each handler's result into the args' tertiary
 * flag. Escape passes a keyboard update to the builder for cells and shapes, then syncs it. Mouse
 * moves are ignored, so the base method never starts an edit session from here.
 */
using System.Runtime.CompilerServices;

using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Windows.Forms;

internal abstract class CellInputHandler : WorkbookCommandHandler
{
	private ChartBuilderBase chartBuilder;

	internal CellInputHandler(KeyHandlerBase handler, ChartBuilderBase builder)
		: base(handler)
	{
		chartBuilder = builder;
	}

	[SpecialName]
	internal ChartBuilderBase GetSheetView()
	{
		return chartBuilder;
	}

	/// <summary>
	/// Chains builder.Model().GetChartView(), and GetSelectionState reads the selection from that
	/// adapter, so all three getters go through the builder given to the constructor.
	/// </summary>
	[SpecialName]
	internal ChartAdapter GetSheetModel()
	{
		return GetSheetData().GetChartView();
	}

	[SpecialName]
	internal ChartLayoutController GetSheetData()
	{
		return GetSheetView().Model();
	}

	[SpecialName]
	internal ChartAdapter.SelectionState GetSelectionState()
	{
		return GetSheetModel().GetSelection();
	}

	internal override bool TryHandleEditKey(OptionsState args)
	{
		bool result;
		if (!(result = base.TryHandleEditKey(args)))
		{
			if (!IsLocked() && GetWorkbook().AllowEditCommands && args.ReadMode() == Key.Delete)
			{
				ChartElementKind kind = GetSelectionState().GetElementKind();
				// Delete clears shapes only when Alt is up, edit commands are allowed, the chart
				// selection kind is Shape and the validator allows shape selection; the range
				// cleared is the validator's ShapeSelection.
				if (kind != ChartElementKind.None && kind == ChartElementKind.Shape && GetValidator().CanUseShapeSelection)
				{
					Command id = new ShapeRangeCommand.ClearShapesCommand(GetValidator().ShapeSelection);
					RunCommand(id, true);
					result = true;
				}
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
				// F6 reports handled only when Alt and Ctrl are up, Shift is down, the chart
				// explorer is allowed and a ChartExplorer pane is found; a null from FindPane
				// leaves the key unhandled.
				if (!IsLocked() && !IsObjectSelected() && IsEditing() && GetWorkbook().AllowChartExplorer && FindPane("ChartExplorer") != null)
				{
					result = true;
				}
			}
		}
		return result;
	}

	internal override void ProcessKey(OptionsState args)
	{
		// Starts as true, but every case below overwrites it, so the final value is the handler's
		// result; End, Home, F4, F5 and any unlisted key end as false.
		args.WriteTertiary(true);
		switch (args.ReadMode())
		{
		case Key.Escape:
			args.WriteTertiary(HandleEscape(args));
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
		case Key.Delete:
		case Key.C:
		case Key.V:
		case Key.X:
		case Key.Y:
		case Key.Z:
			args.WriteTertiary(TryHandleEditKey(args));
			break;
		case Key.F2:
		case Key.F3:
		case Key.F6:
		case Key.F9:
		case Key.F12:
			args.WriteTertiary(TryHandleFunctionKey(args));
			break;
		case Key.End:
		case Key.Home:
		case Key.F4:
		case Key.F5:
		default:
			args.WriteTertiary(false);
			break;
		}
	}

	internal override void ProcessMouseMove(TextState state)
	{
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
			// Reached only when the base found neither Ctrl down nor scroll lock on; for example
			// PageDown with Alt up calls ProcessRows(true, Step, true, 1), while PageUp passes
			// ScrollMode.None.
			GetOverlay().ProcessRows(unlocked, pageDown ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, true, 1);
			result = true;
		}
		return result;
	}

	private bool HandleArrowKey(OptionsState args)
	{
		// Arrow keys count as handled without moving anything when Alt and Shift are up; otherwise
		// they stay unhandled.
		if (!IsLocked() && !IsEditing())
		{
			return true;
		}
		return false;
	}

	private bool HandleEscape(OptionsState args)
	{
		ApplyAction(ActionKind.Keyboard, ActionFlags.None);
		return true;
	}

	private void ApplyAction(ActionKind kind, ActionFlags flags)
	{
		// Update is called before Sync, so Sync runs only after the keyboard action has been
		// passed to the builder for both cells and shapes.
		GetSheetView().Update(0, 0, kind, flags, Targets.Cells | Targets.Shapes);
		GetSheetView().Sync();
	}
}
