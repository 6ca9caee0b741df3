using System;
using System.ComponentModel;
using System.Windows.Forms;

using SpreadsheetGear;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Explorer of the active chart: chart type, data, chart and plot area, legend, title, axes,
	/// series with their trendlines and error bars, and page setup.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ChartExplorer : ExplorerFormBase
	{
		private ChartExplorerCategoryFlags categoryFlags = ChartExplorerCategoryFlags.All;
		private ChartExplorerNode.ChartRootNode rootNode;
		private ToolStripMenuItem newSeriesMenuItem;
		private ToolStripMenuItem newTrendlineMenuItem;

		internal ChartExplorer(IWorkbookSet workbookSet) : base(workbookSet, "ChartExplorer", "Chart Explorer")
		{
			this.newSeriesMenuItem = AddMenuItem("newSeriesMenuItem", "&New Series");
			this.newTrendlineMenuItem = AddMenuItem("newTrendlineMenuItem", "New &Trendline");
			ShowRootNode(() => this.rootNode = new ChartExplorerNode.ChartRootNode(this));
		}

		/// <summary>
		/// The categories the explorer shows; the nodes read it when they build their children.
		/// </summary>
		public ChartExplorerCategoryFlags CategoryFlags
		{
			get { return this.categoryFlags; }
		}

		/// <summary>
		/// Brings the axis, series and trendline nodes in line with the chart.
		/// </summary>
		internal override void RefreshNodes()
		{
			this.rootNode.RefreshAxes();
			this.rootNode.RefreshSeriesCollection();
			this.rootNode.RefreshSeriesNodes();
		}

		internal override void UpdateMenuItems(ExplorerNode selected)
		{
			ChartExplorerNode node = (ChartExplorerNode)selected;
			this.newSeriesMenuItem.Visible = node.ShowsAddSeries();
			this.newSeriesMenuItem.Enabled = node.CanAddSeries();
			this.newTrendlineMenuItem.Visible = node.ShowsAddTrendline();
			this.newTrendlineMenuItem.Enabled = node.CanAddTrendline();
		}

		internal override void OnMenuItemClick(object sender, ExplorerNode selected)
		{
			ChartExplorerNode node = (ChartExplorerNode)selected;
			if (sender == this.newSeriesMenuItem)
				node.AddSeries();
			else if (sender == this.newTrendlineMenuItem)
				node.AddTrendline();
		}
	}
}
