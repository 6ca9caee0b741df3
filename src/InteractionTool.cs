/*
 * Base for pointer tools that work on a sheet view. Each tool keeps the SheetInputHandler given to
 * its constructor and reaches the host window, the view controller, the command manager and the
 * pointer coordinates through it. A parent link lets tools be chained. Subclasses must implement
 * CanHandle. The event hooks are empty, and TryGetChildTool and TryGetNextTool yield null, so
 * overrides can call the base first. ResolveResult returns the default cursor for the two bottom
 * corners only.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.AutoCorrect;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Formulas;
using SpreadsheetGear.Formatting;
using SpreadsheetGear.Atf;
using SpreadsheetGear.Data;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Windows.Controls;
using SpreadsheetGear.Windows.Controls.Cells;
using SpreadsheetGear.Windows.Printing;

using SpreadsheetGear.Dialogs;

internal abstract class InteractionTool
{
	/// <summary>
	/// Every accessor reads through this handler; it is assigned only in the constructor.
	/// </summary>
	private SheetInputHandler inputHandler;

	/// <summary>
	/// Null until SetParentTool is called.
	/// </summary>
	private InteractionTool parentTool;

	[System.Runtime.CompilerServices.SpecialName]
	internal SelectionState GetActiveValidator()
	{
		// Resolved through three calls each time: selection tracker, then its command manager,
		// then ActiveValidator.
		return this.GetCommandManager().ActiveValidator;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CommandManager GetCommandManager()
	{
		return this.GetSelectionTracker().GetCommandManager();
	}

	/// <summary>
	/// The base is never suspended; SheetTool overrides this from its context.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal virtual bool IsSuspended()
	{
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsSheetReadOnly()
	{
		return this.GetContext().IsInteractive();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetToolResult(CursorKind cursor)
	{
		this.GetContext().ApplyCommand(cursor);
	}

	/// <summary>
	/// These read the handler's pointer fields. GetFirstRow and GetLastRow give the start pair
	/// (StartX, StartY), GetFirstColumn and GetCellCount the delta pair (DeltaX, DeltaY), and
	/// GetVisibleRowCount and GetVisibleColumnCount the current pair (CurrentX, CurrentY).
	/// HyperlinkTool and ThresholdDragTool use them as these coordinate pairs.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal int GetFirstRow()
	{
		return this.GetContext().StartX();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLastRow()
	{
		return this.GetContext().StartY();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetFirstColumn()
	{
		return this.GetContext().DeltaX();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLastColumn()
	{
		// Returns LastDeltaX, which is separate from the DeltaX that GetFirstColumn returns.
		return this.GetContext().LastDeltaX();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetCellCount()
	{
		return this.GetContext().DeltaY();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetVisibleRowCount()
	{
		return this.GetContext().CurrentX();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetVisibleColumnCount()
	{
		return this.GetContext().CurrentY();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellEditController GetRangeInfo()
	{
		return this.GetContext().ActiveContext();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsSelectionActive()
	{
		return this.GetContext().IsDragging();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetInputHandler GetContext()
	{
		return this.inputHandler;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal InteractionTool GetParentTool()
	{
		return this.parentTool;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetParentTool(InteractionTool parent)
	{
		this.parentTool = parent;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsInEditMode()
	{
		return this.GetContext().IsSecondaryMode();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ViewControllerBase GetCellEditor()
	{
		return this.GetContext().Layout();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsRangeLocked()
	{
		return this.GetContext().CanScroll();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal WorkbookSetContext GetSelectionTracker()
	{
		return this.GetContext().Viewport();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IApplicationWindow GetLockManager()
	{
		return this.GetContext().Host();
	}

	/// <summary>
	/// Runs the command on the view controller from the handler's Layout; the second argument
	/// passes through unchanged.
	/// </summary>
	internal bool ExecuteCommand(Command command, bool A_1)
	{
		return this.GetCellEditor().ExecuteCommand(command, A_1);
	}

	internal virtual CursorKind GetDefaultResult(SlotLayout A_0)
	{
		return CursorKind.Arrow;
	}

	/// <summary>
	/// A corner other than BottomLeft or BottomRight yields CursorKind.Default. BottomRight, for
	/// example, falls through to GetDefaultResult, which HyperlinkTool overrides to choose between
	/// the tab cursors.
	/// </summary>
	internal virtual CursorKind ResolveResult(SlotLayout args, Corner2 corner)
	{
		if (corner != Corner2.BottomLeft && corner != Corner2.BottomRight)
		{
			return CursorKind.Default;
		}
		return this.GetDefaultResult(args);
	}

	/// <summary>
	/// Decides whether a pointer position belongs to this tool; AlwaysAllowedTool always accepts,
	/// and HyperlinkTool tests the tab bar bounds.
	/// </summary>
	internal abstract bool CanHandle(SlotLayout A_0);

	internal InteractionTool(SheetInputHandler handler)
	{
		this.inputHandler = handler;
	}

	/// <summary>
	/// Takes the host window's lock; ReleaseLock4 releases it through the same host.
	/// </summary>
	internal void AcquireLock()
	{
		this.GetLockManager().GetLock();
	}

	/// <summary>
	/// Passes the targets to the view controller's NotifyHost; ExecuteCommandWithOptions adds dirty
	/// flags through NotifyWithFlags.
	/// </summary>
	internal void ExecuteCommandKind(Targets A_0)
	{
		this.GetCellEditor().NotifyHost(A_0);
	}

	internal void ExecuteCommandWithOptions(Targets A_0, DirtyFlags A_1)
	{
		this.GetCellEditor().NotifyWithFlags(A_0, A_1);
	}

	internal virtual void OnPointerDown(SlotLayout A_0)
	{
	}

	internal virtual void OnPointerUp(SlotLayout A_0)
	{
	}

	/// <summary>
	/// Sets tool to null so that overrides calling the base first keep null unless they assign a
	/// tool.
	/// </summary>
	internal virtual void TryGetChildTool(SlotLayout args, out InteractionTool tool)
	{
		tool = null;
	}

	internal virtual void OnScroll(int A_0)
	{
	}

	internal virtual void OnPointerMove(SlotLayout A_0)
	{
	}

	internal virtual void OnActivate()
	{
	}

	internal virtual void OnRefresh(EventArgs A_0)
	{
	}

	internal virtual void OnSelectionChanged(SlotLayout A_0)
	{
	}

	/// <summary>
	/// Null by default; overrides such as HyperlinkTool call this first and then update hover.
	/// </summary>
	internal virtual void TryGetNextTool(SlotLayout args, out InteractionTool tool)
	{
		tool = null;
	}

	/// <summary>
	/// Returns the args as is; ObjectTool replaces them with an offset from its builder.
	/// </summary>
	internal virtual SlotLayout TransformArgs(SlotLayout args)
	{
		return args;
	}

	internal virtual void OnDeactivate()
	{
	}

	internal void ReleaseLock4()
	{
		this.GetLockManager().ReleaseLock();
	}

	/// <summary>
	/// Shows the workbook set's explorer for the host's owner with the given name and returns the
	/// window bounds it reports.
	/// </summary>
	internal IWindowBounds FindNamedRange(string name)
	{
		return this.GetSelectionTracker().ShowExplorer(this.GetLockManager().GetOwner(), name);
	}
}
