using System.Collections.Generic;
using SpreadsheetGear.Charts;

/// <summary>
/// The axis layouts of one axis group while a chart is laid out and drawn: standard layouts for
/// category and value axes, a radar layout for the value axis of radar groups, and a hidden
/// layout for the series axis.
/// </summary>
internal class AxisHolder
{
	private readonly ElementRedrawer owner;
	private readonly int index;
	private AxisLayout categoryLayout;
	private AxisLayout valueLayout;
	private AxisLayout seriesLayout;

	internal AxisHolder(ElementRedrawer owner, int index)
	{
		this.owner = owner;
		this.index = index;
	}

	internal int GetIndex()
	{
		return index;
	}

	internal ChartBuilder GetBuilder()
	{
		return owner.GetBuilder();
	}

	/// <summary>
	/// Null when the group has no such axis.
	/// </summary>
	internal AxisLayout GetAxisLayout(AxisType type)
	{
		switch (type)
		{
			case AxisType.Category:
				return categoryLayout;
			case AxisType.Value:
				return valueLayout;
			default:
				return seriesLayout;
		}
	}

	/// <summary>
	/// The perpendicular layout of a category or value axis; series axes have none.
	/// </summary>
	internal AxisLayout GetCrossAxisLayout(AxisType type)
	{
		switch (type)
		{
			case AxisType.Category:
				return valueLayout;
			case AxisType.Value:
				return categoryLayout;
			default:
				return null;
		}
	}

	/// <summary>
	/// The layout of the same axis type in the previous axis group, whose scale a hidden axis of
	/// this group may share.
	/// </summary>
	internal AxisLayout GetPreviousAxisLayout(AxisType type)
	{
		AxisHolder previous = owner.GetAxisHolder(index - 1);
		return previous != null ? previous.GetAxisLayout(type) : null;
	}

	/// <summary>
	/// Creates a layout for every axis the group's chart groups use.
	/// </summary>
	internal void Build(Axes axes, ChartAdapter.ChartLayout.SeriesGroupInfo info)
	{
		categoryLayout = null;
		valueLayout = null;
		seriesLayout = null;
		if (info.HasAxis(AxisType.Category))
		{
			categoryLayout = new AxisLayout.StandardAxisLayout(this);
			categoryLayout.SetAxis(axes.GetAxis(AxisType.Category));
		}
		if (info.HasAxis(AxisType.Value))
		{
			if (info.IsRadar())
			{
				valueLayout = new AxisLayout.RadarAxisLayout(this);
			}
			else
			{
				valueLayout = new AxisLayout.StandardAxisLayout(this);
			}
			valueLayout.SetAxis(axes.GetAxis(AxisType.Value));
		}
		if (info.HasAxis(AxisType.Series))
		{
			seriesLayout = new AxisLayout.NoneAxisLayout(this);
			seriesLayout.SetAxis(axes.GetAxis(AxisType.Series));
		}
	}

	internal void ApplyAxisState(ChartAdapter.ChartLayout.SeriesGroupInfo info)
	{
		if (categoryLayout != null)
		{
			categoryLayout.ApplyAxisState(info);
		}
		if (valueLayout != null)
		{
			valueLayout.ApplyAxisState(info);
		}
		if (seriesLayout != null)
		{
			seriesLayout.ApplyAxisState(info);
		}
	}

	internal void LinkPreviousScales()
	{
		if (categoryLayout != null)
		{
			categoryLayout.LinkPreviousScale();
		}
		if (valueLayout != null)
		{
			valueLayout.LinkPreviousScale();
		}
		if (seriesLayout != null)
		{
			seriesLayout.LinkPreviousScale();
		}
	}

	internal void LayoutLabels(ChartUpdateContext context)
	{
		if (categoryLayout != null)
		{
			categoryLayout.LayoutLabels(context);
		}
		if (valueLayout != null)
		{
			valueLayout.LayoutLabels(context);
		}
		if (seriesLayout != null)
		{
			seriesLayout.LayoutLabels(context);
		}
	}

