using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// What the explorers share: the node tree beside the panel of the selected node, the Close
	/// button, the status line, and the tree's context menu, whose last item is Delete.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class ExplorerFormBase : TreeNavigationForm
	{
		private ExplorerNode rootNode;
		private SplitContainer splitContainer;
		private TreeView treeView;
		private Panel mainPanel;
		private FlowLayoutPanel flowLayoutPanelButtons;
		private Button buttonClose;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel statusLabel;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem deleteMenuItem;

		internal ExplorerFormBase(IWorkbookSet workbookSet, string name, string text) : base(workbookSet)
		{
			InitializeComponent(name, text);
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
		/// Creates the root node, which adds itself to the tree, expands and selects it; the end of
		/// the tree update shows its panel.
		/// </summary>
		internal void ShowRootNode(Func<ExplorerNode> create)
		{
			BeginSuspend();
			try
			{
				SetUpdating(true);
				try
				{
					this.rootNode = create();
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

		/// <summary>
		/// A change in the workbook set, other than a calculation, a scroll or a window info
		/// change, brings the nodes in line and reloads the panel shown.
		/// </summary>
		internal override void OnUIStateChange(HostEventArgs e)
		{
			// Building the root node reads the workbook set, whose lock releases come here before
			// the node is kept.
			if (this.rootNode == null)
				return;
			switch (e.GetKind())
			{
				case EventKind.Calculate:
				case EventKind.ScrollPositionChanged:
				case EventKind.WindowInfoChanging:
					return;
			}
			RefreshTree();
		}

		/// <summary>
		/// Brings the nodes in line inside a tree update; the root is selected when no node is.
		/// </summary>
		internal void RefreshTree()
		{
			SetUpdating(true);
			try
			{
				RefreshNodes();
				if (GetSelectedNode() == null)
					SelectNode(this.rootNode);
			}
			finally
			{
				EndTreeUpdate();
			}
		}

		internal virtual void RefreshNodes()
		{
		}

		/// <summary>
		/// Adds an item to the context menu, before Delete.
		/// </summary>
		internal ToolStripMenuItem AddMenuItem(string name, string text)
		{
			ToolStripMenuItem item = new ToolStripMenuItem();
			item.Name = name;
			item.Text = text;
			item.Click += new EventHandler(this.MenuItem_Click);
			this.contextMenuStrip.Items.Insert(this.contextMenuStrip.Items.Count - 1, item);
			return item;
		}

		/// <summary>
		/// Adds a button left of the Close button.
		/// </summary>
		internal Button AddButton(string name, string text, EventHandler click)
		{
			Button button = new Button();
			button.AutoSize = true;
			button.MinimumSize = new Size(75, 0);
			button.Name = name;
			button.Text = text;
			button.UseVisualStyleBackColor = true;
			button.Click += click;
			this.flowLayoutPanelButtons.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Shows and enables the added menu items for the selected node.
		/// </summary>
		internal virtual void UpdateMenuItems(ExplorerNode node)
		{
		}

		/// <summary>
		/// Runs the action of an added menu item on the selected node.
		/// </summary>
		internal virtual void OnMenuItemClick(object sender, ExplorerNode node)
		{
		}

		/// <summary>
		/// Shows the actions the selected node offers; the menu does not open when it offers none.
		/// </summary>
		private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			ExplorerNode node = GetSelectedNode();
			if (node == null)
			{
				e.Cancel = true;
				return;
			}
			BeginSuspend();
			try
			{
				UpdateMenuItems(node);
				this.deleteMenuItem.Visible = node.CanPaste();
				this.deleteMenuItem.Enabled = node.CanDelete();
			}
			finally
			{
				EndSuspend();
			}
			// Available is the item's own setting; Visible would also need the menu already shown.
			bool offered = false;
			foreach (ToolStripItem item in this.contextMenuStrip.Items)
				offered |= item.Available;
			e.Cancel = !offered;
		}

		private void MenuItem_Click(object sender, EventArgs e)
		{
			ExplorerNode node = GetSelectedNode();
			if (node == null)
				return;
			BeginSuspend();
			try
			{
				if (sender == this.deleteMenuItem)
					node.OnSelected();
				else
					OnMenuItemClick(sender, node);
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

		private void InitializeComponent(string name, string text)
		{
			this.splitContainer = new SplitContainer();
			this.treeView = new TreeView();
			this.mainPanel = new Panel();
			this.flowLayoutPanelButtons = new FlowLayoutPanel();
			this.buttonClose = new Button();
			this.statusStrip = new StatusStrip();
			this.statusLabel = new ToolStripStatusLabel();
			this.contextMenuStrip = new ContextMenuStrip();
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
			this.contextMenuStrip.Items.AddRange(new ToolStripItem[] { this.deleteMenuItem });
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Opening += new CancelEventHandler(this.ContextMenuStrip_Opening);
			this.deleteMenuItem.Name = "deleteMenuItem";
			this.deleteMenuItem.Text = "&Delete";
			this.deleteMenuItem.Click += new EventHandler(this.MenuItem_Click);
			// 
			// the form
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(612, 385);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.flowLayoutPanelButtons);
			this.Controls.Add(this.statusStrip);
			this.MinimumSize = new Size(400, 300);
			this.Name = name;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = text;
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
