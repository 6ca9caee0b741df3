using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Charts;

/// <summary>
/// One axis group of a chart (primary or secondary): its category, value and series axes.
/// </summary>
internal class Axes
{
	private readonly AxesImpl owner;
	private readonly int index;
	private readonly AxisAdapter categoryAxis;
	private readonly AxisAdapter valueAxis;
	private readonly AxisAdapter seriesAxis;

	internal Axes(AxesImpl owner, int index)
	{
		this.owner = owner;
		this.index = index;
		categoryAxis = new AxisAdapter(this, AxisType.Category);
		valueAxis = new AxisAdapter(this, AxisType.Value);
		seriesAxis = new AxisAdapter(this, AxisType.Series);
	}

	internal AxisAdapter GetAxis(AxisType type)
	{
		switch (type)
		{
			case AxisType.Category:
				return categoryAxis;
			case AxisType.Value:
				return valueAxis;
			default:
				return seriesAxis;
		}
	}

	internal int GetIndex()
	{
		return index;
	}

	internal ChartAdapter GetChart()
	{
		return owner.GetChart();
	}

	internal void Reset()
	{
		categoryAxis.Reset();
		valueAxis.Reset();
		seriesAxis.Reset();
	}

	internal void ApplyTheme(CellFormat format)
	{
		categoryAxis.ApplyTheme(format);
		valueAxis.ApplyTheme(format);
		seriesAxis.ApplyTheme(format);
	}

	/// <summary>
	/// Gives the axis titles of the group a text format where none was read.
	/// </summary>
	internal void EnsureTextFormat()
	{
		categoryAxis.EnsureTextFormat();
		valueAxis.EnsureTextFormat();
		seriesAxis.EnsureTextFormat();
	}

	internal void ClearFormatting()
	{
		categoryAxis.ClearFormatting();
		valueAxis.ClearFormatting();
		seriesAxis.ClearFormatting();
	}

	internal void Close(Worksheet2 sheet)
	{
		categoryAxis.Close(sheet);
		valueAxis.Close(sheet);
		seriesAxis.Close(sheet);
	}

	internal void Visit(FormulaNodes.NodeVisitor visitor)
	{
		categoryAxis.Visit(visitor);
		valueAxis.Visit(visitor);
		seriesAxis.Visit(visitor);
	}

	internal void ResetStyles()
	{
		categoryAxis.ResetStyles();
		valueAxis.ResetStyles();
		seriesAxis.ResetStyles();
	}

	internal void CopyFrom(Axes source, FormulaNodes.ChartEventArgs args)
	{
		categoryAxis.CopyFrom(source.categoryAxis, args);
		valueAxis.CopyFrom(source.valueAxis, args);
		seriesAxis.CopyFrom(source.seriesAxis, args);
	}

	/// <summary>
	/// The axes of a group without axes (pie groups) are not written. A scatter group writes two
	/// value ranges; 3-D groups with a series axis add it last. The titles follow the axes.
	/// </summary>
	internal void WriteBinary(BiffRecordWriter writer)
	{
		ChartAdapter.ChartLayout.SeriesGroupInfo info = GetChart().GetGroupInfo(index);
		if (!info.HasAxes())
		{
			return;
		}
		categoryAxis.WriteBinary(writer, categoryAxis.PlotsValues());
		valueAxis.WriteBinary(writer, true);
		if (info.HasAxis(AxisType.Series))
		{
			seriesAxis.WriteBinary(writer, false);
		}
		valueAxis.WriteTitleBinary(writer);
		categoryAxis.WriteTitleBinary(writer);
		if (info.HasAxis(AxisType.Series))
		{
			seriesAxis.WriteTitleBinary(writer);
		}
	}

