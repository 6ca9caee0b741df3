/*
 * Builds and drives a spreadsheet context menu whose concrete widgets come from a subclass.
 * InitializeMenuItems asks the subclass to create each item and separator, nests the four order
 * items under the Order item, and hands the ordered top-level list to AddItems. It must run before
 * UpdateMenuItems or ExecuteMenuItem, because both read the stored item fields. UpdateMenuItems
 * sets visibility, enabled state and captions from the active selection state, the selection
 * commands and the window's permissions, using a shape layout or a cell layout. ExecuteMenuItem
 * dispatches a clicked item by its Name string, and both methods hold the application window's
 * lock while they work.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

/// <summary>
/// Subclasses supply the toolkit-specific widgets through the three abstract factory methods; all
/// state logic and dispatch live here.
/// </summary>
internal abstract class ContextMenuBase
{

	#region Instance variables

	/// <summary>
	/// The only stored dependency: the getters below reach the workbook set context, command
	/// manager, selection commands, shape host and lock through it on every call.
	/// </summary>
	private IApplicationWindow applicationWindow;

	/// <summary>
	/// Item fields stay null until InitializeMenuItems runs, and UpdateMenuItems dereferences them
	/// without null checks.
	/// </summary>
	private IControlItem cutMenuItem;
	private IControlItem copyMenuItem;
	private IControlItem pasteMenuItem;
	private IControlItem pasteSpecialMenuItem;
	private IControlItem insertCellsMenuItem;
	private IControlItem deleteCellsMenuItem;
	private IControlItem clearContentsMenuItem;
	private IControlItem shapeOrderMenuItem;
	private IControlItem bringToFrontMenuItem;
	private IControlItem bringForwardMenuItem;
	private IControlItem sendToBackMenuItem;
	private IControlItem sendBackwardMenuItem;
	private IControlItem insertCommentMenuItem;
	private IControlItem editCommentMenuItem;
	private IControlItem deleteCommentsMenuItem;
	private IControlItem showCommentsMenuItem;
	private IControlItem hideCommentsMenuItem;
	/// <summary>
	/// Unlike the other separators, this one is kept in a field so that UpdateMenuItems can show or
	/// hide it along with the five comment items.
	/// </summary>
	private IControlItem commentsSeparator;
	private IControlItem gotoMenuItem;
	private IControlItem findReplaceMenuItem;
	private IControlItem workbookDesignerMenuItem;
	private IControlItem workbookExplorerMenuItem;
	private IControlItem rangeExplorerMenuItem;
	private IControlItem chartExplorerMenuItem;
	private IControlItem shapeExplorerMenuItem;
	private IControlItem hyperlinkMenuItem;
	private IControlItem buyNowMenuItem;
	private IControlItem aboutMenuItem;

	#endregion

	#region Constructors

	internal ContextMenuBase(IApplicationWindow window)
	{
		applicationWindow = window;
	}

	#endregion

	#region Instance Methods

	/// <summary>
	/// Reads CanEditWorkbook from the command manager's active validator on each call, so the
	/// answer follows the current selection state and nothing is cached.
	/// </summary>
	internal bool IsEditAllowed()
	{
		return GetActiveValidator().CanEditWorkbook;
	}

	/// <summary>
	/// Every state it sets is recomputed from the current selection on each call, so nothing
	/// depends on an earlier call's results.
	/// </summary>
	protected void UpdateMenuItems()
	{
		// The lock is taken before any state is read and released in finally, so an exception from
		// a getter or an item still frees it.
		this.AcquireLock();
		try
		{
			WorkbookSetContext workbookSetContext = GetWorkbookSetContext();
			SelectionState selectionState = GetActiveValidator();
			SelectionCommands selectionCommands = GetSelectionCommands();
			// to_show gates every edit command: when the window disallows edit commands, cut,
			// copy, paste, paste special, insert, delete, clear contents and find/replace are
			// disabled whatever the selection allows.
			bool to_show = GetApplicationWindow().AllowEditCommands;
			// Each clipboard item is tied to its own selection flag: cut to CanMoveSelection, copy
			// to CanSizeSelection and paste to CanCopySelection.
			this.cutMenuItem.SetEnabled(to_show && selectionState.CanMoveSelection);
			this.copyMenuItem.SetEnabled(to_show && selectionState.CanSizeSelection);
			this.pasteMenuItem.SetEnabled(to_show && selectionState.CanCopySelection);
			// Shape layout: cell-only items are hidden, the Order submenu is shown, and exactly
			// one of Chart Explorer or Shape Explorer is made visible.
			if (selectionState.HasShapeSelection)
			{
				this.pasteSpecialMenuItem.SetVisible(false);
				this.insertCellsMenuItem.SetVisible(false);
				this.deleteCellsMenuItem.SetVisible(false);
				this.clearContentsMenuItem.SetVisible(false);
				this.insertCommentMenuItem.SetVisible(false);
				this.editCommentMenuItem.SetVisible(false);
				this.deleteCommentsMenuItem.SetVisible(false);
				this.showCommentsMenuItem.SetVisible(false);
				this.hideCommentsMenuItem.SetVisible(false);
				this.commentsSeparator.SetVisible(false);
				this.shapeOrderMenuItem.SetVisible(true);
				this.findReplaceMenuItem.SetVisible(false);
				this.rangeExplorerMenuItem.SetVisible(false);
				this.hyperlinkMenuItem.SetVisible(false);
				// With an active chart, Chart Explorer replaces Shape Explorer, and each explorer
				// is enabled by its own window permission.
				if (selectionState.HasActiveChart)
				{
					this.chartExplorerMenuItem.SetEnabled(GetApplicationWindow().AllowChartExplorer);
					this.chartExplorerMenuItem.SetVisible(true);
					this.shapeExplorerMenuItem.SetVisible(false);
				}
				else
				{
					this.shapeExplorerMenuItem.SetEnabled(GetApplicationWindow().AllowShapeExplorer);
					this.shapeExplorerMenuItem.SetVisible(true);
					this.chartExplorerMenuItem.SetVisible(false);
				}
			}
			else
			{
				// Cell layout: cell items are shown, and the insert and delete captions are taken
				// from the selection commands on each update, so their text can change with the
				// selection.
				this.pasteSpecialMenuItem.SetEnabled(to_show && selectionState.CanPasteSelection);
				this.pasteSpecialMenuItem.SetVisible(true);
				this.insertCellsMenuItem.SetEnabled(to_show && selectionCommands.CanInsert());
				this.insertCellsMenuItem.Text = selectionCommands.GetInsertCaption();
				this.insertCellsMenuItem.SetVisible(true);
				this.deleteCellsMenuItem.SetEnabled(to_show && selectionCommands.CanDeleteSelection());
				this.deleteCellsMenuItem.Text = selectionCommands.GetDeleteCaption();
				this.deleteCellsMenuItem.SetVisible(true);
				this.clearContentsMenuItem.SetEnabled(to_show && selectionState.CanCopySelectionRange);
				this.clearContentsMenuItem.SetVisible(true);
				// Each comment item's visibility comes from a separate check: insert from
				// CanInsertShift, edit from CanDeleteCells, delete from CanFormat, show from
				// CanPaste and hide from CanInsertAtSelection.
				this.insertCommentMenuItem.SetVisible(selectionCommands.CanInsertShift());
				this.editCommentMenuItem.SetVisible(selectionCommands.CanDeleteCells());
				this.deleteCommentsMenuItem.SetVisible(selectionCommands.CanFormat());
				this.showCommentsMenuItem.SetVisible(selectionCommands.CanPaste());
				this.hideCommentsMenuItem.SetVisible(selectionCommands.CanInsertAtSelection());
				// The separator shows when at least one of the same five checks is true. For
				// example, if only CanPaste is true, Show Comments and the separator appear and
				// the other four comment items stay hidden.
				this.commentsSeparator.SetVisible(selectionCommands.CanInsertShift() || selectionCommands.CanDeleteCells() || selectionCommands.CanFormat() || selectionCommands.CanPaste() || selectionCommands.CanInsertAtSelection());
				this.findReplaceMenuItem.SetEnabled(to_show && selectionState.CanCopySelectionRange);
				this.findReplaceMenuItem.SetVisible(true);
				this.rangeExplorerMenuItem.SetEnabled(GetApplicationWindow().AllowRangeExplorer);
				this.rangeExplorerMenuItem.SetVisible(true);
				this.chartExplorerMenuItem.SetVisible(false);
				this.shapeExplorerMenuItem.SetVisible(false);
				this.shapeOrderMenuItem.SetVisible(false);
				// Hyperlink reuses the range explorer permission and also requires
				// IsRangeSelection.
				this.hyperlinkMenuItem.SetEnabled(GetApplicationWindow().AllowRangeExplorer && selectionCommands.IsRangeSelection());
				this.hyperlinkMenuItem.SetVisible(true);
			}
			// The items below are set the same way in both layouts. Go To and About are always
			// enabled, Workbook Designer is hidden rather than disabled, and for Workbook Explorer
			// only the enabled state is set.
			this.gotoMenuItem.SetEnabled(true);
			this.workbookDesignerMenuItem.SetVisible(GetApplicationWindow().AllowWorkbookDesigner);
			this.workbookExplorerMenuItem.SetEnabled(GetApplicationWindow().AllowWorkbookExplorer);
			// Buy Now is visible only when the workbook set context reports a trial.
			this.buyNowMenuItem.SetVisible(workbookSetContext.IsTrial());
			this.buyNowMenuItem.SetEnabled(true);
			this.aboutMenuItem.SetEnabled(true);
		}
		finally
		{
			this.ReleaseLock();
		}
	}

	#endregion

	#region Protected Methods

	#region Abstract methods

	/// <summary>
	/// Receives the top-level items in the order listed by InitializeMenuItems, including
	/// separators created inline there.
	/// </summary>
	protected abstract void AddItems(IControlItem[] items);

	/// <summary>
	/// The name argument is the string that ExecuteMenuItem later matches against Name, so it has
	/// to equal one of the case labels there.
	/// </summary>
	protected abstract IControlItem CreateMenuItem(Scope scope, string name, string text);

	protected abstract IControlItem CreateSeparator();

	#endregion

	/// <summary>
	/// Every name passed here except shapeOrderMenuItem has a matching case in ExecuteMenuItem. A
	/// Name with no case reaches the default branch, whose exception is caught and shown.
	/// </summary>
	internal virtual void InitializeMenuItems()
	{
		this.cutMenuItem = this.CreateMenuItem(Scope.Workbook, "cutMenuItem", "Cu&t");
		this.copyMenuItem = this.CreateMenuItem(Scope.Workbook, "copyMenuItem", "&Copy");
		this.pasteMenuItem = this.CreateMenuItem(Scope.Workbook, "pasteMenuItem", "&Paste");
		this.pasteSpecialMenuItem = this.CreateMenuItem(Scope.Workbook, "pasteSpecialMenuItem", "Paste &Special...");
		this.insertCellsMenuItem = this.CreateMenuItem(Scope.Workbook, "insertCellsMenuItem", "&Insert...");
		this.deleteCellsMenuItem = this.CreateMenuItem(Scope.Workbook, "deleteCellsMenuItem", "&Delete...");
		this.clearContentsMenuItem = this.CreateMenuItem(Scope.Workbook, "clearContentsMenuItem", "Clear Co&ntents");
		// The Order parent is the only item created with Scope.NoneScope; all others use
		// Scope.Workbook.
		this.shapeOrderMenuItem = this.CreateMenuItem(Scope.NoneScope, "shapeOrderMenuItem", "O&rder");
		this.bringToFrontMenuItem = this.CreateMenuItem(Scope.Workbook, "shapeOrderBringToFrontMenuItem", "Bring to Fron&t");
		this.sendToBackMenuItem = this.CreateMenuItem(Scope.Workbook, "shapeOrderSendToBackMenuItem", "Send to Bac&k");
		this.bringForwardMenuItem = this.CreateMenuItem(Scope.Workbook, "shapeOrderBringForwardMenuItem", "Bring &Forward");
		this.sendBackwardMenuItem = this.CreateMenuItem(Scope.Workbook, "shapeOrderSendBackwardMenuItem", "Send &Backward");
		this.insertCommentMenuItem = this.CreateMenuItem(Scope.Workbook, "insertCommentMenuItem", "Insert Co&mment");
		this.editCommentMenuItem = this.CreateMenuItem(Scope.Workbook, "editCommentMenuItem", "&Edit Comment");
		this.deleteCommentsMenuItem = this.CreateMenuItem(Scope.Workbook, "deleteCommentsMenuItem", "Delete Co&mments");
		this.showCommentsMenuItem = this.CreateMenuItem(Scope.Workbook, "showCommentsMenuItem", "S&how Comments");
		this.hideCommentsMenuItem = this.CreateMenuItem(Scope.Workbook, "hideCommentsMenuItem", "&Hide Comments");
		// Created once and stored so that its visibility can be toggled; the other three
		// separators are created inline in the AddItems list and never referenced again.
		this.commentsSeparator = this.CreateSeparator();
		this.gotoMenuItem = this.CreateMenuItem(Scope.Workbook, "gotoMenuItem", "&Go To...");
		this.findReplaceMenuItem = this.CreateMenuItem(Scope.Workbook, "findReplaceMenuItem", "&Find and Replace...");
		this.workbookDesignerMenuItem = this.CreateMenuItem(Scope.Workbook, "workbookDesignerMenuItem", "Workbook Designer...");
		this.workbookExplorerMenuItem = this.CreateMenuItem(Scope.Workbook, "workbookExplorerMenuItem", "Workbook Explorer...");
		this.rangeExplorerMenuItem = this.CreateMenuItem(Scope.Workbook, "rangeExplorerMenuItem", "Range Explorer...");
		this.chartExplorerMenuItem = this.CreateMenuItem(Scope.Workbook, "chartExplorerMenuItem", "Chart Explorer...");
		this.shapeExplorerMenuItem = this.CreateMenuItem(Scope.Workbook, "shapeExplorerMenuItem", "Shape Explorer...");
		this.hyperlinkMenuItem = this.CreateMenuItem(Scope.Workbook, "hyperlinkMenuItem", "Hyperlink...");
		this.buyNowMenuItem = this.CreateMenuItem(Scope.Workbook, "buyNowMenuItem", "Buy Now...");
		this.aboutMenuItem = this.CreateMenuItem(Scope.Workbook, "aboutMenuItem", "SpreadsheetGear...");
		// The four order items are left out of the top-level list and are reachable only through
		// the Order item's sub-items.
		this.AttachSubItems(this.shapeOrderMenuItem, new IControlItem[] { this.bringToFrontMenuItem, this.sendToBackMenuItem, this.bringForwardMenuItem, this.sendBackwardMenuItem});
		this.AddItems(new IControlItem[] { 
											 this.cutMenuItem, 
											 this.copyMenuItem, 
											 this.pasteMenuItem, 
											 this.pasteSpecialMenuItem, 
											 this.CreateSeparator(), 
											 this.insertCellsMenuItem, 
											 this.deleteCellsMenuItem, 
											 this.clearContentsMenuItem, 
											 this.shapeOrderMenuItem, 
											 this.commentsSeparator, 
											 this.insertCommentMenuItem, 
											 this.editCommentMenuItem, 
											 this.deleteCommentsMenuItem,
											 this.showCommentsMenuItem,
											 this.hideCommentsMenuItem, 
											 this.CreateSeparator(), 
											 this.gotoMenuItem,
											 this.findReplaceMenuItem,
											 this.rangeExplorerMenuItem,
											 this.chartExplorerMenuItem,
											 this.shapeExplorerMenuItem,
											 this.workbookExplorerMenuItem,
											 this.workbookDesignerMenuItem,
											 this.CreateSeparator(),
											 this.hyperlinkMenuItem,
											 this.buyNowMenuItem,
											 this.aboutMenuItem
										 } 
			);
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// A null parent is skipped, so the sub-items are not attached anywhere when the Order item is
	/// null.
	/// </summary>
	private void AttachSubItems(IControlItem parent,  IControlItem[] subItems)
	{
		if (parent != null)
		{
			parent.SetItems(subItems);
		}
	}

	/// <summary>
	/// item is typed object. Anything that is not an IControlItem, or whose Name has no case,
	/// raises an exception that the catch below passes to ShowException, so no exception reaches
	/// the caller.
	/// </summary>
	protected void ExecuteMenuItem(object item)
	{
		this.AcquireLock();
		try
		{
			if (item is IControlItem)
			{
				IControlItem menuItem = item as IControlItem;
				string itemName = menuItem.Name;
				// Dispatch compares the Name string, not the stored field references, so these
				// labels must stay in step with the names in InitializeMenuItems.
				switch (itemName)
				{
					case "insertCellsMenuItem":
						this.GetSelectionCommands().InsertSelection(this.GetDialogOwner());
						break;

					case "buyNowMenuItem":
						CommonHelpers.OpenPurchasePage();
						break;

					case "gotoMenuItem":
						this.ShowDialog("GotoDialog");
						break;

					case "pasteMenuItem":
						this.GetApplicationWindow().Paste();
						break;

					case "shapeOrderSendBackwardMenuItem":
						// The four order helpers call AcquireLock again while this method already
						// holds the lock, so they nest a second GetLock/ReleaseLock pair inside
						// the outer one.
						this.SendBackward();
						break;

					case "workbookDesignerMenuItem":
						// Workbook Designer wraps the window's current active sheet through the
						// shape host.
						this.GetShapeHost().Wrap(this.GetActiveSheet());
						break;

					case "hideCommentsMenuItem":
						// Hide Comments calls SetLocked(false), and Show Comments below calls
						// SetLocked(true).
						this.GetSelectionCommands().SetLocked(false);
						break;

					case "pasteSpecialMenuItem":
						this.ShowDialog("PasteSpecialDialog");
						break;

					case "aboutMenuItem":
						// About commits through the shape host.
						this.GetShapeHost().Commit();
						break;

					case "copyMenuItem":
						this.GetApplicationWindow().Copy();
						break;

					case "deleteCellsMenuItem":
						this.GetSelectionCommands().DeleteSelection(this.GetDialogOwner());
						break;

					case "deleteCommentsMenuItem":
						this.GetSelectionCommands().ClearFormats();
						break;

					case "chartExplorerMenuItem":
						this.ShowDialog("ChartExplorer");
						break;

					case "hyperlinkMenuItem":
						this.GetSelectionCommands().InsertHyperlink(this.GetDialogOwner());
						break;

					case "findReplaceMenuItem":
						this.ShowDialog("FindReplaceDialog");
						break;

					case "shapeExplorerMenuItem":
						this.ShowDialog("ShapeExplorer");
						break;

					case "clearContentsMenuItem":
						// Clear Contents is the only item run as a command object: it is built for
						// the current selection range and executed by the window, and the bool
						// result is discarded.
						this.ExecuteCommand(this.GetCommandManager().CreateCommandClearContents(this.GetSelectionRange()));
						break;

					case "showCommentsMenuItem":
						this.GetSelectionCommands().SetLocked(true);
						break;

					case "rangeExplorerMenuItem":
						this.ShowDialog("RangeExplorer");
						break;

					case "editCommentMenuItem":
						this.GetSelectionCommands().SelectComment();
						break;

					case "shapeOrderSendToBackMenuItem":
						this.SendToBack();
						break;

					case "workbookExplorerMenuItem":
						this.ShowDialog("WorkbookExplorer");
						break;

					case "cutMenuItem":
						this.GetApplicationWindow().Cut();
						break;

					case "shapeOrderBringForwardMenuItem":
						this.BringForward();
						break;

					case "insertCommentMenuItem":
						this.GetSelectionCommands().InsertNote();
						break;

					case "shapeOrderBringToFrontMenuItem":
						this.BringToFront();
						break;

					default:
						throw new System.Exception("Not Implemented Menu: " + menuItem.Name);
				}
			}
			else
			{
				throw new Exception("ContextMenu: Command Not Implemented!");
			}
		}
		catch (Exception exception1)
		{
			this.GetWorkbookSetContext().ShowException(exception1);
		}
		finally
		{
			this.ReleaseLock();
		}
	}


	/// <summary>
	/// Each getter from here on reads through applicationWindow on every call and caches nothing,
	/// so results follow the window's current sheet, selection and context.
	/// </summary>
	private SpreadsheetGear.ISheet GetActiveSheet()
	{
		return GetApplicationWindow().ActiveSheet;
	}

	private SelectionState GetActiveValidator()
	{
		return GetCommandManager().ActiveValidator;
	}

	private SpreadsheetGear.Commands.CommandManager GetCommandManager()
	{
		return GetWorkbookSetContext().GetCommandManager();
	}

	private IShapeHost GetShapeHost()
	{
		return GetApplicationWindow().GetShapeHost();
	}

	private object GetDialogOwner()
	{
		return GetApplicationWindow().GetOwner();
	}

	private SpreadsheetGear.IRange GetSelectionRange()
	{
		return this.GetActiveValidator().SelectionRange;
	}

	private SelectionCommands GetSelectionCommands()
	{
		return GetWorkbookSetContext().GetSelectionTracker();
	}

	/// <summary>
	/// Only the four order helpers use this, and they call the result without a null check.
	/// </summary>
	private SpreadsheetGear.Shapes.IShapeRange GetShapeSelection()
	{
		return this.GetActiveValidator().ShapeSelection;
	}

	private ViewControllerBase GetViewController()
	{
		return GetApplicationWindow().GetViewController();
	}

	private WorkbookSetContext GetWorkbookSetContext()
	{
		return GetApplicationWindow().GetWorkbookSetContext();
	}

	private IApplicationWindow GetApplicationWindow()
	{
		return applicationWindow;
	}

	/// <summary>
	/// Each order helper wraps one shape-range call in its own lock pair, independent of any lock
	/// the caller holds.
	/// </summary>
	private void BringToFront()
	{
		AcquireLock();
		try
		{
			GetShapeSelection().BringToFront();
		}
		finally
		{
			ReleaseLock();
		}
	}

	private void SendToBack()
	{
		AcquireLock();
		try
		{
			GetShapeSelection().SendToBack();
		}
		finally
		{
			ReleaseLock();
		}
	}

	private void BringForward()
	{
		AcquireLock();
		try
		{
			GetShapeSelection().BringForward();
		}
		finally
		{
			ReleaseLock();
		}
	}

	private void SendBackward()
	{
		AcquireLock();
		try
		{
			GetShapeSelection().SendBackward();
		}
		finally
		{
			ReleaseLock();
		}
	}

	/// <summary>
	/// Runs the command through the application window and returns the window's result.
	/// </summary>
	private bool ExecuteCommand(Command command)
	{
		return this.GetApplicationWindow().Execute(command);
	}

	/// <summary>
	/// Every call site in this class pairs this with ReleaseLock inside a finally block.
	/// </summary>
	private void AcquireLock()
	{
		GetApplicationWindow().GetLock();
	}

	private void ReleaseLock()
	{
		this.GetApplicationWindow().ReleaseLock();
	}

	/// <summary>
	/// dialogName is one of the string keys passed from ExecuteMenuItem, and the dialog is parented
	/// to GetDialogOwner. No caller here uses the returned bounds.
	/// </summary>
	private IWindowBounds ShowDialog(string dialogName)
	{
		return GetWorkbookSetContext().ShowExplorer(this.GetDialogOwner(), dialogName);
	}

	#endregion

}
