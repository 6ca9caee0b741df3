using System;
using System.ComponentModel;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Sort dialog of the selection: the sort options and one node per sort key.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SortExplorer : ExplorerFormBase
	{
		private SortNodeBase.SortOptionsNode rootNode;
		private Overlay invalidFlags;
		private ToolStripMenuItem newSortKeyMenuItem;
		private ToolStripMenuItem insertSortKeyMenuItem;

		internal SortExplorer(IWorkbookSet workbookSet) : base(workbookSet, "SortExplorer", "Sort")
		{
			AddButton("buttonSort", "&Sort", new EventHandler(this.Sort_Click));
			this.newSortKeyMenuItem = AddMenuItem("newSortKeyMenuItem", "&New Sort Key");
			this.insertSortKeyMenuItem = AddMenuItem("insertSortKeyMenuItem", "&Insert Sort Key");
			ShowRootNode(() => this.rootNode = new SortNodeBase.SortOptionsNode(this));
		}

		/// <summary>
		/// A new selection or window reloads the sort keys for it; any other change in the
		/// workbook set only reloads the panel shown.
		/// </summary>
		internal override void OnUIStateChange(HostEventArgs e)
		{
			switch (e.GetKind())
			{
				case EventKind.RangeSelectionChanged:
				case EventKind.WorksheetWindowChanged:
				case EventKind.WorkbookWindowChanged:
					InvalidateFlagSortKeyNodes(true);
					break;
				case EventKind.Calculate:
				case EventKind.ScrollPositionChanged:
				case EventKind.WindowInfoChanging:
					break;
				default:
					InvalidateFlagSortKeyNodes(false);
					break;
			}
		}

		/// <summary>
		/// Marks the sort key nodes as stale and brings them in line with the sort keys at once;
		/// reload also reloads the sort keys for the current selection first.
		/// </summary>
		internal void InvalidateFlagSortKeyNodes(bool reload)
		{
			this.invalidFlags |= Overlay.Top;
			if (reload)
				this.invalidFlags |= Overlay.Side;
			RefreshTree();
		}

		internal override void RefreshNodes()
		{
			if (this.rootNode.IsOutOfSync(this.invalidFlags))
				this.rootNode.SyncKeyNodes();
			this.invalidFlags = Overlay.NoneOverlay;
		}

		/// <summary>
		/// Sorts the selection by the sort keys and closes the explorer when the sort succeeded.
		/// </summary>
		private void Sort_Click(object sender, EventArgs e)
		{
			bool sorted;
			BeginSuspend();
			try
			{
				sorted = this.rootNode.ApplyState();
			}
			finally
			{
				EndSuspend();
			}
			if (sorted)
				Close();
		}

		internal override void UpdateMenuItems(ExplorerNode selected)
		{
			SortNodeBase node = (SortNodeBase)selected;
			this.newSortKeyMenuItem.Visible = node.CanSort2();
			this.newSortKeyMenuItem.Enabled = node.CanAddKey();
			this.insertSortKeyMenuItem.Visible = node != this.rootNode;
			this.insertSortKeyMenuItem.Enabled = node.IsEnabled();
		}

		internal override void OnMenuItemClick(object sender, ExplorerNode selected)
		{
			SortNodeBase node = (SortNodeBase)selected;
			if (sender == this.newSortKeyMenuItem)
				node.Apply();
			else if (sender == this.insertSortKeyMenuItem)
				node.Reload();
		}
	}
}
