using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Explorer of the active chart: chart type, data, chart and plot area, legend, title, axes,
	/// series with their trendlines and error bars, and page setup.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ChartExplorer : TreeNavigationForm
	{
		private ChartExplorerCategoryFlags categoryFlags = ChartExplorerCategoryFlags.All;
		private ChartExplorerNode.ChartRootNode rootNode;
		private SplitContainer splitContainer;
		private TreeView treeView;
		private Panel mainPanel;
		private FlowLayoutPanel flowLayoutPanelButtons;
		private Button buttonClose;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel statusLabel;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem newSeriesMenuItem;
		private ToolStripMenuItem newTrendlineMenuItem;
		private ToolStripMenuItem deleteMenuItem;

		/// <summary>
		/// The root node adds itself to the tree; it is selected, and the end of the tree update
		/// shows its panel.
		/// </summary>
		internal ChartExplorer(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			BeginSuspend();
			try
			{
				SetUpdating(true);
				try
				{
					this.rootNode = new ChartExplorerNode.ChartRootNode(this);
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
		/// The categories the explorer shows; the nodes read it when they build their children.
		/// </summary>
		public ChartExplorerCategoryFlags CategoryFlags
		{
			get { return this.categoryFlags; }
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
		/// A change in the workbook set brings the axis, series and trendline nodes in line with the
		/// chart and reloads the panel shown.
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
				this.rootNode.RefreshAxes();
				this.rootNode.RefreshSeriesCollection();
				this.rootNode.RefreshSeriesNodes();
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
			ChartExplorerNode node = (ChartExplorerNode)GetSelectedNode();
			if (node == null)
			{
				e.Cancel = true;
				return;
			}
			BeginSuspend();
			try
			{
				this.newSeriesMenuItem.Visible = node.ShowsAddSeries();
				this.newSeriesMenuItem.Enabled = node.CanAddSeries();
				this.newTrendlineMenuItem.Visible = node.ShowsAddTrendline();
				this.newTrendlineMenuItem.Enabled = node.CanAddTrendline();
				this.deleteMenuItem.Visible = node.CanPaste();
				this.deleteMenuItem.Enabled = node.CanDelete();
			}
			finally
			{
				EndSuspend();
			}
			e.Cancel = !(this.newSeriesMenuItem.Visible || this.newTrendlineMenuItem.Visible || this.deleteMenuItem.Visible);
		}

		private void MenuItem_Click(object sender, EventArgs e)
		{
			ChartExplorerNode node = (ChartExplorerNode)GetSelectedNode();
			if (node == null)
				return;
			BeginSuspend();
			try
			{
				if (sender == this.newSeriesMenuItem)
					node.AddSeries();
				else if (sender == this.newTrendlineMenuItem)
					node.AddTrendline();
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
			this.newSeriesMenuItem = new ToolStripMenuItem();
			this.newTrendlineMenuItem = new ToolStripMenuItem();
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
			this.contextMenuStrip.Items.AddRange(new ToolStripItem[] { this.newSeriesMenuItem, this.newTrendlineMenuItem, this.deleteMenuItem });
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Opening += new CancelEventHandler(this.ContextMenuStrip_Opening);
			this.newSeriesMenuItem.Name = "newSeriesMenuItem";
			this.newSeriesMenuItem.Text = "&New Series";
			this.newSeriesMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.newTrendlineMenuItem.Name = "newTrendlineMenuItem";
			this.newTrendlineMenuItem.Text = "New &Trendline";
			this.newTrendlineMenuItem.Click += new EventHandler(this.MenuItem_Click);
			this.deleteMenuItem.Name = "deleteMenuItem";
			this.deleteMenuItem.Text = "&Delete";
			this.deleteMenuItem.Click += new EventHandler(this.MenuItem_Click);
			// 
			// ChartExplorer
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(612, 385);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.flowLayoutPanelButtons);
			this.Controls.Add(this.statusStrip);
			this.MinimumSize = new Size(400, 300);
			this.Name = "ChartExplorer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Chart Explorer";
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
