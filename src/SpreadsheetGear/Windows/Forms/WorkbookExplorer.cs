using System;
using System.ComponentModel;
using System.Windows.Forms;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Explorer of the workbook set: its workbooks, their sheets, defined names, outline and page
	/// setup. Sheets are moved and copied by dragging, and sheets and names renamed in place.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class WorkbookExplorer : ExplorerFormBase
	{
		private WorkbookTreeNode.WorkbookSetNode rootNode;
		private ToolStripMenuItem newWorkbookMenuItem;
		private ToolStripMenuItem openWorkbookMenuItem;
		private ToolStripMenuItem newWorksheetMenuItem;
		private ToolStripMenuItem saveMenuItem;
		private ToolStripMenuItem saveAsMenuItem;
		private ToolStripMenuItem closeMenuItem;
		private ToolStripMenuItem insertWorksheetMenuItem;
		private ToolStripMenuItem copySheetMenuItem;
		private ToolStripMenuItem hideSheetMenuItem;
		private ToolStripMenuItem newDefinedNameMenuItem;
		private ToolStripMenuItem renameMenuItem;

		/// <summary>
		/// The workbook set's explorer, hidden from IntelliSense by EditorBrowsable(Never).
		/// </summary>
		internal WorkbookExplorer(IWorkbookSet workbookSet) : base(workbookSet, "WorkbookExplorer", "Workbook Explorer")
		{
			TreeView treeView = this.TreeView;
			// TreeView raises the label-edit events only while LabelEdit is true.
			treeView.LabelEdit = true;
			treeView.BeforeLabelEdit += new NodeLabelEditEventHandler(this.ValidateLabelEdit);
			treeView.AfterLabelEdit += new NodeLabelEditEventHandler(this.CommitLabelEdit);
			// DragOver and DragDrop are raised only while AllowDrop is true.
			treeView.AllowDrop = true;
			treeView.ItemDrag += new ItemDragEventHandler(this.StartNodeDrag);
			treeView.DragOver += new DragEventHandler(this.DragOverNode);
			treeView.DragDrop += new DragEventHandler(this.DropNode);
			// The & marks the access key. The letters N, O, W, S, A, C, I, Y, H, D and M stay
			// distinct within this menu.
			this.newWorkbookMenuItem = AddMenuItem("newWorkbookMenuItem", "&New Workbook");
			this.openWorkbookMenuItem = AddMenuItem("openWorkbookMenuItem", "&Open Workbook...");
			this.newWorksheetMenuItem = AddMenuItem("newWorksheetMenuItem", "New &Worksheet");
			this.saveMenuItem = AddMenuItem("saveMenuItem", "&Save");
			this.saveAsMenuItem = AddMenuItem("saveAsMenuItem", "Save &As...");
			this.closeMenuItem = AddMenuItem("closeMenuItem", "&Close");
			this.insertWorksheetMenuItem = AddMenuItem("insertWorksheetMenuItem", "&Insert Worksheet");
			this.copySheetMenuItem = AddMenuItem("copySheetMenuItem", "Cop&y");
			this.hideSheetMenuItem = AddMenuItem("hideSheetMenuItem", "&Hide");
			this.newDefinedNameMenuItem = AddMenuItem("newDefinedNameMenuItem", "New &Defined Name");
			this.renameMenuItem = AddMenuItem("renameMenuItem", "Rena&me");
			// rootNode is assigned only when ShowRootNode calls this lambda. RefreshNodes and the
			// menu handlers need it set.
			ShowRootNode(() => this.rootNode = new WorkbookTreeNode.WorkbookSetNode(this, workbookSet));
		}

		/// <summary>
		/// Brings the workbook, sheet and defined name nodes in line with the set.
		/// </summary>
		internal override void RefreshNodes()
		{
			this.rootNode.SyncWorkbooks();
			this.rootNode.UpdateWorkbookNodes();
			this.rootNode.UpdateWorkbookChildren();
		}

		internal override void UpdateMenuItems(ExplorerNode selected)
		{
			// The cast throws InvalidCastException unless the selected node is a WorkbookTreeNode.
			WorkbookTreeNode node = (WorkbookTreeNode)selected;
			// Visible and Enabled are set for every item on each call, so nothing carries over
			// from the previous selection.
			this.newWorkbookMenuItem.Visible = node.IsRootLevel();
			this.newWorkbookMenuItem.Enabled = node.CanAddWorkbook();
			this.openWorkbookMenuItem.Visible = node.CanCopyWorkbook();
			this.openWorkbookMenuItem.Enabled = node.CanRefreshWorkbooks();
			this.newWorksheetMenuItem.Visible = node.IsWorkbookLevel();
			this.newWorksheetMenuItem.Enabled = node.CanDeleteWorkbook();
			this.saveMenuItem.Visible = node.CanOpen();
			this.saveMenuItem.Enabled = node.CanClose();
			this.saveAsMenuItem.Visible = node.CanOpen();
			this.saveAsMenuItem.Enabled = node.CanClose();
			this.closeMenuItem.Visible = node.CanCut();
			this.closeMenuItem.Enabled = node.CanCopy();
			this.insertWorksheetMenuItem.Visible = node.CanInsertSheet();
			this.insertWorksheetMenuItem.Enabled = node.CanInsertSheetAtEnd();
			this.copySheetMenuItem.Visible = node.IsSheetLevel();
			this.copySheetMenuItem.Enabled = node.CanEditSheetStructure();
			this.hideSheetMenuItem.Visible = node.CanMoveSheet();
			this.hideSheetMenuItem.Enabled = node.CanHideSheet();
			this.newDefinedNameMenuItem.Visible = node.IsDefinedNamesLevel();
			this.newDefinedNameMenuItem.Enabled = node.CanAddDefinedName();
			this.renameMenuItem.Visible = node.CanExport();
			this.renameMenuItem.Enabled = node.CanRefresh();
		}

		internal override void OnMenuItemClick(object sender, ExplorerNode selected)
		{
			WorkbookTreeNode node = (WorkbookTreeNode)selected;
			// sender is compared by reference with the stored items. A click from any other item
			// does nothing.
			if (sender == this.newWorkbookMenuItem)
				node.AddWorkbook();
			else if (sender == this.openWorkbookMenuItem)
				node.AddWorkbooksFromQueue();
			else if (sender == this.newWorksheetMenuItem)
				node.AddWorksheet();
			else if (sender == this.saveMenuItem)
				node.OnStateChanged(false, false);
			else if (sender == this.saveAsMenuItem)
				node.OnStateChanged(true, false);
			else if (sender == this.closeMenuItem)
				node.OnActivate();
			else if (sender == this.insertWorksheetMenuItem)
				node.InsertWorksheet();
			else if (sender == this.copySheetMenuItem)
				node.CopySheet();
			else if (sender == this.hideSheetMenuItem)
				node.HideSheet();
			else if (sender == this.newDefinedNameMenuItem)
				node.AddDefinedName();
			else if (sender == this.renameMenuItem)
				BeginNodeEdit(node);
		}
	}
}
