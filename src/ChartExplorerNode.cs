/*
 * Builds a Windows Forms tree that mirrors the active chart and keeps it in sync. A root node adds
 * one child per category enabled in the explorer's CategoryFlags, and those children expand into
 * axes, series, trendlines and per-element font, fill, line, alignment and number-format leaves.
 * Each node's CreateValue fetches the options panel of the type it needs from a ControlRegistry,
 * creating and registering it on first use, so nodes of the same kind share one panel. CreateValue
 * then calls ApplyValue to point that panel at the node's element. The root's Refresh methods
 * resync axis, series and trendline nodes against the chart's current collections, reusing nodes
 * whose identity still matches and rebuilding the others.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
#region Used Namespaces
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
#endregion

/// <summary>
/// Base for every chart tree node. It adds capability queries for the add-series and add-trendline
/// actions, plus accessors that read the active chart and its page setup through the validator and
/// main form held by the base class.
/// </summary>
internal abstract class ChartExplorerNode : ExplorerNode
{
	internal ChartExplorerNode(TreeNavigationForm form) : base(form) {}

	#region Virtual Properties
	/// <summary>
	/// The Shows and Can queries are separate. Among the nodes below, the series collection and
	/// trendlines nodes always answer true to Shows, but answer Can only after checking the chart
	/// state and a 255-item limit. Every other node keeps these false defaults.
	/// </summary>
	internal virtual bool ShowsAddSeries()
	{
		return false;
	}

	/// <summary>
	/// Defaults to false, so the add-series action is never allowed on a node unless it overrides
	/// this.
	/// </summary>
	internal virtual bool CanAddSeries()
	{
		return false;
	}

	/// <summary>
	/// Only TrendlinesNode overrides this to true. Every other node reports that it does not offer
	/// adding a trendline.
	/// </summary>
	internal virtual bool ShowsAddTrendline()
	{
		return false;
	}

	/// <summary>
	/// Only TrendlinesNode overrides this, allowing the action while its series holds fewer than
	/// 255 trendlines.
	/// </summary>
	internal virtual bool CanAddTrendline()
	{
		return false;
	}
	#endregion

	#region Properties
	/// <summary>
	/// A direct cast, so it throws InvalidCastException if the main form is not a ChartExplorer.
	/// RefreshAxes, RefreshSeriesCollection, IsFullExplorer and BuildChildNodes all depend on it to
	/// read CategoryFlags.
	/// </summary>
	internal SpreadsheetGear.Windows.Forms.ChartExplorer GetChartExplorer()
	{
		return (SpreadsheetGear.Windows.Forms.ChartExplorer)GetMainForm();
	}

	/// <summary>
	/// Reads the validator's active chart on every call with no check. Nodes that call it, such as
	/// the page setup panels, can receive whatever the validator holds at that moment.
	/// </summary>
	internal SpreadsheetGear.Charts.IChart GetChart()
	{
		return GetValidator().ActiveChart;
	}

	/// <summary>
	/// Gates deletion of series and trendlines and the add-series action. It reflects whether the
	/// chart sheet can be edited, not merely whether a chart exists.
	/// </summary>
	internal bool HasChart()
	{
		return GetValidator().CanEditChartSheet;
	}

	/// <summary>
	/// Despite the name, this is the validator's HasActiveChart flag. GetSeriesCollection also uses
	/// it to decide whether any series can be read.
	/// </summary>
	internal bool HasPageSetup()
	{
		return GetValidator().HasActiveChart;
	}

	/// <summary>
	/// Returns null when there is no active chart instead of touching GetChart(). PageSetupNode
	/// uses this result as its key, so that key is null in that state.
	/// </summary>
	internal SpreadsheetGear.IPageSetup GetPageSetup()
	{
		if(!HasPageSetup())
			return null;
		return GetChart().PageSetup;
	}
	#endregion

	#region Virtual Methods
	/// <summary>
	/// No-op by default. SeriesCollectionNode overrides it to run an add-series command.
	/// </summary>
	internal virtual void AddSeries()
	{
	}

	/// <summary>
	/// No-op by default. TrendlinesNode overrides it to add a trendline to its own series.
	/// </summary>
	internal virtual void AddTrendline()
	{
	}
	#endregion

	#region Methods

	/// <summary>
	/// Default used by nodes that don't bind the panel to a specific element, such as chart area,
	/// chart data, chart title, legend, axes, plot area, up/down bars, radar labels, series
	/// collection and trendlines. For those nodes, CreateValue ends with the panel's RunGuarded().
	/// </summary>
	internal override void ApplyValue(OptionsPanelBase panel)
	{
		panel.RunGuarded();
	}

	// Chart
	internal class ChartRootNode:ChartExplorerNode
	{
		/// <summary>
		/// Chart-level chart-type source handed to PanelChartType in ApplyValue. It is built once
		/// in the constructor from the controller.
		/// </summary>
		private ChartTypeFormatting.ChartTypeSource chartTypeSource;
		/// <summary>
		/// Each child reference is assigned in BuildChildNodes only when its category flag is set
		/// and otherwise stays null. The refresh methods look children up by key in Nodes instead
		/// of reading these fields.
		/// </summary>
		private ChartDataNode chartDataNode;
		private ChartAreaNode chartAreaNode;
		private FormattedAreaNode plotAreaNode;
		private LegendNode legendNode;
		private ChartTitleNode chartTitleNode;
		private AxesNode axesNode;
		private SeriesCollectionNode seriesCollectionNode;
		private PageSetupNode pageSetupNode;

		/// <summary>
		/// The source must exist before BuildChildNodes runs. Building the children also adds this
		/// node to the tree view's top-level nodes, so constructing a root attaches it.
		/// </summary>
		internal ChartRootNode(TreeNavigationForm form):base(form)
		{
			chartTypeSource = new ChartTypeFormatting.ChartTypeSource.ChartLevelChartTypeSource(GetController());
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "Chart";
		}

		/// <summary>
		/// Any IChart key resolves to this root, whichever chart instance is passed. All other keys
		/// fall through to the base matching.
		/// </summary>
		internal override ExplorerNode MatchKey(object key)
		{
			if(key is SpreadsheetGear.Charts.IChart)
				return this;
			return base.MatchKey(key);
		}

		/// <summary>
		/// PanelChartType is shared through the registry with SeriesChartTypeNode, which creates it
		/// with true. The IsFullExplorer() argument therefore takes effect only if this node is the
		/// first to create the panel.
		/// </summary>
		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartType));
			if(panel == null)
			{
				panel = new PanelChartType(GetController(), IsFullExplorer());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// With a partial category set the root hands back its first child instead of the base
		/// parent. For example, with flags Legend|Axes the children are added as Legend then Axes,
		/// so the LegendNode is returned. With All, or with no children, the base result is used.
		/// </summary>
		internal override ExplorerNode GetParentNode()
		{
			if(!IsFullExplorer() && Nodes.Count > 0)
				return (ExplorerNode)FirstNode;
			return base.GetParentNode();
		}

		/// <summary>
		/// Uses an 'as' cast, so a panel of any other type causes a NullReferenceException.
		/// CreateValue always supplies a PanelChartType.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as PanelChartType).ShowChartType(chartTypeSource);
		}

		/// <summary>
		/// The flag test is required because without the Axes category no child has the "Axes" key.
		/// GetAxesNode would then return null, and calling SyncAxes on null would throw.
		/// </summary>
		internal void RefreshAxes()
		{
			if((GetChartExplorer().CategoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.Axes) != 0)
				GetAxesNode().SyncAxes();
		}

		/// <summary>
		/// Guarded like RefreshAxes. When the SeriesCollection category is off there is no matching
		/// child to sync.
		/// </summary>
		internal void RefreshSeriesCollection()
		{
			if((GetChartExplorer().CategoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.SeriesCollection) != 0)
				GetSeriesCollectionNode().SyncSeries();
		}

		/// <summary>
		/// Shares the SeriesCollection flag with RefreshSeriesCollection because trendline nodes
		/// live under series nodes. Without that category there are no trendlines to refresh.
		/// </summary>
		internal void RefreshSeriesNodes()
		{
			if((GetChartExplorer().CategoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.SeriesCollection) != 0)
				GetSeriesCollectionNode().RefreshTrendlines();
		}

		/// <summary>
		/// An equality test, not a bit test. Clearing any single category, or adding a bit outside
		/// All, makes this false.
		/// </summary>
		private bool IsFullExplorer()
		{
			return GetChartExplorer().CategoryFlags == SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.All;
		}

		/// <summary>
		/// Looks up the child keyed "Axes", matching AxesNode.GetNodeName(). The result is null
		/// when that category was not built.
		/// </summary>
		private AxesNode GetAxesNode()
		{
			return (AxesNode)Nodes["Axes"];
		}

		/// <summary>
		/// Looks up the child keyed "SeriesCollection". The result is null if the category is
		/// disabled.
		/// </summary>
		private SeriesCollectionNode GetSeriesCollectionNode()
		{
			return (SeriesCollectionNode)Nodes["SeriesCollection"];
		}

		/// <summary>
		/// The order of the flag checks fixes the display order: data source, chart area, plot
		/// area, legend, title, axes, series, page setup. The plot area node is the only category
		/// given its fill and line targets directly, both aimed at ChartElementKind.PlotArea.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Chart";

			// Clearing first means a repeated call rebuilds the category children from the current
			// flags instead of appending duplicates.
			Nodes.Clear();
			SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags categoryFlags = GetChartExplorer().CategoryFlags;
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.ChartData)		!= 0) Nodes.Add(chartDataNode = new ChartDataNode(GetMainForm()));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.ChartArea)		!= 0) Nodes.Add(chartAreaNode = new ChartAreaNode(GetMainForm()));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.PlotArea)		!= 0) Nodes.Add(plotAreaNode = new FormattedAreaNode.PlotAreaNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementKind.PlotArea), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementKind.PlotArea)));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.Legend)			!= 0) Nodes.Add(legendNode = new LegendNode(GetMainForm()));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.ChartTitle)		!= 0) Nodes.Add(chartTitleNode = new ChartTitleNode(GetMainForm()));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.Axes)				!= 0) Nodes.Add(axesNode = new AxesNode(GetMainForm()));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.SeriesCollection)	!= 0) Nodes.Add(seriesCollectionNode = new SeriesCollectionNode(GetMainForm()));
			if((categoryFlags & SpreadsheetGear.Windows.Forms.ChartExplorerCategoryFlags.PageSetup)		!= 0) Nodes.Add(pageSetupNode = new PageSetupNode(GetMainForm()));
			// Registers this node as a top-level tree view node. Calling BuildChildNodes a second
			// time would add the root again.
			GetMainForm().TreeView.Nodes.Add(this);
		}
	}

	// Alignment
	private class AlignmentNode:ChartExplorerNode
	{
		/// <summary>
		/// Null when the node is built with the form-only constructor, in which case ApplyValue
		/// passes null to the panel.
		/// </summary>
		private AlignmentFormatting.AlignmentSource alignmentSource;

		/// <summary>
		/// The two-argument constructor chains here first, so Text and the empty child list are set
		/// before the source is assigned.
		/// </summary>
		internal AlignmentNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal AlignmentNode(TreeNavigationForm form, AlignmentFormatting.AlignmentSource source):this(form)
		{
			SetAlignment(source);
		}

		internal override string GetNodeName()
		{
			return "Alignment";
		}

		internal void ResetNodes()
		{
			Text = "Alignment";
			Nodes.Clear();
		}

		/// <summary>
		/// Reuses the registry's single AlignmentOptionsPanel, so every alignment node (axis, axis
		/// title, chart title, radar labels) drives the same panel instance.
		/// </summary>
		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(AlignmentOptionsPanel));
			if(panel == null)
			{
				panel = new AlignmentOptionsPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// UpdateVisibility receives this node's source each time, which re-targets the shared
		/// panel to the selected element.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as AlignmentOptionsPanel).UpdateVisibility(alignmentSource);
		}

		/// <summary>
		/// Only stores the source. The panel sees it the next time ApplyValue runs.
		/// </summary>
		internal void SetAlignment(AlignmentFormatting.AlignmentSource source)
		{
			alignmentSource = source;
		}
	}

	// Plot Area, Up/Down Bars
	private abstract class FormattedAreaNode:ChartExplorerNode
	{
		/// <summary>
		/// Called from the base constructor through BuildChildNodes, before any subclass
		/// constructor body runs. Overrides must return a value without relying on subclass fields,
		/// as the constant strings below do.
		/// </summary>
		abstract internal string DisplayTitle();

		/// <summary>
		/// Both targets must be stored before BuildChildNodes, because the Fill and Line children
		/// are created from them.
		/// </summary>
		private FillFormatCommands.FillFormatTarget fillTarget;
		private LineFormatting.LineFormatSource lineSource;

		internal FormattedAreaNode(TreeNavigationForm form, FillFormatCommands.FillFormatTarget fill, LineFormatting.LineFormatSource line):base(form)
		{
			fillTarget = fill;
			lineSource = line;
			BuildChildNodes();
		}

		/// <summary>
		/// The plot area and both bar nodes share one PanelChartAreaFormat. ApplyValue is not
		/// overridden here, so the panel is only run through RunGuarded and is not handed this
		/// node's fill or line target.
		/// </summary>
		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartAreaFormat));
			if(panel == null)
			{
				panel = new PanelChartAreaFormat(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Every formatted area has exactly two children, Fill then Line, each bound to the target
		/// passed to the constructor.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = DisplayTitle();
			Nodes.Clear();
			Nodes.Add(new FillNode(GetMainForm(), fillTarget));
			Nodes.Add(new LineNode(GetMainForm(), lineSource));
		}

		/// <summary>
		/// Each subclass differs only in the displayed title and the key from GetNodeName(). The
		/// key has no space, for example "DownBars" versus "Down Bars".
		/// </summary>
		internal class DownBarsNode:FormattedAreaNode
		{
			internal DownBarsNode(TreeNavigationForm form, FillFormatCommands.FillFormatTarget fill, LineFormatting.LineFormatSource line):base(form, fill, line) {}
			internal override string DisplayTitle() {return "Down Bars";}
			internal override string GetNodeName() {return "DownBars";}
		}

		internal class PlotAreaNode:FormattedAreaNode
		{
			internal PlotAreaNode(TreeNavigationForm form, FillFormatCommands.FillFormatTarget fill, LineFormatting.LineFormatSource line):base(form, fill, line) {}
			internal override string DisplayTitle() {return "Plot Area";}
			internal override string GetNodeName() {return "PlotArea";}
		}

		internal class UpBarsNode:FormattedAreaNode
		{
			internal UpBarsNode(TreeNavigationForm form, FillFormatCommands.FillFormatTarget fill, LineFormatting.LineFormatSource line):base(form, fill, line) {}
			internal override string DisplayTitle() {return "Up Bars";}
			internal override string GetNodeName() {return "UpBars";}
		}
	}

	// Axes
	private class AxesNode:ChartExplorerNode
	{
		/// <summary>
		/// Axis children are built immediately from the active chart's axes, so GetChart() must
		/// return a chart at construction.
		/// </summary>
		internal AxesNode(TreeNavigationForm form):base(form)
		{
			InitializeNodes();
		}

		internal override string GetNodeName()
		{
			return "Axes";
		}

		/// <summary>
		/// The axes summary shares the base ApplyValue, so PanelChartAxes is not bound to any
		/// particular axis.
		/// </summary>
		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartAxes));
			if(panel == null)
			{
				panel = new PanelChartAxes(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Keeps AxisNodes when the axis list has the same shape. A different count rebuilds
		/// everything. Otherwise each pair is compared by AxisGroup and Type, and the first
		/// mismatch rebuilds all nodes and stops. For example, two axes changing to three forces a
		/// rebuild. The same two axes with the same group and type only get their references and
		/// labels refreshed via SetAxis.
		/// </summary>
		internal void SyncAxes()
		{
			System.Collections.Generic.List<SpreadsheetGear.Charts.IAxis> list = ControlHelper.GetAxes(GetChart());
			if(list.Count != Nodes.Count)
				RebuildAxisNodes(list);
			else
			{
				for(int i = 0; i < list.Count; i++)
				{
					// Every child is an AxisNode, because RebuildAxisNodes is the only place that
					// adds children here.
					AxisNode axisNode = Nodes[i] as AxisNode;
					IAxis iaxis = axisNode.GetAxis();
					IAxis iaxis2 = list[i];
					if(iaxis.AxisGroup != iaxis2.AxisGroup || iaxis.Type != iaxis2.Type)
					{
						RebuildAxisNodes(list);
						break;
					}
					else
						axisNode.SetAxis(iaxis2);
				}
			}
		}

		/// <summary>
		/// Sets the label, then builds one child per axis that ControlHelper.GetAxes reports for
		/// the current chart.
		/// </summary>
		private void InitializeNodes()
		{
			Text = "Axes";
			System.Collections.Generic.List<SpreadsheetGear.Charts.IAxis> list = ControlHelper.GetAxes(GetChart());
			RebuildAxisNodes(list);
		}

		/// <summary>
		/// Discards all existing axis nodes and their subtrees, then adds one AxisNode per axis in
		/// list order. SyncAxes relies on that order to compare nodes position by position.
		/// </summary>
		private void RebuildAxisNodes(System.Collections.Generic.List<IAxis> axes)
		{
			Nodes.Clear();
			for(int i = 0; i < axes.Count; i++)
			{
				IAxis iaxis = axes[i];
				Nodes.Add(new AxisNode(GetMainForm(), iaxis));
			}
		}

		private bool ContainsAxis(System.Collections.Generic.List<IAxis> axes, IAxis axis)
		{
			for(int i = 0; i < axes.Count; i++)
				if(axes[i] == axis)
					return true;
			return false;
		}
	}

	// Axis
	private class AxisNode:ChartExplorerNode
	{
		/// <summary>
		/// The axis this node edits. SetAxis can later replace it, but the formatting children
		/// built in BuildChildNodes keep the selectors made from the axis given to the constructor.
		/// </summary>
		private IAxis axis;

		internal AxisNode(TreeNavigationForm form, IAxis iaxis):base(form)
		{
			axis = iaxis;
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "Axis";
		}

		internal IAxis GetAxis()
		{
			return axis;
		}

		/// <summary>
		/// Used by SyncAxes when the group and type still match. Only the label is recomputed, and
		/// the children are left as they are.
		/// </summary>
		internal void SetAxis(IAxis iaxis)
		{
			axis = iaxis;
			Text = ControlHelper.GetAxisName(axis);
		}

		/// <summary>
		/// A direct cast, so it throws InvalidCastException when the axis is not an AxisAdapter.
		/// GetAxisKind and BuildChildNodes both depend on it.
		/// </summary>
		internal AxisAdapter GetAxisInfo()
		{
			return (AxisAdapter)GetAxis();
		}

		/// <summary>
		/// The axis object itself is this node's key.
		/// </summary>
		internal override object GetKey()
		{
			return axis;
		}

		/// <summary>
		/// The axis scale option picks the panel: Off gives the category panel, Auto gives the date
		/// panel, and any other value gives the value panel. Each of the three panel types is
		/// created once and shared by all axis nodes.
		/// </summary>
		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel;

			switch(GetAxisKind())
			{
				case Option.Off:
					panel = registry.FindByType(typeof(AxisCategoryOptionsPanel));
					if(panel == null)
					{
						panel = new AxisCategoryOptionsPanel(GetController());
						registry.Add(panel);
					}
					break;

				case Option.Auto:
					panel = registry.FindByType(typeof(PanelChartAxisDate));
					if(panel == null)
					{
						panel = new PanelChartAxisDate(GetController());
						registry.Add(panel);
					}
					break;

				default:
					panel = registry.FindByType(typeof(ChartAxisValuePanel));
					if(panel == null)
					{
						panel = new ChartAxisValuePanel(GetController());
						registry.Add(panel);
					}
					break;
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// This switch must choose the same panel type as CreateValue for the same axis. Otherwise
		/// the 'as' cast yields null and the call throws. The position of the default label does
		/// not affect matching.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			switch(GetAxisKind())
			{
				case Option.Off:	(panel as AxisCategoryOptionsPanel).SetAxis(axis); break;
				default:			(panel as ChartAxisValuePanel).SetAxis(axis); break;
				case Option.Auto:	(panel as PanelChartAxisDate).SetAxis(axis); break;
			}
		}

		/// <summary>
		/// Six children are always added, each with a selector aimed at this axis: number format,
		/// alignment, font, line, and major and minor gridlines. The title child is added only when
		/// the axis group supports titles.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = ControlHelper.GetAxisName(axis);

			Nodes.Clear();
			Nodes.Add(new NumberFormatNode(GetMainForm(), new NumberFormatting.NumberFormatSource.ChartNumberFormatSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.Axis, axis))));
			Nodes.Add(new AlignmentNode(GetMainForm(), new AlignmentFormatting.AlignmentSource.ChartAlignmentSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.Axis, axis))));
			Nodes.Add(new FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.FontFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.Axis, axis))));
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.Axis, axis))));
			Nodes.Add(new LineNode.GridlinesNodeBase.MajorGridlinesNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.MajorGridlines, axis))));
			Nodes.Add(new LineNode.GridlinesNodeBase.MinorGridlinesNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.MinorGridlines, axis))));
			if(GetAxisInfo().GetGroupInfo().SupportsAxisTitles())
				Nodes.Add(new AxisTitleNode(GetMainForm(), axis));
		}

		/// <summary>
		/// Read fresh on every call, so a scale change on the axis shows up the next time
		/// CreateValue or ApplyValue runs.
		/// </summary>
		private Option GetAxisKind()
		{
			return GetAxisInfo().GetScaleOption();
		}
	}

	// Axis Title
	private class AxisTitleNode:ChartExplorerNode
	{
		/// <summary>
		/// The axis whose title this node edits, passed to PanelChartAxisTitle and used to build
		/// the AxisTitle selectors.
		/// </summary>
		private IAxis axis;

		internal AxisTitleNode(TreeNavigationForm form, IAxis iaxis):base(form)
		{
			axis = iaxis;
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "AxisTitle";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartAxisTitle));
			if(panel == null)
			{
				panel = new PanelChartAxisTitle(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Re-targets the shared PanelChartAxisTitle to this node's axis whenever the node is
		/// shown.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as PanelChartAxisTitle).SetAxis(axis);
		}

		/// <summary>
		/// Alignment, font, fill and line children, each bound to ChartElementKind.AxisTitle for
		/// this axis.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Title";

			Nodes.Clear();
			Nodes.Add(new AlignmentNode(GetMainForm(), new AlignmentFormatting.AlignmentSource.ChartAlignmentSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.AxisTitle, axis))));
			Nodes.Add(new FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.FontFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.AxisTitle, axis))));
			Nodes.Add(new FillNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.AxisTitle, axis))));
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForAxis(ChartElementKind.AxisTitle, axis))));
		}
	}

	// Chart Area
	private class ChartAreaNode:ChartExplorerNode
	{
		internal ChartAreaNode(TreeNavigationForm form):base(form)
		{
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "ChartArea";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(ChartAreaOptionsPanel));
			if(panel == null)
			{
				panel = new ChartAreaOptionsPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Font, fill and line children, all bound to ChartElementKind.ChartArea.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Chart Area";

			Nodes.Clear();
			Nodes.Add(new FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.FontFormatAdapter(GetMainForm().GetContext(), ChartElementKind.ChartArea)));
			Nodes.Add(new FillNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementKind.ChartArea)));
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementKind.ChartArea)));
		}
	}

	// Chart Data
	private class ChartDataNode:ChartExplorerNode
	{
		internal ChartDataNode(TreeNavigationForm form):base(form)
		{
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "ChartData";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(ChartDataOptionsPanel));
			if(panel == null)
			{
				panel = new ChartDataOptionsPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// A leaf: the data-source panel needs no child nodes.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Data Source";

			Nodes.Clear();
		}
	}

	// Chart Title
	private class ChartTitleNode:ChartExplorerNode
	{
		internal ChartTitleNode(TreeNavigationForm form):base(form)
		{
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "ChartTitle";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(ChartTitlePanel));
			if(panel == null)
			{
				panel = new ChartTitlePanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Alignment, font, fill and line children, all bound to ChartElementKind.ChartTitle.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Title";

			Nodes.Clear();
			Nodes.Add(new AlignmentNode(GetMainForm(), new AlignmentFormatting.AlignmentSource.ChartAlignmentSource(GetMainForm().GetContext(), ChartElementKind.ChartTitle)));
			Nodes.Add(new FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.FontFormatAdapter(GetMainForm().GetContext(), ChartElementKind.ChartTitle)));
			Nodes.Add(new FillNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementKind.ChartTitle)));
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementKind.ChartTitle)));
		}
	}

	// Fill
	private class FillNode:ChartExplorerNode
	{
		/// <summary>
		/// Null when the form-only constructor is used, in which case SetFillTarget receives null.
		/// </summary>
		private FillFormatCommands.FillFormatTarget fillTarget;

		internal FillNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal FillNode(TreeNavigationForm form, FillFormatCommands.FillFormatTarget target):this(form)
		{
			SetFillFormat(target);
		}

		internal override string GetNodeName()
		{
			return "Fill";
		}

		internal void ResetNodes()
		{
			Text = "Fill";
			Nodes.Clear();
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelFill));
			if(panel == null)
			{
				panel = new PanelFill(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// All fill nodes share one PanelFill, and this call re-targets it to the selected
		/// element's fill.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as PanelFill).SetFillTarget(fillTarget);
		}

		internal void SetFillFormat(FillFormatCommands.FillFormatTarget target)
		{
			fillTarget = target;
		}
	}

	// Font
	private class FontNode:ChartExplorerNode
	{
		/// <summary>
		/// Null when the form-only constructor is used, in which case ApplySelection receives null.
		/// </summary>
		private FontFormatCommands.FontFormatTarget fontTarget;

		internal FontNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal FontNode(TreeNavigationForm form, FontFormatCommands.FontFormatTarget target):this(form)
		{
			SetFontFormat(target);
		}

		internal override string GetNodeName()
		{
			return "Font";
		}

		internal void ResetNodes()
		{
			Text = "Font";
			Nodes.Clear();
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(FontOptionsPanel));
			if(panel == null)
			{
				panel = new FontOptionsPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Re-targets the single shared FontOptionsPanel to this node's font target.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as FontOptionsPanel).ApplySelection(fontTarget);
		}

		internal void SetFontFormat(FontFormatCommands.FontFormatTarget target)
		{
			fontTarget = target;
		}
	}

	// Legend
	private class LegendNode:ChartExplorerNode
	{
		internal LegendNode(TreeNavigationForm form):base(form)
		{
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "Legend";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartLegend));
			if(panel == null)
			{
				panel = new PanelChartLegend(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Font, fill and line children, all bound to ChartElementKind.Legend.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Legend";

			Nodes.Clear();
			Nodes.Add(new FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.FontFormatAdapter(GetMainForm().GetContext(), ChartElementKind.Legend)));
			Nodes.Add(new FillNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementKind.Legend)));
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementKind.Legend)));
		}
	}

	// Gridlines/Lines
	private class LineNode:ChartExplorerNode
	{
		/// <summary>
		/// The line target handed to the shared LineOptionsPanel. It is null if only the form-only
		/// constructor ran.
		/// </summary>
		private LineFormatting.LineFormatSource lineSource;

		internal LineNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal LineNode(TreeNavigationForm form, LineFormatting.LineFormatSource source):this(form)
		{
			SetLineFormat(source);
		}

		/// <summary>
		/// Virtual so that drop lines, gridlines and high-low lines can change the label.
		/// ResetNodes calls it from the base constructor, so overrides must not depend on their own
		/// fields.
		/// </summary>
		internal virtual string DisplayTitle() {return "Line";}
		internal override string GetNodeName() {return "Line";}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(LineOptionsPanel));
			if(panel == null)
			{
				panel = new LineOptionsPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Every line-type node, including gridlines, drop lines and high-low lines, reuses the
		/// same LineOptionsPanel. Only the source differs.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as LineOptionsPanel).SetLineOptionSource(lineSource);
		}

		internal void SetLineFormat(LineFormatting.LineFormatSource source)
		{
			lineSource = source;
		}

		/// <summary>
		/// Runs inside the constructor before SetLineFormat, so the label comes from the
		/// most-derived DisplayTitle.
		/// </summary>
		private void ResetNodes()
		{
			Text = DisplayTitle();
			Nodes.Clear();
		}

		// Drop Lines
		internal class DropLinesNode:LineNode
		{
			internal DropLinesNode(TreeNavigationForm form, LineFormatting.LineFormatSource source):base(form, source) {}
			internal override string DisplayTitle() {return "Drop Lines";}
			internal override string GetNodeName() {return "DropLines";}
		}

		// Gridlines
		internal abstract class GridlinesNodeBase:LineNode
		{
			/// <summary>
			/// Major and minor gridlines share the key "Gridlines" and differ only in the displayed
			/// title, so a lookup by that key cannot tell them apart.
			/// </summary>
			internal GridlinesNodeBase(TreeNavigationForm form, LineFormatting.LineFormatSource source):base(form, source) {}

			internal override string GetNodeName() {return "Gridlines";}

			internal class MajorGridlinesNode:GridlinesNodeBase
			{
				internal MajorGridlinesNode(TreeNavigationForm form, LineFormatting.LineFormatSource source):base(form, source) {}
				internal override string DisplayTitle() {return "Major Gridlines";}
			}

			internal class MinorGridlinesNode:GridlinesNodeBase
			{
				internal MinorGridlinesNode(TreeNavigationForm form, LineFormatting.LineFormatSource source):base(form, source) {}
				internal override string DisplayTitle() {return "Minor Gridlines";}
			}
		}

		// High-Low Lines
		internal class HighLowLinesNode:LineNode
		{
			internal HighLowLinesNode(TreeNavigationForm form, LineFormatting.LineFormatSource source):base(form, source) {}
			internal override string DisplayTitle() {return "High-Low Lines";}
			internal override string GetNodeName() {return "HighLowLines";}
		}
	}

	// NumberFormat
	private class NumberFormatNode : ChartExplorerNode
	{
		/// <summary>
		/// Null when the form-only constructor is used. In that case the shared NumberFormatPanel
		/// is given no source.
		/// </summary>
		private NumberFormatting.NumberFormatSource numberFormatSource;

		internal NumberFormatNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal NumberFormatNode(TreeNavigationForm form, NumberFormatting.NumberFormatSource source):this(form)
		{
			SetNumberFormat(source);
		}

		internal override string GetNodeName()
		{
			return "NumberFormat";
		}

		/// <summary>
		/// Sets the label to "Number" while the key stays "NumberFormat".
		/// </summary>
		internal void ResetNodes()
		{
			Text = "Number";
			Nodes.Clear();
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(NumberFormatPanel));
			if(panel == null)
			{
				panel = new NumberFormatPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as NumberFormatPanel).SetFormatSource(numberFormatSource);
		}

		internal void SetNumberFormat(NumberFormatting.NumberFormatSource source)
		{
			numberFormatSource = source;
		}
	}

	// PageSetup
	private class PageSetupNode:ChartExplorerNode
	{
		internal PageSetupNode(TreeNavigationForm form):base(form)
		{
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "PageSetup";
		}

		/// <summary>
		/// The key is the active chart's page setup, or null when there is no active chart.
		/// </summary>
		internal override object GetKey()
		{
			return GetPageSetup();
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelPageSetupPage));
			if(panel == null)
			{
				panel = new PanelPageSetupPage(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// The panel receives the chart itself, not its page setup. All four page setup children do
		/// the same.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			((PanelPageSetupPage)panel).SetPrintable(GetChart());
		}

		/// <summary>
		/// Four fixed children in display order: margins, header, footer, chart.
		/// </summary>
		internal void BuildChildNodes()
		{
			Text = "Page Setup";

			Nodes.Clear();
			Nodes.Add(new PageSetupMarginsNode(GetMainForm()));
			Nodes.Add(new PageSetupHeaderNode(GetMainForm()));
			Nodes.Add(new PageSetupFooterNode(GetMainForm()));
			Nodes.Add(new PageSetupChartNode(GetMainForm()));
		}
	}

	// Margins
	private class PageSetupMarginsNode:ChartExplorerNode
	{
		internal PageSetupMarginsNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal override string GetNodeName()
		{
			return "PageSetupMargins";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PageSetupMarginsView));
			if(panel == null)
			{
				panel = new PageSetupMarginsView(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// A direct cast, so a panel of another type throws InvalidCastException instead of
		/// yielding null as an 'as' cast would.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			((PageSetupMarginsView)panel).SetPrintable(GetChart());
		}

		/// <summary>
		/// Leaf node: only the label is set and the child list is emptied.
		/// </summary>
		internal void ResetNodes()
		{
			Text = "Margins";
			Nodes.Clear();
		}
	}

	// Header
	private class PageSetupHeaderNode:ChartExplorerNode
	{
		internal PageSetupHeaderNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal override string GetNodeName()
		{
			return "PageSetupHeader";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PageSetupHeaderPanel));
			if(panel == null)
			{
				panel = new PageSetupHeaderPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Binds the shared header panel to the chart read at this moment.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			((PageSetupHeaderPanel)panel).SetPrintable(GetChart());
		}

		internal void ResetNodes()
		{
			Text = "Header";
			Nodes.Clear();
		}
	}

	// Footer
	private class PageSetupFooterNode:ChartExplorerNode
	{
		internal PageSetupFooterNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal override string GetNodeName()
		{
			return "PageSetupFooter";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PageSetupFooterPanel));
			if(panel == null)
			{
				panel = new PageSetupFooterPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Binds the shared footer panel to the chart read at this moment.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			((PageSetupFooterPanel)panel).SetPrintable(GetChart());
		}

		internal void ResetNodes()
		{
			Text = "Footer";
			Nodes.Clear();
		}
	}

	// Page Setup Chart
	private class PageSetupChartNode:ChartExplorerNode
	{
		internal PageSetupChartNode(TreeNavigationForm form):base(form)
		{
			ResetNodes();
		}

		internal override string GetNodeName()
		{
			return "PageSetupChart";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PageSetupChartPanel));
			if(panel == null)
			{
				panel = new PageSetupChartPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Binds the shared chart page-setup panel to the current chart. The label "Chart" repeats
		/// the root's label but the key is "PageSetupChart".
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			((PageSetupChartPanel)panel).SetPrintable(GetChart());
		}

		internal void ResetNodes()
		{
			Text = "Chart";
			Nodes.Clear();
		}
	}

	// RadarAxisLabels
	private class RadarAxisLabelsNode : ChartExplorerNode
	{
		/// <summary>
		/// The series whose radar axis labels are edited. The child selectors are built from it.
		/// </summary>
		private ISeries series;

		internal RadarAxisLabelsNode(TreeNavigationForm form, ISeries iseries):base(form)
		{
			series = iseries;
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "RadarAxisLabels";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartRadarAxisLabels));
			if(panel == null)
			{
				panel = new PanelChartRadarAxisLabels(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Number format, alignment and font children, all aimed at
		/// ChartElementKind.RadarAxisLabels for this series. There is no fill or line child.
		/// </summary>
		private void BuildChildNodes()
		{
			Text = "Radar Labels";

			Nodes.Clear();
			Nodes.Add(new NumberFormatNode(GetMainForm(), new NumberFormatting.NumberFormatSource.ChartNumberFormatSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.RadarAxisLabels, series))));
			Nodes.Add(new AlignmentNode(GetMainForm(), new AlignmentFormatting.AlignmentSource.ChartAlignmentSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.RadarAxisLabels, series))));
			Nodes.Add(new FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.FontFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.RadarAxisLabels, series))));
		}
	}

	// Series
	private class SeriesNode:ChartExplorerNode
	{
		private ISeries series;

		/// <summary>
		/// Points at the current TrendlinesNode child, or null when the series has no trendlines
		/// flag. Rebuild keeps it in step so RefreshTrendlines touches only a live node.
		/// </summary>
		private TrendlinesNode trendlinesNode;
		/// <summary>
		/// Together with the fields below, this is the snapshot from the last Rebuild. SetSeries
		/// compares a fresh snapshot against it to decide whether the children must be rebuilt.
		/// </summary>
		private int seriesIndex;
		/// <summary>
		/// The subtype of the series group. It decides in Rebuild whether the fill child is shown.
		/// </summary>
		private Month2 chartGroupType;
		private SeriesFlags seriesFlags;
		private ErrorBarFlags errorBarFlags;
		/// <summary>
		/// True only when the error bar flag is set and the chart type supports that direction, as
		/// worked out in GetSeriesFeatures.
		/// </summary>
		private bool showXErrorBars;
		private bool showYErrorBars;

		internal SeriesNode(TreeNavigationForm form, ISeries iseries):base(form)
		{
			Rebuild(iseries);
		}

		internal override bool CanPaste() {return true;}
		/// <summary>
		/// Deletion is allowed whenever the chart sheet is editable.
		/// </summary>
		internal override bool CanDelete() {return HasChart();}
		internal override void OnSelected() {ExecuteCommand(new ChartCommand.DeleteSeriesCommand(GetChart(), series));}
		internal override string GetNodeName() {return "Series";}

		internal ISeries GetSeries()
		{
			return series;
		}

		/// <summary>
		/// Recomputes the position, group subtype, flags and error bar directions. If all six match
		/// the stored snapshot, only the label and series reference are updated and the children
		/// stay. Any difference runs a full Rebuild. For example, a series that moves from position
		/// 0 to 1 differs in index and is rebuilt.
		/// </summary>
		internal void SetSeries(ISeries iseries)
		{
			int	index;
			Month2	groupType;
			SeriesFlags	flags;
			ErrorBarFlags	errorFlags;
			bool		errorBarsShowX;
			bool		errorBarsShowY;

			index = GetSeriesIndex(iseries);
			groupType = GetChartGroupType(iseries);
			GetSeriesFeatures(iseries, out flags, out errorFlags, out errorBarsShowX, out errorBarsShowY);

			if(seriesIndex == index
				&& chartGroupType == groupType
				&& seriesFlags == flags
				&& errorBarFlags == errorFlags
				&& showXErrorBars == errorBarsShowX
				&& showYErrorBars == errorBarsShowY)
			{
				string text = iseries.Name;
				// Assigns Text only when the name changed, so an unchanged label is not rewritten.
				if(!string.Equals(Text, text))
					Text = text;
				series = iseries;
			}
			else
				Rebuild(iseries);
		}

		internal override object GetKey()
		{
			return series;
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(ChartSeriesPanel));
			if(panel == null)
			{
				panel = new ChartSeriesPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as ChartSeriesPanel).SetSeries(series);
		}

		internal void RefreshTrendlines()
		{
			if(trendlinesNode != null)
				trendlinesNode.SyncTrendlines();
		}

		/// <summary>
		/// Stores the new snapshot, then rebuilds every child after the first two. The chart-type
		/// and data-source children are created once and kept across rebuilds.
		/// </summary>
		private void Rebuild(ISeries iseries)
		{
			series			= iseries;
			seriesIndex		= GetSeriesIndex(series);
			chartGroupType	= GetChartGroupType(series);
			GetSeriesFeatures(series, out seriesFlags, out errorBarFlags, out showXErrorBars, out showYErrorBars);
			Text			= series.Name;

			// First build: the node has no children yet, so the two fixed children are added at
			// positions 0 and 1.
			if(Nodes.Count == 0)
			{
				Nodes.Add(new SeriesChartTypeNode(GetMainForm(), series));
				Nodes.Add(new SeriesDataNode(GetMainForm(), series));
			}
			else
			{
				// Removes from the end down to index 2. With 6 children, i goes 5, 4, 3, 2 and
				// each is removed, then the loop stops at 1, leaving indices 0 and 1.
				int i = Nodes.Count;
				while(--i > 1)
					Nodes.RemoveAt(i);
			}

			// showMarkers is always true here. showLines turns false only for the April and May
			// subtypes. showLines gates the fill child and showMarkers the line child.
			bool showLines								= true;
			bool showMarkers							= true;
			switch(chartGroupType)
			{
				case Month2.April:
				case Month2.May: 	showLines		= false; break;
			}

			// These flags come from GetSeriesFeatures, which has already cleared any feature the
			// series group lacks.
			bool hasDropLines							= (seriesFlags & SeriesFlags.DropLines) != 0;
			bool hasHiLoLines							= (seriesFlags & SeriesFlags.HiLoLines) != 0;
			// The UpDownBars flag adds two children, up bars then down bars, each with fill and
			// line targets for its own element kind.
			bool hasSeriesLines							= (seriesFlags & SeriesFlags.UpDownBars) != 0;
			bool hasTrendlines							= (errorBarFlags & ErrorBarFlags.Trendlines) != 0;
			bool hasErrorBars							= (errorBarFlags & ErrorBarFlags.ErrorBars) != 0;
			bool hasRadarAxisLabels						= (seriesFlags & SeriesFlags.RadarAxisLabels) != 0;

			if(showLines)
				Nodes.Add(new FillNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.Series, series))));
			if(showMarkers)
				Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.Series, series))));
			if(hasDropLines)
				Nodes.Add(new LineNode.DropLinesNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.DropLines, series))));
			if(hasHiLoLines)
				Nodes.Add(new LineNode.HighLowLinesNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.HiLoLines, series))));
			if(hasSeriesLines)
			{
				Nodes.Add(new FormattedAreaNode.UpBarsNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.UpBars, series)), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.UpBars, series))));
				Nodes.Add(new FormattedAreaNode.DownBarsNode(GetMainForm(), new FillFormatCommands.FillFormatTarget.FillFormatAdapter(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.DownBars, series)), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(ChartElementKind.DownBars, series))));
			}
			// The field is cleared when trendlines are absent, so a stale TrendlinesNode removed
			// above is no longer reachable through RefreshTrendlines.
			if(hasTrendlines)
				Nodes.Add(trendlinesNode = new TrendlinesNode(GetMainForm(), series));
			else
				trendlinesNode = null;
			// One error bar child per supported direction. When both X and Y are supported, X is
			// added first.
			if(hasErrorBars)
			{
				if(showXErrorBars)
					Nodes.Add(new SeriesErrorBarsNode(GetMainForm(), series, SpreadsheetGear.Charts.ErrorBarDirection.X));
				if(showYErrorBars)
					Nodes.Add(new SeriesErrorBarsNode(GetMainForm(), series, SpreadsheetGear.Charts.ErrorBarDirection.Y));
			}

			if(hasRadarAxisLabels)
				Nodes.Add(new RadarAxisLabelsNode(GetMainForm(), series));
		}

		/// <summary>
		/// Casts the series to ChartRecords, which throws InvalidCastException for any other
		/// ISeries implementation. GetSeriesIndex and GetSeriesFeatures use the same cast.
		/// </summary>
		private Month2 GetChartGroupType(ISeries iseries)
		{
			return ((ChartRecords) iseries).GetSeriesGroup().GetSubtype();
		}

		private int GetSeriesIndex(ISeries iseries)
		{
			return ((ChartRecords) iseries).GetPositionIndex();
		}

		/// <summary>
		/// Starts from the flags reported by ControlHelper and clears each feature the series group
		/// does not have. For example, reported DropLines|HiLoLines with only HasDropLines true
		/// leaves just DropLines. errorFlags is not masked here. Each error bar direction is
		/// enabled only if the error bar flag is set and the chart type supports that direction.
		/// </summary>
		private static void GetSeriesFeatures(ISeries iseries, out SeriesFlags flags, out ErrorBarFlags errorFlags, out bool showX, out bool showY)
		{
			ControlHelper.GetSeriesFlags(iseries, out flags, out errorFlags);
			ChartContext context = ((ChartRecords) iseries).GetSeriesGroup();
			if(!context.HasDropLines)
				flags &= ~SeriesFlags.DropLines;
			if(!context.HasHiLoLines)
				flags &= ~SeriesFlags.HiLoLines;
			if(!context.HasUpDownBars)
				flags &= ~SeriesFlags.UpDownBars;
			if(!context.HasRadarAxisLabels)
				flags &= ~SeriesFlags.RadarAxisLabels;
			showY = false;
			showX = false;
			if((errorFlags & ErrorBarFlags.ErrorBars) != 0)
			{
				if(context.GetChartTypeInfo().SupportsErrorBarDirection(SpreadsheetGear.Charts.ErrorBarDirection.X))
					showX = true;
				if(context.GetChartTypeInfo().SupportsErrorBarDirection(SpreadsheetGear.Charts.ErrorBarDirection.Y))
					showY = true;
			}
		}
	}

	// SeriesChartType
	private class SeriesChartTypeNode:ChartExplorerNode
	{
		/// <summary>
		/// A source scoped to one series, unlike the root's chart-level source. Both are shown in
		/// the same shared PanelChartType.
		/// </summary>
		private ChartTypeFormatting.ChartTypeSource chartTypeSource;

		internal SeriesChartTypeNode(TreeNavigationForm form, ISeries iseries):base(form)
		{
			chartTypeSource = new ChartTypeFormatting.ChartTypeSource.SeriesChartTypeSource(GetController(), iseries);
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "SeriesChartType";
		}

		/// <summary>
		/// Passes true when it creates the panel first. If the root created the panel earlier, the
		/// root's argument stays in effect.
		/// </summary>
		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartType));
			if(panel == null)
			{
				panel = new PanelChartType(GetController(), true);
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as PanelChartType).ShowChartType(chartTypeSource);
		}

		private void BuildChildNodes()
		{
			Text = "Chart Type";

			Nodes.Clear();
		}
	}

	// SeriesData
	private class SeriesDataNode:ChartExplorerNode
	{
		/// <summary>
		/// The series whose data source the shared ChartSeriesDataPanel edits.
		/// </summary>
		private ISeries series;

		internal SeriesDataNode(TreeNavigationForm form, ISeries iseries):base(form)
		{
			series = iseries;
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "SeriesData";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(ChartSeriesDataPanel));
			if(panel == null)
			{
				panel = new ChartSeriesDataPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as ChartSeriesDataPanel).SetSeries(series);
		}

		private void BuildChildNodes()
		{
			Text = "Data Source";

			Nodes.Clear();
		}
	}

	// SeriesErrorBars
	private class SeriesErrorBarsNode:ChartExplorerNode
	{
		private ISeries series;
		/// <summary>
		/// X selects the X error bar element and label. Any other value is treated as Y in
		/// BuildChildNodes.
		/// </summary>
		private SpreadsheetGear.Charts.ErrorBarDirection direction;

		internal SeriesErrorBarsNode(TreeNavigationForm form, ISeries iseries, SpreadsheetGear.Charts.ErrorBarDirection errorBarDirection):base(form)
		{
			series = iseries;
			direction = errorBarDirection;
			BuildChildNodes();
		}

		internal override string GetNodeName()
		{
			return "SeriesErrorBars";
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(SeriesErrorBarsPanel));
			if(panel == null)
			{
				panel = new SeriesErrorBarsPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// The shared panel receives both the series and the direction, so one SeriesErrorBarsPanel
		/// serves X and Y nodes.
		/// </summary>
		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as SeriesErrorBarsPanel).SetSeries(series, direction);
		}

		/// <summary>
		/// A single Line child bound to the error bar element for this series and direction.
		/// </summary>
		private void BuildChildNodes()
		{
			string text;
			ChartElementKind elementKind;

			switch(direction)
			{
				case SpreadsheetGear.Charts.ErrorBarDirection.X:
					text = "X Error Bars";
					elementKind = ChartElementKind.XErrorBars;
					break;
				default:
					text = "Y Error Bars";
					elementKind = ChartElementKind.YErrorBars;
					break;
			}

			Text = text;
			Nodes.Clear();
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForSeries(elementKind, series))));
		}
	}

	// SeriesCollection
	private class SeriesCollectionNode:ChartExplorerNode
	{
		internal SeriesCollectionNode(TreeNavigationForm form):base(form)
		{
			BuildSeriesNodes();
		}

		internal override bool ShowsAddSeries()
		{
			return true;
		}

		/// <summary>
		/// Requires an editable chart sheet and fewer than 255 series. GetSeriesCount counts 0 when
		/// no chart is active.
		/// </summary>
		internal override bool CanAddSeries()
		{
			return HasChart() && GetSeriesCount()<255;
		}

		internal override string GetNodeName()
		{
			return "SeriesCollection";
		}

		/// <summary>
		/// Tag is set to a marker before the command runs. While Tag is non-null, SyncSeries
		/// replaces it with any SeriesNode it newly creates, so the new series node can be found
		/// afterwards. If the command reports failure, Tag is reset to null.
		/// </summary>
		internal override void AddSeries()
		{
			Tag = "AddSeries";
			ChartCommand.AddSeriesCommand command = new ChartCommand.AddSeriesCommand(GetChart());
			if(!ExecuteCommand(command))
				Tag = null;
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(ChartSeriesCollectionPanel));
			if(panel == null)
			{
				panel = new ChartSeriesCollectionPanel(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Two passes. The first removes nodes whose series has left the collection. The second
		/// walks the collection in order so that node i matches series i, moving an existing node
		/// or creating a new one. For example, nodes [A,B,C] with collection [C,A] become [A,C]
		/// after pass one, then C is moved to index 0, giving [C,A].
		/// </summary>
		internal void SyncSeries()
		{
			ISeriesCollection seriesCollection = GetSeriesCollection();
			int i = Nodes.Count;
			// Walks backwards so that removing a node does not shift the indices still to be
			// visited.
			while(--i > -1)
			{
				SeriesNode seriesNode = Nodes[i] as SeriesNode;
				if(seriesNode != null)
				{
					ISeries iseries = seriesNode.GetSeries();
					if(!ContainsSeries(seriesCollection, iseries))
						Nodes.Remove(seriesNode);
				}
			}
			// With no active chart the collection is null. Pass one then removed every series
			// node, because ContainsSeries is false for null, and reordering is skipped.
			if(seriesCollection != null)
			{
				int index = 0;
				for(int i2 = 0; i2 < seriesCollection.Count; i2++)
				{
					ISeries iseries = seriesCollection[i2];
					// Non-series children, if any, are treated like a mismatch at this position.
					SeriesNode node = (index<Nodes.Count) ? Nodes[index] as SeriesNode : null;
					if(node == null || node.GetSeries() != iseries)
					{
						// Reuses a node found by FindDescendant, moving it to this position so its
						// children survive the reorder. A new node is created only if none is
						// found.
						node = (SeriesNode)FindDescendant(iseries);
						if(node == null)
						{
							node = new SeriesNode(GetMainForm(), iseries);
							// Replaces the AddSeries marker with the freshly created node. This
							// happens only while an add is pending.
							if(Tag != null)
								Tag = node;
						}
						else
							Nodes.Remove(node);
						Nodes.Insert(index, node);
					}
					// Always refreshes the node, which either updates its label or rebuilds its
					// children if the series' features changed.
					node.SetSeries(iseries);
					++index;
				}
				// Runs after the order is settled, so any pending action sees the final node
				// positions.
				RunPendingAction(false, false);
			}
		}

		/// <summary>
		/// Visits series nodes from last to first and resyncs each one's trendlines. Any other
		/// children are skipped.
		/// </summary>
		internal void RefreshTrendlines()
		{
			int i = Nodes.Count;
			while(--i > -1)
			{
				SeriesNode node = Nodes[i] as SeriesNode;
				if(node != null)
					node.RefreshTrendlines();
			}
		}

		/// <summary>
		/// Null when there is no active chart. Callers must handle that instead of reading
		/// GetChart() directly.
		/// </summary>
		private ISeriesCollection GetSeriesCollection()
		{
			if(!HasPageSetup())
				return null;
			return GetChart().SeriesCollection;
		}

		private int GetSeriesCount()
		{
			ISeriesCollection seriesCollection = GetSeriesCollection();
			if(seriesCollection == null)
				return 0;
			return seriesCollection.Count;
		}

		/// <summary>
		/// Compares by reference. A null collection contains nothing, so every series node is
		/// treated as removed.
		/// </summary>
		private bool ContainsSeries(ISeriesCollection seriesCollection, ISeries iseries)
		{
			if(seriesCollection != null)
			{
				for(int i=0; i<seriesCollection.Count; i++)
					if(seriesCollection[i] == iseries)
						return true;
			}
			return false;
		}

		/// <summary>
		/// Initial build: one SeriesNode per series in collection order, or none when no chart is
		/// active.
		/// </summary>
		private void BuildSeriesNodes()
		{
			Text = "Series";

			Nodes.Clear();
			ISeriesCollection seriesCollection = GetSeriesCollection();
			if(seriesCollection != null)
			{
				for(int i = 0; i < seriesCollection.Count; i++)
				{
					ISeries iseries = seriesCollection[i];
					Nodes.Add(new SeriesNode(GetMainForm(), iseries));
				}
			}
		}
	}

	// Trendline
	private class TrendlineNode:ChartExplorerNode
	{
		private ITrendline trendline;
		/// <summary>
		/// The trendline's Index at the last Rebuild. SetTrendline compares against it to decide
		/// whether to rebuild.
		/// </summary>
		private int trendlineIndex;

		internal TrendlineNode(TreeNavigationForm form, ITrendline itrendline):base(form)
		{
			Rebuild(itrendline);
		}

		internal override bool CanPaste() {return true;}
		/// <summary>
		/// Deletion is allowed whenever the chart sheet is editable.
		/// </summary>
		internal override bool CanDelete() {return HasChart();}
		internal override void OnSelected() {ExecuteCommand(new ChartCommand.DeleteTrendlineCommand(GetChart(), trendline));}
		internal override string GetNodeName() {return "Trendline";}

		internal ITrendline GetTrendline()
		{
			return trendline;
		}

		/// <summary>
		/// When the index is unchanged, only the label and reference are refreshed. A different
		/// index rebuilds the single Line child for the new trendline.
		/// </summary>
		internal void SetTrendline(ITrendline itrendline)
		{
			int	index;

			index = itrendline.Index;

			if(trendlineIndex == index)
			{
				string text = ControlHelper.GetTrendlineName(itrendline);
				if(!string.Equals(Text, text))
					Text = text;
				trendline = itrendline;
			}
			else
				Rebuild(itrendline);
		}

		internal override object GetKey()
		{
			return trendline;
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartTrendline));
			if(panel == null)
			{
				panel = new PanelChartTrendline(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		internal override void ApplyValue(OptionsPanelBase panel)
		{
			(panel as PanelChartTrendline).SetTrendline(trendline);
		}

		/// <summary>
		/// Stores the trendline and its index, sets the label from ControlHelper, and replaces all
		/// children with one Line node aimed at this trendline.
		/// </summary>
		private void Rebuild(ITrendline itrendline)
		{
			trendline = itrendline;
			trendlineIndex = trendline.Index;
			Text = ControlHelper.GetTrendlineName(trendline);

			Nodes.Clear();
			Nodes.Add(new LineNode(GetMainForm(), new LineFormatting.LineFormatSource.ChartLineSource(GetMainForm().GetContext(), ChartElementSelector.ForTrendline(ChartElementKind.Trendline, trendline))));
		}
	}

	// Trendlines
	private class TrendlinesNode:ChartExplorerNode
	{
		private ISeries series;

		internal TrendlinesNode(TreeNavigationForm form, ISeries iseries):base(form)
		{
			series = iseries;
			BuildTrendlineNodes();
		}

		internal override bool ShowsAddTrendline()
		{
			return true;
		}

		/// <summary>
		/// Allows adding while the series holds fewer than 255 trendlines. Unlike CanAddSeries,
		/// this does not check HasChart().
		/// </summary>
		internal override bool CanAddTrendline()
		{
			return GetTrendlineCount()<255;
		}

		internal override string GetNodeName()
		{
			return "Trendlines";
		}

		/// <summary>
		/// Same pattern as AddSeries: the marker Tag is swapped for a new TrendlineNode during
		/// SyncTrendlines, or reset to null if the command reports failure.
		/// </summary>
		internal override void AddTrendline()
		{
			Tag = "AddTrendline";
			ChartCommand.AddTrendlineCommand command = new ChartCommand.AddTrendlineCommand(GetChart(), series);
			if(!ExecuteCommand(command))
				Tag = null;
		}

		internal override OptionsPanelBase CreateValue(ControlRegistry registry)
		{
			OptionsPanelBase panel = registry.FindByType(typeof(PanelChartTrendlines));
			if(panel == null)
			{
				panel = new PanelChartTrendlines(GetController());
				registry.Add(panel);
			}
			ApplyValue(panel);
			return panel;
		}

		/// <summary>
		/// Works like SyncSeries: nodes for trendlines no longer on the series are removed from the
		/// end backwards, then the remaining ones are reordered to match the collection. Missing
		/// nodes are created, and each node is refreshed through SetTrendline.
		/// </summary>
		internal void SyncTrendlines()
		{
			ITrendlines itrendlines = GetTrendlines();
			int i = Nodes.Count;
			while(--i > -1)
			{
				TrendlineNode trendlineNode = Nodes[i] as TrendlineNode;
				if(trendlineNode != null)
				{
					ITrendline itrendline = trendlineNode.GetTrendline();
					if(!ContainsTrendline(itrendlines, itrendline))
						Nodes.Remove(trendlineNode);
				}
			}
			if(itrendlines != null)
			{
				int index = 0;
				for(int i2 = 0; i2 < itrendlines.Count; i2++)
				{
					ITrendline itrendline = itrendlines[i2];
					TrendlineNode node = (index<Nodes.Count) ? Nodes[index] as TrendlineNode : null;
					if(node == null || node.GetTrendline() != itrendline)
					{
						// Moves an existing node for this trendline to the current position,
						// keeping its Line child, before falling back to a new node.
						node = (TrendlineNode)FindDescendant(itrendline);
						if(node == null)
						{
							node = new TrendlineNode(GetMainForm(), itrendline);
							if(Tag != null)
								Tag = node;
						}
						else
							Nodes.Remove(node);
						Nodes.Insert(index, node);
					}
					node.SetTrendline(itrendline);
					++index;
				}
				// Runs after the nodes match the collection order, so a pending add-trendline
				// selection can find its node.
				RunPendingAction(false, false);
			}
		}

		/// <summary>
		/// Read from the series on each call, so the count and contents reflect the series' current
		/// state.
		/// </summary>
		private ITrendlines GetTrendlines()
		{
			return series.Trendlines;
		}

		private int GetTrendlineCount()
		{
			return GetTrendlines().Count;
		}

		/// <summary>
		/// Compares by reference, so a trendline object replaced in the collection counts as
		/// removed even if its index is the same.
		/// </summary>
		private bool ContainsTrendline(ITrendlines itrendlines, ITrendline itrendline)
		{
			for(int i=0; i<itrendlines.Count; i++)
				if(itrendlines[i] == itrendline)
					return true;
			return false;
		}

		/// <summary>
		/// Initial build: one TrendlineNode per trendline of the series, in collection order.
		/// </summary>
		private void BuildTrendlineNodes()
		{
			Text = "Trendlines";

			Nodes.Clear();
			ITrendlines itrendlines = GetTrendlines();
			for(int i = 0; i < itrendlines.Count; i++)
			{
				ITrendline itrendline = itrendlines[i];
				Nodes.Add(new TrendlineNode(GetMainForm(), itrendline));
			}
		}
	}
	#endregion
}