	/// <summary>
	/// Writes the axes the group's chart groups refer to: category and value axes for groups
	/// with axes, and the series axis of 3-D charts.
	/// </summary>
	internal void WriteXml(ElementWriter2 writer)
	{
		ChartAdapter chart = GetChart();
		ChartContext group = chart.GetChartGroups().FindChartGroup(index);
		if (group == null || !chart.GetGroupInfo(index).HasAxes())
		{
			return;
		}
		categoryAxis.WriteXml(writer);
		valueAxis.WriteXml(writer);
		if (chart.Is3D())
		{
			seriesAxis.WriteXml(writer);
		}
	}

	/// <summary>
	/// The axes of a chart (IAxes, IHasAxis): the axis groups, primary first.
	/// </summary>
	internal class AxesImpl : IAxes, IHasAxis
	{
		private readonly ChartAdapter chart;
		private readonly List<Axes> groups;

		internal AxesImpl(ChartAdapter chart)
		{
			this.chart = chart;
			groups = new List<Axes>();
		}

		#region IAxes and IHasAxis

		public IAxis this[AxisType axisType]
		{
			get { return this[axisType, SpreadsheetGear.Charts.AxisGroup.Primary]; }
		}

		/// <summary>
		/// Null when the chart does not show that axis.
		/// </summary>
		public IAxis this[AxisType axisType, SpreadsheetGear.Charts.AxisGroup axisGroup]
		{
			get
			{
				chart.RequireWorksheet();
				ChartPositionHelper.ValidateAxisType(axisType);
				ChartPositionHelper.ValidateAxisGroup(axisGroup);
				if (!HasAxis(axisType, (int)axisGroup))
				{
					return null;
				}
				return GetAxis(axisType, (int)axisGroup);
			}
		}

		/// <summary>
		/// An axis is shown when its group exists, the group's chart groups use that axis and
		/// the axis is not hidden. Only existing axes can be shown or hidden.
		/// </summary>
		bool IHasAxis.this[AxisType axisType, SpreadsheetGear.Charts.AxisGroup axisGroup]
		{
			get
			{
				chart.RequireWorksheet();
				ChartPositionHelper.ValidateAxisType(axisType);
				ChartPositionHelper.ValidateAxisGroup(axisGroup);
				return HasAxis(axisType, (int)axisGroup);
			}
			set
			{
				chart.RequireWorksheet();
				ChartPositionHelper.ValidateAxisType(axisType);
				ChartPositionHelper.ValidateAxisGroup(axisGroup);
				int index = (int)axisGroup;
				if (index >= groups.Count || !chart.GetGroupInfo(index).HasAxis(axisType))
				{
					ChartPositionHelper.ThrowNoChartObject();
				}
				GetAxis(axisType, index).SetVisible(value);
				chart.MarkDirty(CellEventKind.ChartLines, EffectFlags.Blur);
			}
		}

		#endregion

		internal ChartAdapter GetChart()
		{
			return chart;
		}

		/// <summary>
		/// The group at index, creating groups up to it.
		/// </summary>
		internal Axes GetGroup(int index)
		{
			EnsureAxisGroup(index);
			return groups[index];
		}

		internal List<Axes> GetGroups()
		{
			return groups;
		}

