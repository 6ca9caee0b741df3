using System;
using System.ComponentModel;
using System.Windows.Forms;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Explorer of the selected cells: number format, alignment, font, borders, fill, protection,
	/// hyperlink, validation and conditional formats, one tree node and option panel each.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RangeExplorer : ExplorerFormBase
	{
		private RangeExplorerCategoryFlags categoryFlags = RangeExplorerCategoryFlags.All;
		private RangeCategoryNode.RangeSelectionNode rootNode;
		private ToolStripMenuItem newConditionalFormatMenuItem;

		internal RangeExplorer(IWorkbookSet workbookSet) : base(workbookSet, "RangeExplorer", "Range Explorer")
		{
			this.newConditionalFormatMenuItem = AddMenuItem("newConditionalFormatMenuItem", "&New Conditional Format");
			ShowRootNode(() => this.rootNode = new RangeCategoryNode.RangeSelectionNode(this));
		}

		/// <summary>
		/// The categories the explorer shows; the nodes read it when they build their children.
		/// </summary>
		public RangeExplorerCategoryFlags CategoryFlags
		{
			get { return this.categoryFlags; }
		}

		/// <summary>
		/// Brings the conditional format nodes in line with the selection.
		/// </summary>
		internal override void RefreshNodes()
		{
			if (this.rootNode.HasConditionalFormats())
				this.rootNode.RefreshConditionalFormats();
		}

		internal override void UpdateMenuItems(ExplorerNode selected)
		{
			RangeCategoryNode node = (RangeCategoryNode)selected;
			this.newConditionalFormatMenuItem.Visible = node.IsContainer();
			this.newConditionalFormatMenuItem.Enabled = node.CanAddChild();
		}

		internal override void OnMenuItemClick(object sender, ExplorerNode selected)
		{
			RangeCategoryNode node = (RangeCategoryNode)selected;
			if (sender == this.newConditionalFormatMenuItem)
				node.OnAction();
		}
	}
}
