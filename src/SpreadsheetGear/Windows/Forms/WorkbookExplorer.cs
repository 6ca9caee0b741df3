using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Explorer of the workbook set: its workbooks, their sheets, defined names, outline and page
	/// setup. Sheets are moved and copied by dragging, and sheets and names renamed in place.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class WorkbookExplorer : TreeNavigationForm
	{
		private WorkbookTreeNode.WorkbookSetNode rootNode;
		private SplitContainer splitContainer;
		private TreeView treeView;
		private Panel mainPanel;
		private FlowLayoutPanel flowLayoutPanelButtons;
		private Button buttonClose;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel statusLabel;
		private ContextMenuStrip contextMenuStrip;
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
		private ToolStripMenuItem deleteMenuItem;

		/// <summary>
		/// The root node adds itself to the tree; it is selected, and the end of the tree update
		/// shows its panel.
		/// </summary>
		internal WorkbookExplorer(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			BeginSuspend();
			try
			{
				SetUpdating(true);
				try
				{
					this.rootNode = new WorkbookTreeNode.WorkbookSetNode(this, workbookSet);
					this.rootNode.Expand();
					SelectNode(this.rootNode);
				}
				finally
				{
					EndTreeUpdate();
				}
			}
			finally
			{
				EndSuspend();
			}
		}

		internal override Panel MainPanel
		{
			get { return this.mainPanel; }
		}

		internal override SplitContainer SplitContainer
		{
			get { return this.splitContainer; }
		}

		internal override ToolStripStatusLabel StatusLabel
		{
			get { return this.statusLabel; }
		}

		internal override TreeView TreeView
		{
			get { return this.treeView; }
		}

		/// <summary>
		/// A change in the workbook set brings the workbook, sheet and defined name nodes in line
		/// with the set and reloads the panel shown.
		/// </summary>
		internal override void OnUIStateChange(HostEventArgs e)
		{
			switch (e.GetKind())
			{
				case EventKind.Calculate:
				case EventKind.ScrollPositionChanged:
				case EventKind.WindowInfoChanging:
					return;
			}
			SetUpdating(true);
			try
			{
				this.rootNode.SyncWorkbooks();
				this.rootNode.UpdateWorkbookNodes();
				this.rootNode.UpdateWorkbookChildren();
				if (GetSelectedNode() == null)
					SelectNode(this.rootNode);
			}
			finally
			{
				EndTreeUpdate();
			}
		}

		/// <summary>
		/// Shows the actions the selected node offers; the menu does not open when it offers none.
		/// </summary>
		private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			WorkbookTreeNode node = (WorkbookTreeNode)GetSelectedNode();
			if (node == null)
			{
				e.Cancel = true;
				return;
			}
			BeginSuspend();
			try
			{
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
				this.deleteMenuItem.Visible = node.CanPaste();
				this.deleteMenuItem.Enabled = node.CanDelete();
			}
			finally
			{
				EndSuspend();
			}
			e.Cancel = !(this.newWorkbookMenuItem.Visible || this.openWorkbookMenuItem.Visible || this.newWorksheetMenuItem.Visible || this.saveMenuItem.Visible || this.saveAsMenuItem.Visible || this.closeMenuItem.Visible || this.insertWorksheetMenuItem.Visible || this.copySheetMenuItem.Visible || this.hideSheetMenuItem.Visible || this.newDefinedNameMenuItem.Visible || this.renameMenuItem.Visible || this.deleteMenuItem.Visible);
		}

		private void MenuItem_Click(object sender, EventArgs e)
		{
			WorkbookTreeNode node = (WorkbookTreeNode)GetSelectedNode();
			if (node == null)
				return;
			BeginSuspend();
			try
			{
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
				else if (sender == this.deleteMenuItem)
					node.OnSelected();
			}
			finally
			{
				EndSuspend();
			}
		}

		private void Close_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeComponent()
		{
			this.splitContainer = new SplitContainer();
			this.treeView = new TreeView();
			this.mainPanel = new Panel();
			this.flowLayoutPanelButtons = new FlowLayoutPanel();
			this.buttonClose = new Button();
			this.statusStrip = new StatusStrip();
			this.statusLabel = new ToolStripStatusLabel();
			this.contextMenuStrip = new ContextMenuStrip();
			this.newWorkbookMenuItem = new ToolStripMenuItem();
			this.openWorkbookMenuItem = new ToolStripMenuItem();
			this.newWorksheetMenuItem = new ToolStripMenuItem();
			this.saveMenuItem = new ToolStripMenuItem();
			this.saveAsMenuItem = new ToolStripMenuItem();
			this.closeMenuItem = new ToolStripMenuItem();
			this.insertWorksheetMenuItem = new ToolStripMenuItem();
			this.copySheetMenuItem = new ToolStripMenuItem();
			this.hideSheetMenuItem = new ToolStripMenuItem();
			this.newDefinedNameMenuItem = new ToolStripMenuItem();
			this.renameMenuItem = new ToolStripMenuItem();
			this.deleteMenuItem = new ToolStripMenuItem();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.flowLayoutPanelButtons.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = DockStyle.Fill;
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Panel1.Controls.Add(this.treeView);
			this.splitContainer.Panel2.Controls.Add(this.mainPanel);
			this.splitContainer.Size = new Size(612, 320);
			this.splitContainer.SplitterDistance = 180;
			this.splitContainer.TabIndex = 0;
			// 
			// treeView
			// 
			this.treeView.ContextMenuStrip = this.contextMenuStrip;
			this.treeView.Dock = DockStyle.Fill;
			this.treeView.HideSelection = false;
			this.treeView.Name = "treeView";
			this.treeView.TabIndex = 0;
			this.treeView.AfterCollapse += new TreeViewEventHandler(this.TreeView_AfterCollapse);
			this.treeView.AfterExpand += new TreeViewEventHandler(this.TreeView_AfterExpand);
			this.treeView.AfterSelect += new TreeViewEventHandler(this.TreeView_AfterSelect);
			this.treeView.MouseDown += new MouseEventHandler(this.TreeView_MouseDown);
			this.treeView.MouseUp += new MouseEventHandler(this.TreeView_MouseUp);
			this.treeView.LabelEdit = true;
			this.treeView.BeforeLabelEdit += new NodeLabelEditEventHandler(this.ValidateLabelEdit);
			this.treeView.AfterLabelEdit += new NodeLabelEditEventHandler(this.CommitLabelEdit);
			this.treeView.AllowDrop = true;
			this.treeView.ItemDrag += new ItemDragEventHandler(this.StartNodeDrag);
			this.treeView.DragOver += new DragEventHandler(this.DragOverNode);
			this.treeView.DragDrop += new DragEventHandler(this.DropNode);
			// 
			// mainPanel
			// 
			this.mainPanel.AutoScroll = true;
			this.mainPanel.Dock = DockStyle.Fill;
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.TabIndex = 0;
			// 
			// flowLayoutPanelButtons
			// 
			this.flowLayoutPanelButtons.AutoSize = true;
			this.flowLayoutPanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanelButtons.Controls.AddRange(new Control[] { this.buttonClose });
			this.flowLayoutPanelButtons.Dock = DockStyle.Bottom;
			this.flowLayoutPanelButtons.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
			this.flowLayoutPanelButtons.Padding = new Padding(5);
			this.flowLayoutPanelButtons.TabIndex = 1;
			// 
			// buttonClose
			// 
			this.buttonClose.AutoSize = true;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.MinimumSize = new Size(75, 0);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Text = "Close";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new EventHandler(this.Close_Click);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new ToolStripItem[] { this.statusLabel });
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.TabIndex = 2;
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Spring = true;
			this.statusLabel.Text = "Ready";
			this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new ToolStripItem[] { this.newWorkbookMenuItem, this.openWorkbookMenuItem, this.newWorksheetMenuItem, this.saveMenuItem, this.saveAsMenuItem, this.closeMenuItem, this.insertWorksheetMenuItem, this.copySheetMenuItem, this.hideSheetMenuItem, this.newDefinedNameMenuItem, this.renameMenuItem, this.deleteMenuItem });
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Opening += new CancelEventHandler(this.ContextMenuStrip_Opening);
			this.newWorkbookMenuItem.Name = "newWorkbookMenuItem";
			this.newWorkbookMenuItem.Text = "&New Workbook";
			this.newWorkbookMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.openWorkbookMenuItem.Name = "openWorkbookMenuItem";
			this.openWorkbookMenuItem.Text = "&Open Workbook...";
			this.openWorkbookMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.newWorksheetMenuItem.Name = "newWorksheetMenuItem";
			this.newWorksheetMenuItem.Text = "New &Worksheet";
			this.newWorksheetMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.saveMenuItem.Name = "saveMenuItem";
			this.saveMenuItem.Text = "&Save";
			this.saveMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.saveAsMenuItem.Name = "saveAsMenuItem";
			this.saveAsMenuItem.Text = "Save &As...";
			this.saveAsMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.closeMenuItem.Name = "closeMenuItem";
			this.closeMenuItem.Text = "&Close";
			this.closeMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.insertWorksheetMenuItem.Name = "insertWorksheetMenuItem";
			this.insertWorksheetMenuItem.Text = "&Insert Worksheet";
			this.insertWorksheetMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.copySheetMenuItem.Name = "copySheetMenuItem";
			this.copySheetMenuItem.Text = "Cop&y";
			this.copySheetMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.hideSheetMenuItem.Name = "hideSheetMenuItem";
			this.hideSheetMenuItem.Text = "&Hide";
			this.hideSheetMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.newDefinedNameMenuItem.Name = "newDefinedNameMenuItem";
			this.newDefinedNameMenuItem.Text = "New &Defined Name";
			this.newDefinedNameMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.renameMenuItem.Name = "renameMenuItem";
			this.renameMenuItem.Text = "Rena&me";
			this.renameMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.deleteMenuItem.Name = "deleteMenuItem";
			this.deleteMenuItem.Text = "&Delete";
			this.deleteMenuItem.Click += new EventHandler(this.MenuItem_Click);
			// 
			// WorkbookExplorer
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(612, 385);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.flowLayoutPanelButtons);
			this.Controls.Add(this.statusStrip);
			this.MinimumSize = new Size(400, 300);
			this.Name = "WorkbookExplorer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Workbook Explorer";
			this.Load += new EventHandler(this.Form_Load);
			this.Shown += new EventHandler(this.Form_Shown);
			this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
			this.FormClosed += new FormClosedEventHandler(this.Form_Closed);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.flowLayoutPanelButtons.ResumeLayout(false);
			this.flowLayoutPanelButtons.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
