using System;
using System.ComponentModel;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Explorer of the selected shapes: size and placement, alignment, font, fill, line,
	/// protection, AutoShape and control options, one tree node and option panel each.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ShapeExplorer : ExplorerFormBase
	{
		private ShapeExplorerCategoryFlags categoryFlags = ShapeExplorerCategoryFlags.All;
		private ShapeCategoryNode.ShapeSelectionNode rootNode;

		internal ShapeExplorer(IWorkbookSet workbookSet) : base(workbookSet, "ShapeExplorer", "Shape Explorer")
		{
			ShowRootNode(() => this.rootNode = new ShapeCategoryNode.ShapeSelectionNode(this));
		}

		/// <summary>
		/// The categories the explorer shows; the nodes read it when they build their children.
		/// </summary>
		public ShapeExplorerCategoryFlags CategoryFlags
		{
			get { return this.categoryFlags; }
		}

		/// <summary>
		/// Shows the category nodes that the shape selection supports.
		/// </summary>
		internal override void RefreshNodes()
		{
			this.rootNode.RefreshChildren(false);
		}
	}
}