	internal void LayoutTitles(ChartUpdateContext context)
	{
		if (categoryLayout != null)
		{
			categoryLayout.LayoutTitle(context);
		}
		if (valueLayout != null)
		{
			valueLayout.LayoutTitle(context);
		}
		if (seriesLayout != null)
		{
			seriesLayout.LayoutTitle(context);
		}
	}

	internal void Paint(ChartUpdateContext context)
	{
		if (categoryLayout != null)
		{
			categoryLayout.PaintAxis(context);
		}
		if (valueLayout != null)
		{
			valueLayout.PaintAxis(context);
		}
		if (seriesLayout != null)
		{
			seriesLayout.PaintAxis(context);
		}
	}

	/// <summary>
	/// Drives the axis layouts of every axis group through the layout stages and paint passes of
	/// a plot area. The stage of each pass is stored on the update context, where the layouts
	/// read it.
	/// </summary>
	internal class ElementRedrawer
	{
		private readonly ChartBuilder builder;
		private readonly List<AxisHolder> holders;

		internal ElementRedrawer(ChartBuilder builder)
		{
			this.builder = builder;
			holders = new List<AxisHolder>();
		}

		internal ChartBuilder GetBuilder()
		{
			return builder;
		}

		/// <summary>
		/// Null for an index without an axis group.
		/// </summary>
		internal AxisHolder GetAxisHolder(int index)
		{
			if (index < 0 || index >= holders.Count)
			{
				return null;
			}
			return holders[index];
		}

		/// <summary>
		/// Rebuilds one holder per axis group and applies the current axis settings.
		/// </summary>
		internal void SetAxes(IAxes axes)
		{
			ChartAdapter chart = builder.GetSeriesData();
			List<Axes> groups = ((Axes.AxesImpl)axes).GetGroups();
			holders.Clear();
			for (int i = 0; i < groups.Count; i++)
			{
				AxisHolder holder = new AxisHolder(this, i);
				holder.Build(groups[i], chart.GetGroupInfo(i));
				holders.Add(holder);
			}
			ApplyAxisStates();
		}

		/// <summary>
		/// The data stage (Other) rebuilds the layouts from the chart's axes, and the first layout
		/// stage (Line) refreshes their settings, before the labels of every axis are laid out.
		/// </summary>
		internal void LayoutElements(ChartUpdateContext context, ChartType2 stage)
		{
			context.SetElementPhase(stage);
			if (stage == ChartType2.Other)
			{
				SetAxes(builder.GetSeriesData().Axes);
			}
			else if (stage == ChartType2.Line)
			{
				ApplyAxisStates();
			}
			for (int i = 0; i < holders.Count; i++)
			{
				holders[i].LayoutLabels(context);
			}
		}

		internal void LayoutAxes(ChartUpdateContext context, ZoomLevel phase)
		{
			context.SetDragPhase(phase);
			for (int i = 0; i < holders.Count; i++)
			{
				holders[i].LayoutTitles(context);
			}
		}

		internal void RenderElements(ChartUpdateContext context, TextAnchor anchor)
		{
			context.SetAxisRedrawStage(anchor);
			for (int i = 0; i < holders.Count; i++)
			{
				holders[i].Paint(context);
			}
		}

		/// <summary>
		/// Every layout takes its settings before any links to the previous group's scale, since
		/// taking the settings drops the links.
		/// </summary>
		private void ApplyAxisStates()
		{
			ChartAdapter chart = builder.GetSeriesData();
			for (int i = 0; i < holders.Count; i++)
			{
				holders[i].ApplyAxisState(chart.GetGroupInfo(i));
			}
			for (int i = 0; i < holders.Count; i++)
			{
				holders[i].LinkPreviousScales();
			}
		}
	}
}