		internal void ApplyTheme(CellFormat format)
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].ApplyTheme(format);
			}
		}

		internal void EnsureTextFormat()
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].EnsureTextFormat();
			}
		}

		internal void ClearFormatting()
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].ClearFormatting();
			}
		}

		internal void Close(Worksheet2 sheet)
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].Close(sheet);
			}
			groups.Clear();
		}

		internal void Visit(FormulaNodes.NodeVisitor visitor)
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].Visit(visitor);
			}
		}

		internal void ResetStyles()
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].ResetStyles();
			}
		}

		/// <summary>
		/// The group must exist: ChartContext.SetAxisGroupIndex makes sure it does.
		/// </summary>
		internal AxisAdapter GetAxis(AxisType type, int index)
		{
			return groups[index].GetAxis(type);
		}

		/// <summary>
		/// Null when the group does not exist.
		/// </summary>
		internal AxisAdapter FindAxis(AxisType type, int index)
		{
			if (index < 0 || index >= groups.Count)
			{
				return null;
			}
			return groups[index].GetAxis(type);
		}

		internal bool HasAxis(AxisType type, int index)
		{
			return index < groups.Count && chart.GetGroupInfo(index).HasAxis(type) && groups[index].GetAxis(type).IsVisible();
		}

		internal void CopyFrom(AxesImpl source, FormulaNodes.ChartEventArgs args)
		{
			SetGroupCount(source.groups.Count);
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].CopyFrom(source.groups[i], args);
			}
		}

		/// <summary>
		/// Grows by appending groups with default axes and shrinks by closing the last groups.
		/// </summary>
		internal void SetGroupCount(int count)
		{
			while (groups.Count < count)
			{
				groups.Add(new Axes(this, groups.Count));
			}
			while (groups.Count > count)
			{
				Axes group = groups[groups.Count - 1];
				group.Close(chart.GetWorksheet());
				groups.RemoveAt(groups.Count - 1);
			}
		}

		internal void EnsureAxisGroup(int index)
		{
			if (groups.Count < index + 1)
			{
				SetGroupCount(index + 1);
			}
		}

		/// <summary>
		/// One primary group with default axes.
		/// </summary>
		internal void Reset()
		{
			SetGroupCount(1);
			groups[0].Reset();
		}

		/// <summary>
		/// A chart group of the new type needs its axis group. On the secondary group the category
		/// axis is hidden and crossed at its maximum, so the value axis stands on the far side.
		/// </summary>
		internal void ApplyChartType(ChartType chartType, int index)
		{
			EnsureAxisGroup(index);
			if (index > 0)
			{
				AxisAdapter categoryAxis = groups[index].GetAxis(AxisType.Category);
				categoryAxis.SetVisible(false);
				categoryAxis.GetScale().SetCrosses(AxisCrosses.Maximum);
			}
		}

		/// <summary>
		/// After a binary load: every axis group a chart group names exists, and groups beyond the
		/// highest one in use are dropped, the primary group always stays.
		/// </summary>
		internal void SyncWithChartGroups()
		{
			List<ChartContext> chartGroups = chart.GetChartGroups().GetChartGroupList();
			int highest = 0;
			for (int i = 0; i < chartGroups.Count; i++)
			{
				highest = System.Math.Max(highest, chartGroups[i].GetAxisGroupIndex());
			}
			SetGroupCount(highest + 1);
		}

		/// <summary>
		/// Reads one axis element of the plot area. catAx and dateAx are category axes, serAx the
		/// series axis. A valAx is the x axis of a scatter group when the chart has scatter groups
		/// and fewer category than value axes were read so far, else a value axis. The first axis
		/// of a type goes to the primary group, the next to the secondary group.
		/// </summary>
		internal void ReadXml(ElementReader reader)
		{
			ChartBuilder2 builder = reader.RootPackage;
			string name = reader.GetLocalName();
			AxisType type;
			int index;
			switch (name)
			{
				case "serAx":
					type = AxisType.Series;
					index = 0;
					break;
				case "valAx":
					if (builder.IsStacked() && builder.CategoryAxisCount() <= builder.ValueAxisCount())
					{
						type = AxisType.Category;
						index = builder.CategoryAxisCount();
					}
					else
					{
						type = AxisType.Value;
						index = builder.ValueAxisCount();
					}
					break;
				default:
					type = AxisType.Category;
					index = builder.CategoryAxisCount();
					break;
			}
			AxisAdapter axis = GetGroup(System.Math.Min(index, 1)).GetAxis(type);
			ChartBuilder2.AxisBuilder axisBuilder = builder.AddAxis(axis);
			axis.ReadXml(reader, axisBuilder, name);
			axisBuilder.Detach();
		}

		internal void WriteXml(ElementWriter2 writer)
		{
			for (int i = 0; i < groups.Count; i++)
			{
				groups[i].WriteXml(writer);
			}
		}
	}
}
