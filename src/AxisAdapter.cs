using System;
using SpreadsheetGear;
using SpreadsheetGear.Charts;

/// <summary>
/// One axis of an axis group (IAxis): its scales, tick marks and tick labels, the axis line, the
/// gridlines and the title. A category axis holds both a category scale and a value scale; the
/// value scale is the one in use while the axis group plots a scatter group.
/// </summary>
internal class AxisAdapter : IAxis
{
	private readonly global::Axes owner;
	private readonly AxisType type;
	private AxisScale.CategoryScaleBase categoryScale;
	private AxisScale.NumericAxisScale valueScale;
	private readonly TickLabelFormat tickLabels;
	private ChartLinesFormat axisLine;
	private ChartLinesFormat majorGridlines;
	private ChartLinesFormat minorGridlines;
	private AxisTitleWrapper title;

	internal AxisAdapter(global::Axes owner, AxisType type)
	{
		this.owner = owner;
		this.type = type;
		ChartAdapter chart = owner.GetChart();
		if (type != AxisType.Value)
		{
			categoryScale = type == AxisType.Category ? new AxisScale.CategoryScaleBase.CategoryAxisScale(this) : new AxisScale.CategoryScaleBase(this);
		}
		if (type != AxisType.Series)
		{
			valueScale = new AxisScale.NumericAxisScale(this);
		}
		tickLabels = new TickLabelFormat(this);
		axisLine = new ChartLinesFormat(chart);
		Reset();
	}

	#region IAxis

	public bool AxisBetweenCategories
	{
		get { return GetScale().IsBetweenCategories(); }
		set
		{
			BeginEdit();
			GetScale().SetBetweenCategories(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public SpreadsheetGear.Charts.AxisGroup AxisGroup
	{
		get { return (SpreadsheetGear.Charts.AxisGroup)GetAxisGroupIndex(); }
	}

	public IAxisTitle AxisTitle
	{
		get { return title; }
	}

	public TimeUnit BaseUnit
	{
		get { return GetScale().GetBaseUnit(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateTimeUnit(value);
			GetScale().SetBaseUnit(value);
			GetScale().SetBaseUnitAuto(false);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public bool BaseUnitIsAuto
	{
		get { return GetScale().IsBaseUnitAuto(); }
		set
		{
			BeginEdit();
			GetScale().SetBaseUnitAuto(value);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public CategoryType CategoryType
	{
		get { return GetScale().GetCategoryType(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateCategoryType(value);
			GetScale().SetCategoryType(value);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public AxisCrosses Crosses
	{
		get { return GetScale().GetCrosses(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateAxisCrosses(value);
			GetScale().SetCrosses(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public double CrossesAt
	{
		get { return GetScale().GetCrossesAt(); }
		set
		{
			BeginEdit();
			GetScale().SetCrossesAt(value, true);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public IChartFormat Format
	{
		get { return axisLine.GetChartFormat(); }
	}

	public bool HasMajorGridlines
	{
		get { return majorGridlines != null; }
		set
		{
			BeginEdit();
			SetLines(Quarter.Second, value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public bool HasMinorGridlines
	{
		get { return minorGridlines != null; }
		set
		{
			BeginEdit();
			SetLines(Quarter.Third, value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public bool HasTitle
	{
		get { return title != null; }
		set
		{
			BeginEdit();
			if (value)
			{
				GetOrCreateTitle(true, true);
			}
			else
			{
				RemoveTitle();
			}
			MarkDirty(EffectFlags.Blur);
		}
	}

	public double LogBase
	{
		get { return GetScale().GetLogBase(); }
		set
		{
			BeginEdit();
			if (GetScale().GetScaleType() != ScaleType.Logarithmic)
			{
				ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.LogarithmicOnlyMessage);
			}
			ChartPositionHelper.ValidateDoubleRange(value, 2.0, 1000.0, "LogBase");
			GetScale().SetLogBase(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public IGridlines MajorGridlines
	{
		get { return majorGridlines; }
	}

	public TickMark MajorTickMark
	{
		get { return tickLabels.GetMajorTickMark(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateTickMark(value);
			tickLabels.SetMajorTickMark(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public double MajorUnit
	{
		get { return GetScale().GetMajorUnit(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidatePositiveValue(value, "MajorUnit");
			GetScale().SetMajorUnit(value);
			GetScale().SetMajorUnitAuto(false);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public bool MajorUnitIsAuto
	{
		get { return GetScale().IsMajorUnitAuto(); }
		set
		{
			BeginEdit();
			GetScale().SetMajorUnitAuto(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public TimeUnit MajorUnitScale
	{
		get { return GetScale().GetMajorUnitScale(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateTimeUnit(value);
			GetScale().SetMajorUnitScale(value);
			GetScale().SetMajorUnitAuto(false);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public double MaximumScale
	{
		get { return GetScale().GetMaximum(); }
		set
		{
			BeginEdit();
			GetScale().SetMaximum(value);
			GetScale().SetMaximumAuto(false);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public bool MaximumScaleIsAuto
	{
		get { return GetScale().IsMaximumAuto(); }
		set
		{
			BeginEdit();
			GetScale().SetMaximumAuto(value);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public double MinimumScale
	{
		get { return GetScale().GetMinimum(); }
		set
		{
			BeginEdit();
			GetScale().SetMinimum(value);
			GetScale().SetMinimumAuto(false);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public bool MinimumScaleIsAuto
	{
		get { return GetScale().IsMinimumAuto(); }
		set
		{
			BeginEdit();
			GetScale().SetMinimumAuto(value);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public IGridlines MinorGridlines
	{
		get { return minorGridlines; }
	}

	public TickMark MinorTickMark
	{
		get { return tickLabels.GetMinorTickMark(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateTickMark(value);
			tickLabels.SetMinorTickMark(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public double MinorUnit
	{
		get { return GetScale().GetMinorUnit(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidatePositiveValue(value, "MinorUnit");
			GetScale().SetMinorUnit(value);
			GetScale().SetMinorUnitAuto(false);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public bool MinorUnitIsAuto
	{
		get { return GetScale().IsMinorUnitAuto(); }
		set
		{
			BeginEdit();
			GetScale().SetMinorUnitAuto(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public TimeUnit MinorUnitScale
	{
		get { return GetScale().GetMinorUnitScale(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateTimeUnit(value);
			GetScale().SetMinorUnitScale(value);
			GetScale().SetMinorUnitAuto(false);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public bool ReversePlotOrder
	{
		get { return GetScale().IsReversed(); }
		set
		{
			BeginEdit();
			GetScale().SetReversed(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public ScaleType ScaleType
	{
		get { return GetScale().GetScaleType(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateScaleType(value);
			GetScale().SetScaleType(value);
			MarkDirty(EffectFlags.Blur | EffectFlags.Bevel);
		}
	}

	public TickLabelPosition TickLabelPosition
	{
		get { return tickLabels.GetPosition(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateTickLabelPosition(value);
			tickLabels.SetPosition(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public ITickLabels TickLabels
	{
		get { return tickLabels; }
	}

	public int TickLabelSpacing
	{
		get { return GetScale().GetTickLabelSpacing(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateIntRange(value, 1, 31999, "TickLabelSpacing");
			GetScale().SetTickLabelSpacing(value);
			GetScale().SetTickLabelSpacingAuto(false);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public bool TickLabelSpacingIsAuto
	{
		get { return GetScale().IsTickLabelSpacingAuto(); }
		set
		{
			BeginEdit();
			GetScale().SetTickLabelSpacingAuto(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public int TickMarkSpacing
	{
		get { return GetScale().GetTickMarkSpacing(); }
		set
		{
			BeginEdit();
			ChartPositionHelper.ValidateIntRange(value, 1, 31999, "TickMarkSpacing");
			GetScale().SetTickMarkSpacing(value);
			MarkDirty(EffectFlags.Blur);
		}
	}

	public AxisType Type
	{
		get { return type; }
	}

	#endregion

	#region Internal properties

	internal global::Axes GetOwner()
	{
		return owner;
	}

	internal ChartAdapter GetChart()
	{
		return owner.GetChart();
	}

	internal int GetAxisGroupIndex()
	{
		return owner.GetIndex();
	}

	/// <summary>
	/// The capabilities of the chart groups plotted on this axis group.
	/// </summary>
	internal ChartAdapter.ChartLayout.SeriesGroupInfo GetGroupInfo()
	{
		return GetChart().GetGroupInfo(GetAxisGroupIndex());
	}

	/// <summary>
	/// The data ranges and category bindings of this axis group in the render layout.
	/// </summary>
	internal ChartLayout.AxisGroup2 GetAxisGroup(bool ensureLayout)
	{
		return GetChart().GetAxisGroup(GetAxisGroupIndex(), ensureLayout);
	}

	/// <summary>
	/// The first chart group plotted on this axis group, or null.
	/// </summary>
	internal ChartContext GetChartGroup()
	{
		return GetChart().GetChartGroups().FindChartGroup(GetAxisGroupIndex());
	}

	/// <summary>
	/// The perpendicular axis of the same group: the value axis for category and series axes, the
	/// category axis for the value axis.
	/// </summary>
	internal AxisAdapter GetCrossAxis()
	{
		return owner.GetAxis(type == AxisType.Value ? AxisType.Category : AxisType.Value);
	}

	/// <summary>
	/// True when the category axis of this group plots x values, that is when the first chart
	/// group on the axis group is of the scatter family.
	/// </summary>
	internal bool PlotsValues()
	{
		if (type == AxisType.Value)
		{
			return true;
		}
		if (type == AxisType.Series)
		{
			return false;
		}
		ChartContext group = GetChartGroup();
		return group != null && group.IsBubbleSeries();
	}

	/// <summary>
	/// The scale in use: the value scale for value axes and for the category axis of a scatter
	/// group, otherwise the category scale.
	/// </summary>
	internal AxisScale GetScale()
	{
		if (PlotsValues())
		{
			return valueScale;
		}
		return categoryScale;
	}

	/// <summary>
	/// Null for value axes.
	/// </summary>
	internal AxisScale.CategoryScaleBase GetCategoryScale()
	{
		return categoryScale;
	}

	/// <summary>
	/// Null for series axes.
	/// </summary>
	internal AxisScale.NumericAxisScale GetValueScale()
	{
		return valueScale;
	}

	/// <summary>
	/// On for a value scale, Auto for a category axis the render layout plots as dates, Off for
	/// any other category or series scale.
	/// </summary>
	internal Option GetScaleOption()
	{
		if (PlotsValues())
		{
			return Option.On;
		}
		if (type == AxisType.Category && GetAxisGroup(true).HasTrendlineFit())
		{
			return Option.Auto;
		}
		return Option.Off;
	}

	/// <summary>
	/// True for the value axis of column-style groups and the category axis of horizontal bar
	/// groups.
	/// </summary>
	internal bool IsVerticalAxis()
	{
		if (type == AxisType.Series)
		{
			return false;
		}
		return (type == AxisType.Value) != GetGroupInfo().IsHorizontal();
	}

	/// <summary>
	/// The axis is shown while its line format has the axis-on flag, which the binary LineFormat
	/// record and the markup delete element carry.
	/// </summary>
	internal bool IsVisible()
	{
		return axisLine.GetChartFormat().get_LineVisible();
	}

	internal void SetVisible(bool value)
	{
		axisLine.GetChartFormat().set_LineVisible(value);
	}

	internal TickLabelFormat GetTickLabels()
	{
		return tickLabels;
	}

	/// <summary>
	/// First is the axis line, Second the major gridlines, Third the minor gridlines. Missing
	/// gridlines are created, with the automatic format when initialize is set; the binary reader
	/// passes false because the format record follows.
	/// </summary>
	internal ChartLinesFormat GetLines(Quarter kind, bool initialize)
	{
		switch (kind)
		{
			case Quarter.Second:
				if (majorGridlines == null)
				{
					majorGridlines = new ChartLinesFormat(GetChart());
					if (initialize)
					{
						majorGridlines.ApplyFormat();
					}
				}
				return majorGridlines;
			case Quarter.Third:
				if (minorGridlines == null)
				{
					minorGridlines = new ChartLinesFormat(GetChart());
					if (initialize)
					{
						minorGridlines.ApplyFormat();
					}
				}
				return minorGridlines;
			default:
				return axisLine;
		}
	}

	/// <summary>
	/// Radar axis labels are the tick labels of the category axis.
	/// </summary>
	internal bool HasRadarLabels()
	{
		return tickLabels.GetPosition() != SpreadsheetGear.Charts.TickLabelPosition.None;
	}

	internal void SetHasRadarLabels(bool value)
	{
		tickLabels.SetPosition(value ? SpreadsheetGear.Charts.TickLabelPosition.NextToAxis : SpreadsheetGear.Charts.TickLabelPosition.None);
		MarkDirty(EffectFlags.Blur);
	}

	/// <summary>
	/// Ids are unique within the chart: three per axis group.
	/// </summary>
	internal int GetAxisId()
	{
		return GetAxisGroupIndex() * 3 + (int)type + 1;
	}

	internal void WriteAxisId(ElementWriter2 writer)
	{
		writer.WriteNsIntValue1("c", "axId", GetAxisId());
	}

	#endregion

	#region Internal methods

	/// <summary>
	/// An existing title is kept, and the label is used only when there is none, so a label read
	/// from the binary stream becomes the title.
	/// </summary>
	internal AxisTitleWrapper CreateTitle(DataLabel label)
	{
		if (title == null)
		{
			title = new AxisTitleWrapper(this, label);
		}
		return title;
	}

	/// <summary>
	/// With initialize, the label gets defaults and automatic text and the axis's default
	/// rotation; ensureFormat adds the title text format.
	/// </summary>
	internal AxisTitleWrapper GetOrCreateTitle(bool initialize, bool ensureFormat)
	{
		if (title == null)
		{
			DataLabel label = new DataLabel(GetChart());
			CreateTitle(label);
			if (initialize)
			{
				label.InitializeDefaults(false);
				label.SetLeaderLines(true);
				ChartContext group = GetChartGroup();
				title.ApplyDefaultRotation(group != null && group.IsHorizontalBar());
			}
			if (ensureFormat)
			{
				title.EnsureTextFormat();
			}
		}
		return title;
	}

	internal void RemoveTitle()
	{
		if (title != null)
		{
			title.Detach(GetChart().GetWorksheet());
			title = null;
		}
	}

	internal void ReadCategoryRange(BiffRecordWriter reader)
	{
		if (categoryScale != null)
		{
			categoryScale.ReadCatSerRange(reader);
		}
	}

	internal void ReadDateRange(BiffRecordWriter reader)
	{
		AxisScale.CategoryScaleBase.CategoryAxisScale dateScale = categoryScale as AxisScale.CategoryScaleBase.CategoryAxisScale;
		if (dateScale != null)
		{
			dateScale.ReadAxcExt(reader);
		}
	}

	internal void ReadValueRange(BiffRecordWriter reader)
	{
		if (valueScale != null)
		{
			valueScale.ReadValueRange(reader);
		}
	}

	/// <summary>
	/// Defaults: shown, no gridlines, no title, tick marks and labels as TickLabelFormat.Reset,
	/// and automatic scales.
	/// </summary>
	internal void Reset()
	{
		Worksheet2 sheet = GetChart().GetWorksheet();
		RemoveTitle();
		SetLines(Quarter.Second, false);
		SetLines(Quarter.Third, false);
		axisLine.Reset();
		axisLine = new ChartLinesFormat(GetChart());
		axisLine.ApplyFormat();
		SetVisible(true);
		if (categoryScale != null)
		{
			categoryScale.Reset();
		}
		if (valueScale != null)
		{
			valueScale.Reset();
		}
		tickLabels.Reset(sheet);
	}

	internal void ApplyTheme(CellFormat format)
	{
		tickLabels.GetLabel().ApplyTextBody(format);
		if (title != null)
		{
			title.SetFormat(format);
		}
	}

	internal void EnsureTextFormat()
	{
		if (title != null)
		{
			title.EnsureTextFormat();
		}
	}

	internal void ClearFormatting()
	{
		tickLabels.GetLabel().SetTextVisible(false);
		if (title != null)
		{
			title.DisableAutoUpdate();
		}
	}

	internal void Close(Worksheet2 sheet)
	{
		RemoveTitle();
		tickLabels.GetLabel().Detach(sheet);
		axisLine.Reset();
		if (majorGridlines != null)
		{
			majorGridlines.Reset();
		}
		if (minorGridlines != null)
		{
			minorGridlines.Reset();
		}
	}

	internal void Visit(FormulaNodes.NodeVisitor visitor)
	{
		tickLabels.GetLabel().ApplyStyleSet(visitor);
		if (title != null)
		{
			title.AddHandler(visitor);
		}
	}

	internal void ResetStyles()
	{
		tickLabels.GetLabel().ClearFormatting();
		if (title != null)
		{
			title.ResetLayout();
		}
	}

	internal void CopyFrom(AxisAdapter source, FormulaNodes.ChartEventArgs args)
	{
		if (categoryScale != null)
		{
			categoryScale.CopyFrom(source.categoryScale);
		}
		if (valueScale != null)
		{
			valueScale.CopyFrom(source.valueScale);
		}
		tickLabels.CopyFrom(source.tickLabels, args);
		axisLine.CopyFormatFrom(source.axisLine);
		SetLines(Quarter.Second, false);
		if (source.majorGridlines != null)
		{
			GetLines(Quarter.Second, false).CopyFormatFrom(source.majorGridlines);
		}
		SetLines(Quarter.Third, false);
		if (source.minorGridlines != null)
		{
			GetLines(Quarter.Third, false).CopyFormatFrom(source.minorGridlines);
		}
		if (source.title != null)
		{
			GetOrCreateTitle(false, false).CopyFrom(source.title, args);
		}
		else
		{
			RemoveTitle();
		}
	}

	/// <summary>
	/// Reads one catAx, dateAx, serAx or valAx element. Scaling and units of a valAx go to the
	/// value scale, the others to the category scale. Crossing settings describe the
	/// perpendicular axis and go through the builder, which applies them once all axes are read.
	/// </summary>
	internal void ReadXml(ElementReader reader, ChartBuilder2.AxisBuilder builder, string elementName)
	{
		bool isValueElement = elementName == "valAx";
		AxisScale scale = isValueElement ? valueScale : categoryScale;
		AxisScale.CategoryScaleBase.CategoryAxisScale dateScale = categoryScale as AxisScale.CategoryScaleBase.CategoryAxisScale;
		if (dateScale != null && !isValueElement)
		{
			dateScale.SetCategoryType(elementName == "dateAx" ? SpreadsheetGear.Charts.CategoryType.TimeScale : SpreadsheetGear.Charts.CategoryType.CategoryScale);
		}
		reader.ReadChildren(delegate()
		{
			switch (reader.GetLocalName())
			{
				case "axId":
					builder.Id(reader.ReadIntVal());
					break;
				case "scaling":
					ReadScaling(reader, scale);
					break;
				case "delete":
					SetVisible(!reader.ReadToggleElement());
					break;
				case "majorGridlines":
					GetLines(Quarter.Second, true).AttachToElement(reader);
					break;
				case "minorGridlines":
					GetLines(Quarter.Third, true).AttachToElement(reader);
					break;
				case "title":
					{
						AxisTitleWrapper axisTitle = GetOrCreateTitle(true, false);
						ChartBuilder2.AxisBuilder.AxisLabelBuilder labelBuilder = builder.CreateLabelBuilder(axisTitle);
						axisTitle.BindTitleHandler(reader);
						labelBuilder.MarkApplied();
						break;
					}
				case "numFmt":
					tickLabels.GetFormatting().ReadRangeFormula(reader);
					break;
				case "majorTickMark":
					tickLabels.SetMajorTickMark(ParseTickMark(reader.ReadStringVal("cross")));
					break;
				case "minorTickMark":
					tickLabels.SetMinorTickMark(ParseTickMark(reader.ReadStringVal("cross")));
					break;
				case "tickLblPos":
					tickLabels.SetPosition(ParseTickLabelPosition(reader, reader.ReadStringVal("nextTo")));
					break;
				case "spPr":
					axisLine.GetChartFormat().ReadShapeDefaults(reader);
					break;
				case "txPr":
					tickLabels.GetLabel().ReadTextProperties(reader);
					break;
				case "crosses":
					switch (reader.ReadStringVal())
					{
						case "max":
							builder.Crosses(AxisCrosses.Maximum);
							break;
						case "min":
							builder.Crosses(AxisCrosses.Minimum);
							break;
						default:
							builder.Crosses(AxisCrosses.Automatic);
							break;
					}
					break;
				case "crossesAt":
					builder.CrossesAt(reader.ReadDoubleVal());
					builder.Crosses(AxisCrosses.Custom);
					break;
				case "crossBetween":
					builder.BetweenCategories(reader.ReadStringVal() != "midCat");
					break;
				case "auto":
					if (dateScale != null && !isValueElement && reader.ReadToggleElement())
					{
						dateScale.SetCategoryType(SpreadsheetGear.Charts.CategoryType.AutomaticScale);
					}
					break;
				case "tickLblSkip":
					if (categoryScale != null)
					{
						categoryScale.SetTickLabelSpacing(reader.ReadBoundedIntVal(1, 31999, 1));
						categoryScale.SetTickLabelSpacingAuto(false);
					}
					break;
				case "tickMarkSkip":
					if (categoryScale != null)
					{
						categoryScale.SetTickMarkSpacing(reader.ReadBoundedIntVal(1, 31999, 1));
					}
					break;
				case "majorUnit":
					if (isValueElement || dateScale != null)
					{
						scale.SetMajorUnit(reader.ReadDoubleVal());
						scale.SetMajorUnitAuto(false);
					}
					break;
				case "minorUnit":
					if (isValueElement || dateScale != null)
					{
						scale.SetMinorUnit(reader.ReadDoubleVal());
						scale.SetMinorUnitAuto(false);
					}
					break;
				case "baseTimeUnit":
					if (dateScale != null)
					{
						dateScale.SetBaseUnit(ParseTimeUnit(reader, reader.ReadStringVal()));
						dateScale.SetBaseUnitAuto(false);
					}
					break;
				case "majorTimeUnit":
					if (dateScale != null)
					{
						dateScale.SetMajorUnitScale(ParseTimeUnit(reader, reader.ReadStringVal()));
					}
					break;
				case "minorTimeUnit":
					if (dateScale != null)
					{
						dateScale.SetMinorUnitScale(ParseTimeUnit(reader, reader.ReadStringVal()));
					}
					break;
				default:
					reader.SkipElement();
					break;
			}
		});
	}

	/// <summary>
	/// Writes the axis in schema order. The category axis of a scatter group is written as a
	/// valAx, a time-scale category axis as a dateAx. Crossing settings come from the
	/// perpendicular axis's scale, which stores where this axis crosses it.
	/// </summary>
	internal void WriteXml(ElementWriter2 writer)
	{
		AxisScale scale = GetScale();
		AxisAdapter crossAxis = GetCrossAxis();
		string elementName;
		if (type == AxisType.Series)
		{
			elementName = "serAx";
		}
		else if (scale.IsValueScale())
		{
			elementName = "valAx";
		}
		else if (scale.GetCategoryType() == SpreadsheetGear.Charts.CategoryType.TimeScale)
		{
			elementName = "dateAx";
		}
		else
		{
			elementName = "catAx";
		}
		writer.WriteStartNsElement("c", elementName);
		WriteAxisId(writer);
		writer.WriteStartNsElement("c", "scaling");
		if (scale.IsValueScale() && scale.GetScaleType() == SpreadsheetGear.Charts.ScaleType.Logarithmic)
		{
			writer.WriteNsDoubleValue("c", "logBase", scale.GetLogBase());
		}
		writer.WriteNsValueElement("c", "orientation", scale.IsReversed() ? "maxMin" : "minMax");
		if (elementName == "valAx" || elementName == "dateAx")
		{
			if (!scale.IsMaximumAuto())
			{
				writer.WriteNsDoubleValue("c", "max", scale.GetMaximum());
			}
			if (!scale.IsMinimumAuto())
			{
				writer.WriteNsDoubleValue("c", "min", scale.GetMinimum());
			}
		}
		writer.CloseElement();
		writer.WriteBoolValueElementNs("c", "delete", !IsVisible());
		writer.WriteNsValueElement("c", "axPos", GetAxisPosition());
		if (majorGridlines != null)
		{
			majorGridlines.WriteTo(writer, "majorGridlines");
		}
		if (minorGridlines != null)
		{
			minorGridlines.WriteTo(writer, "minorGridlines");
		}
		if (title != null)
		{
			title.WriteTitle(writer);
		}
		tickLabels.GetFormatting().WriteNumberFormat(writer, true);
		writer.WriteNsValueElement("c", "majorTickMark", FormatTickMark(tickLabels.GetMajorTickMark()));
		writer.WriteNsValueElement("c", "minorTickMark", FormatTickMark(tickLabels.GetMinorTickMark()));
		writer.WriteNsValueElement("c", "tickLblPos", FormatTickLabelPosition(tickLabels.GetPosition()));
		axisLine.GetChartFormat().WriteShapeDefaults(writer);
		tickLabels.GetLabel().WriteDataLabel(writer, "txPr", false);
		writer.WriteNsIntValue1("c", "crossAx", crossAxis.GetAxisId());
		AxisScale crossScale = crossAxis.GetScale();
		switch (type == AxisType.Series ? AxisCrosses.Automatic : crossScale.GetCrosses())
		{
			case AxisCrosses.Custom:
				writer.WriteNsDoubleValue("c", "crossesAt", crossScale.GetCrossesAt());
				break;
			case AxisCrosses.Maximum:
				writer.WriteNsValueElement("c", "crosses", "max");
				break;
			case AxisCrosses.Minimum:
				writer.WriteNsValueElement("c", "crosses", "min");
				break;
			default:
				writer.WriteNsValueElement("c", "crosses", "autoZero");
				break;
		}
		switch (elementName)
		{
			case "catAx":
				writer.WriteBoolValueElementNs("c", "auto", scale.GetCategoryType() == SpreadsheetGear.Charts.CategoryType.AutomaticScale);
				writer.WriteNsValueElement("c", "lblAlgn", "ctr");
				writer.WriteNsIntValue1("c", "lblOffset", 100);
				WriteSpacing(writer);
				writer.WriteBoolValueElementNs("c", "noMultiLvlLbl", false);
				break;
			case "dateAx":
				writer.WriteBoolValueElementNs("c", "auto", false);
				writer.WriteNsIntValue1("c", "lblOffset", 100);
				if (!scale.IsBaseUnitAuto())
				{
					writer.WriteNsValueElement("c", "baseTimeUnit", FormatTimeUnit(scale.GetBaseUnit()));
				}
				if (!scale.IsMajorUnitAuto())
				{
					writer.WriteNsDoubleValue("c", "majorUnit", scale.GetMajorUnit());
					writer.WriteNsValueElement("c", "majorTimeUnit", FormatTimeUnit(scale.GetMajorUnitScale()));
				}
				if (!scale.IsMinorUnitAuto())
				{
					writer.WriteNsDoubleValue("c", "minorUnit", scale.GetMinorUnit());
					writer.WriteNsValueElement("c", "minorTimeUnit", FormatTimeUnit(scale.GetMinorUnitScale()));
				}
				break;
			case "valAx":
				// The value axis crosses the category axis between categories or on them; a
				// value-plotting perpendicular axis has no categories.
				AxisScale betweenScale = crossScale.IsValueScale() ? null : crossScale;
				writer.WriteNsValueElement("c", "crossBetween", betweenScale != null && betweenScale.IsBetweenCategories() ? "between" : "midCat");
				if (!scale.IsMajorUnitAuto())
				{
					writer.WriteNsDoubleValue("c", "majorUnit", scale.GetMajorUnit());
				}
				if (!scale.IsMinorUnitAuto())
				{
					writer.WriteNsDoubleValue("c", "minorUnit", scale.GetMinorUnit());
				}
				break;
			case "serAx":
				WriteSpacing(writer);
				break;
		}
		writer.CloseElement();
	}

	/// <summary>
	/// One Axis block: the scale records, then number format, tick, font and the line records.
	/// For 3-D charts the category axis carries the walls and the value axis the floor.
	/// </summary>
	internal void WriteBinary(BiffRecordWriter writer, bool plotsValues)
	{
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Axis);
		writer.WriteShort((int)type);
		writer.WritePadding(16);
		writer.FinishRecord();
		writer.WriteWindow2();
		if (plotsValues)
		{
			valueScale.WriteValueRange(writer);
		}
		else
		{
			categoryScale.WriteCatSerRange(writer);
			AxisScale.CategoryScaleBase.CategoryAxisScale dateScale = categoryScale as AxisScale.CategoryScaleBase.CategoryAxisScale;
			if (dateScale != null)
			{
				dateScale.WriteAxcExt(writer);
			}
		}
		tickLabels.WriteBinary(writer);
		WriteLineRecord(writer, Quarter.First, axisLine.GetChartFormat());
		if (majorGridlines != null)
		{
			WriteLineRecord(writer, Quarter.Second, majorGridlines.GetChartFormat());
		}
		if (minorGridlines != null)
		{
			WriteLineRecord(writer, Quarter.Third, minorGridlines.GetChartFormat());
		}
		ChartAdapter chart = GetChart();
		if (chart.Is3D() && type != AxisType.Series)
		{
			ChartFormat wall = type == AxisType.Value ? chart.GetFloor().GetFormat() : chart.GetBackWall().GetFormat();
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AxisLineFormat);
			writer.WriteShort((int)Quarter.Fourth);
			writer.FinishRecord();
			wall.WriteLine(writer);
		}
		writer.WriteEndOfBlock();
	}

	/// <summary>
	/// The attached label of the title; its link kind names the axis.
	/// </summary>
	internal void WriteTitleBinary(BiffRecordWriter writer)
	{
		if (title == null)
		{
			return;
		}
		Grade grade;
		switch (type)
		{
			case AxisType.Value:
				grade = Grade.C;
				break;
			case AxisType.Series:
				grade = Grade.Pass;
				break;
			default:
				grade = Grade.D;
				break;
		}
		title.GetContext().WriteWithOptions(writer, grade, 0, 0);
	}

	#endregion

	#region Private methods

	private void BeginEdit()
	{
		GetChart().RequireWorksheet();
	}

	private void MarkDirty(EffectFlags flags)
	{
		GetChart().MarkDirty(CellEventKind.ChartLines, flags);
	}

	private void SetLines(Quarter kind, bool present)
	{
		if (present)
		{
			GetLines(kind, true);
			return;
		}
		if (kind == Quarter.Second && majorGridlines != null)
		{
			majorGridlines.Reset();
			majorGridlines = null;
		}
		else if (kind == Quarter.Third && minorGridlines != null)
		{
			minorGridlines.Reset();
			minorGridlines = null;
		}
	}

	private static void WriteLineRecord(BiffRecordWriter writer, Quarter kind, ChartFormat format)
	{
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AxisLineFormat);
		writer.WriteShort((int)kind);
		writer.FinishRecord();
		format.WriteLineProperties(writer);
	}

	private void ReadScaling(ElementReader reader, AxisScale scale)
	{
		reader.ReadChildren(delegate()
		{
			switch (reader.GetLocalName())
			{
				case "logBase":
					if (scale.IsValueScale())
					{
						scale.SetScaleType(SpreadsheetGear.Charts.ScaleType.Logarithmic);
						scale.SetLogBase(reader.ReadDoubleVal());
					}
					break;
				case "orientation":
					scale.SetReversed(reader.ReadStringVal("minMax") == "maxMin");
					break;
				case "max":
					if (scale.IsValueScale() || type == AxisType.Category)
					{
						scale.SetMaximum(reader.ReadDoubleVal());
						scale.SetMaximumAuto(false);
					}
					break;
				case "min":
					if (scale.IsValueScale() || type == AxisType.Category)
					{
						scale.SetMinimum(reader.ReadDoubleVal());
						scale.SetMinimumAuto(false);
					}
					break;
				default:
					reader.SkipElement();
					break;
			}
		});
	}

	private void WriteSpacing(ElementWriter2 writer)
	{
		if (!categoryScale.IsTickLabelSpacingAuto())
		{
			writer.WriteNsIntValue1("c", "tickLblSkip", categoryScale.GetTickLabelSpacing());
		}
		if (categoryScale.GetTickMarkSpacing() != 1)
		{
			writer.WriteNsIntValue1("c", "tickMarkSkip", categoryScale.GetTickMarkSpacing());
		}
	}

	/// <summary>
	/// Bottom or left by orientation, right or top on the secondary axis group.
	/// </summary>
	private string GetAxisPosition()
	{
		bool vertical = IsVerticalAxis();
		if (GetAxisGroupIndex() != 0)
		{
			return vertical ? "r" : "t";
		}
		return vertical ? "l" : "b";
	}

	private static TickMark ParseTickMark(string text)
	{
		switch (text)
		{
			case "in":
				return TickMark.Inside;
			case "out":
				return TickMark.Outside;
			case "none":
				return TickMark.None;
			default:
				return TickMark.Cross;
		}
	}

	private static string FormatTickMark(TickMark value)
	{
		switch (value)
		{
			case TickMark.Inside:
				return "in";
			case TickMark.Outside:
				return "out";
			case TickMark.Cross:
				return "cross";
			default:
				return "none";
		}
	}

	private static SpreadsheetGear.Charts.TickLabelPosition ParseTickLabelPosition(ElementReader reader, string text)
	{
		switch (text)
		{
			case "high":
				return SpreadsheetGear.Charts.TickLabelPosition.High;
			case "low":
				return SpreadsheetGear.Charts.TickLabelPosition.Low;
			case "none":
				return SpreadsheetGear.Charts.TickLabelPosition.None;
			case "nextTo":
				return SpreadsheetGear.Charts.TickLabelPosition.NextToAxis;
			default:
				reader.ReportError();
				return SpreadsheetGear.Charts.TickLabelPosition.NextToAxis;
		}
	}

	private static string FormatTickLabelPosition(SpreadsheetGear.Charts.TickLabelPosition value)
	{
		switch (value)
		{
			case SpreadsheetGear.Charts.TickLabelPosition.High:
				return "high";
			case SpreadsheetGear.Charts.TickLabelPosition.Low:
				return "low";
			case SpreadsheetGear.Charts.TickLabelPosition.None:
				return "none";
			default:
				return "nextTo";
		}
	}

	private static TimeUnit ParseTimeUnit(ElementReader reader, string text)
	{
		switch (text)
		{
			case "days":
				return TimeUnit.Days;
			case "months":
				return TimeUnit.Months;
			case "years":
				return TimeUnit.Years;
			default:
				reader.ReportError();
				return TimeUnit.Days;
		}
	}

	private static string FormatTimeUnit(TimeUnit value)
	{
		switch (value)
		{
			case TimeUnit.Months:
				return "months";
			case TimeUnit.Years:
				return "years";
			default:
				return "days";
		}
	}

	#endregion

	#region Nested types

	/// <summary>
	/// Scale settings of an axis. Every IAxis scale property has an accessor here; the base
	/// throws for properties the kind of scale does not have. Crossing and orientation are common
	/// to all scales. The layout publishes computed automatic values back through the Apply
	/// methods, so the getters report what is drawn.
	/// </summary>
	internal abstract class AxisScale
	{
		private readonly AxisAdapter axis;
		private AxisCrosses crosses;
		private double crossesAt;
		private bool reversed;

		// The bounds and units of category and value scales, which set them in Reset. A series
		// scale has none: their accessors throw unless HasBounds.
		protected double minimum;
		protected double maximum;
		protected double majorUnit;
		protected double minorUnit;
		protected bool minimumAuto;
		protected bool maximumAuto;
		protected bool majorUnitAuto;
		protected bool minorUnitAuto;

		protected AxisScale(AxisAdapter axis)
		{
			this.axis = axis;
		}

		internal AxisAdapter GetAxis()
		{
			return axis;
		}

		internal AxisType GetAxisType()
		{
			return axis.Type;
		}

		internal ChartAdapter.ChartLayout.SeriesGroupInfo GetGroupInfo()
		{
			return axis.GetGroupInfo();
		}

		internal ChartLayout.AxisGroup2 GetAxisGroup(bool ensureLayout)
		{
			return axis.GetAxisGroup(ensureLayout);
		}

		/// <summary>
		/// Where the perpendicular axis crosses this one.
		/// </summary>
		internal AxisCrosses GetCrosses()
		{
			return crosses;
		}

		internal void SetCrosses(AxisCrosses value)
		{
			crosses = value;
		}

		internal virtual double GetCrossesAt()
		{
			return crossesAt;
		}

		/// <summary>
		/// makeCustom also switches Crosses to Custom, as the IAxis setter does.
		/// </summary>
		internal virtual void SetCrossesAt(double value, bool makeCustom)
		{
			crossesAt = value;
			if (makeCustom)
			{
				crosses = AxisCrosses.Custom;
			}
		}

		internal bool IsReversed()
		{
			return reversed;
		}

		internal void SetReversed(bool value)
		{
			reversed = value;
		}

		internal virtual bool IsValueScale()
		{
			return false;
		}

		internal virtual bool HasBounds()
		{
			return false;
		}

		internal virtual bool IsBetweenCategories()
		{
			return InvalidAxisType<bool>();
		}

		internal virtual void SetBetweenCategories(bool value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual TimeUnit GetBaseUnit()
		{
			return InvalidAxisType<TimeUnit>();
		}

		internal virtual void SetBaseUnit(TimeUnit value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual bool IsBaseUnitAuto()
		{
			return InvalidAxisType<bool>();
		}

		internal virtual void SetBaseUnitAuto(bool value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual CategoryType GetCategoryType()
		{
			return InvalidAxisType<CategoryType>();
		}

		internal virtual void SetCategoryType(CategoryType value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual double GetLogBase()
		{
			return InvalidAxisType<double>();
		}

		internal virtual void SetLogBase(double value)
		{
			InvalidAxisType<bool>();
		}

		internal double GetMajorUnit()
		{
			return HasBounds() ? majorUnit : InvalidAxisType<double>();
		}

		internal void SetMajorUnit(double value)
		{
			majorUnit = HasBounds() ? value : InvalidAxisType<double>();
		}

		internal bool IsMajorUnitAuto()
		{
			return HasBounds() ? majorUnitAuto : InvalidAxisType<bool>();
		}

		internal void SetMajorUnitAuto(bool value)
		{
			majorUnitAuto = HasBounds() ? value : InvalidAxisType<bool>();
		}

		internal virtual TimeUnit GetMajorUnitScale()
		{
			return InvalidAxisType<TimeUnit>();
		}

		internal virtual void SetMajorUnitScale(TimeUnit value)
		{
			InvalidAxisType<bool>();
		}

		internal double GetMaximum()
		{
			return HasBounds() ? maximum : InvalidAxisType<double>();
		}

		internal void SetMaximum(double value)
		{
			maximum = HasBounds() ? value : InvalidAxisType<double>();
		}

		internal bool IsMaximumAuto()
		{
			return HasBounds() ? maximumAuto : InvalidAxisType<bool>();
		}

		internal void SetMaximumAuto(bool value)
		{
			maximumAuto = HasBounds() ? value : InvalidAxisType<bool>();
		}

		internal double GetMinimum()
		{
			return HasBounds() ? minimum : InvalidAxisType<double>();
		}

		internal void SetMinimum(double value)
		{
			minimum = HasBounds() ? value : InvalidAxisType<double>();
		}

		internal bool IsMinimumAuto()
		{
			return HasBounds() ? minimumAuto : InvalidAxisType<bool>();
		}

		internal void SetMinimumAuto(bool value)
		{
			minimumAuto = HasBounds() ? value : InvalidAxisType<bool>();
		}

		internal double GetMinorUnit()
		{
			return HasBounds() ? minorUnit : InvalidAxisType<double>();
		}

		internal void SetMinorUnit(double value)
		{
			minorUnit = HasBounds() ? value : InvalidAxisType<double>();
		}

		internal bool IsMinorUnitAuto()
		{
			return HasBounds() ? minorUnitAuto : InvalidAxisType<bool>();
		}

		internal void SetMinorUnitAuto(bool value)
		{
			minorUnitAuto = HasBounds() ? value : InvalidAxisType<bool>();
		}

		internal virtual TimeUnit GetMinorUnitScale()
		{
			return InvalidAxisType<TimeUnit>();
		}

		internal virtual void SetMinorUnitScale(TimeUnit value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual ScaleType GetScaleType()
		{
			return InvalidAxisType<ScaleType>();
		}

		internal virtual void SetScaleType(ScaleType value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual int GetTickLabelSpacing()
		{
			return InvalidAxisType<int>();
		}

		internal virtual void SetTickLabelSpacing(int value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual bool IsTickLabelSpacingAuto()
		{
			return InvalidAxisType<bool>();
		}

		internal virtual void SetTickLabelSpacingAuto(bool value)
		{
			InvalidAxisType<bool>();
		}

		internal virtual int GetTickMarkSpacing()
		{
			return InvalidAxisType<int>();
		}

		internal virtual void SetTickMarkSpacing(int value)
		{
			InvalidAxisType<bool>();
		}

		/// <summary>
		/// How far a trendline may be extended backward: half a category on category scales,
		/// without limit on value scales.
		/// </summary>
		internal virtual double GetMaxBackward()
		{
			return 0.5;
		}

		internal virtual void Reset()
		{
			crosses = AxisCrosses.Automatic;
			crossesAt = 0.0;
			reversed = false;
		}

		internal virtual void CopyFrom(AxisScale source)
		{
			crosses = source.crosses;
			crossesAt = source.crossesAt;
			reversed = source.reversed;
		}

		private static T InvalidAxisType<T>()
		{
			ChartPositionHelper.ThrowInvalidAxisType();
			return default(T);
		}

		/// <summary>
		/// Category or series scale (the binary CatSerRange record): the crossing category, label
		/// and tick mark spacing, and whether the perpendicular axis crosses between categories.
		/// Series axes use this class itself.
		/// </summary>
		internal class CategoryScaleBase : AxisScale
		{
			private int tickLabelSpacing;
			private int tickMarkSpacing;
			private bool tickLabelSpacingAuto;
			private bool betweenCategories;

			internal CategoryScaleBase(AxisAdapter axis)
				: base(axis)
			{
				Reset();
			}

			internal override bool IsBetweenCategories()
			{
				return betweenCategories;
			}

			internal override void SetBetweenCategories(bool value)
			{
				betweenCategories = value;
			}

			internal override int GetTickLabelSpacing()
			{
				return tickLabelSpacing;
			}

			internal override void SetTickLabelSpacing(int value)
			{
				tickLabelSpacing = value;
			}

			internal override bool IsTickLabelSpacingAuto()
			{
				return tickLabelSpacingAuto;
			}

			internal override void SetTickLabelSpacingAuto(bool value)
			{
				tickLabelSpacingAuto = value;
			}

			internal override int GetTickMarkSpacing()
			{
				return tickMarkSpacing;
			}

			internal override void SetTickMarkSpacing(int value)
			{
				tickMarkSpacing = value;
			}

			/// <summary>
			/// The layout publishes the label spacing and rotation it used and the 1-based category
			/// at which the perpendicular axis crosses.
			/// </summary>
			internal void ApplyCategoryScale(int labelSpacing, int rotation, double crossing)
			{
				tickLabelSpacing = labelSpacing;
				GetAxis().GetTickLabels().SetComputedRotation(rotation);
				if (GetCrosses() != AxisCrosses.Custom)
				{
					base.SetCrossesAt(crossing, false);
				}
			}

			internal override void Reset()
			{
				base.Reset();
				base.SetCrossesAt(1.0, false);
				tickLabelSpacing = 1;
				tickMarkSpacing = 1;
				tickLabelSpacingAuto = true;
				betweenCategories = true;
			}

			internal override void CopyFrom(AxisScale source)
			{
				base.CopyFrom(source);
				CategoryScaleBase other = (CategoryScaleBase)source;
				tickLabelSpacing = other.tickLabelSpacing;
				tickMarkSpacing = other.tickMarkSpacing;
				tickLabelSpacingAuto = other.tickLabelSpacingAuto;
				betweenCategories = other.betweenCategories;
			}

			/// <summary>
			/// Crossing category, label interval, tick interval, then flags: bit 0 between
			/// categories, bit 1 crossing at the last category, bit 2 reversed. The record has no
			/// automatic label interval, so the stored interval is taken as set.
			/// </summary>
			internal void ReadCatSerRange(BiffRecordWriter reader)
			{
				int crossing = reader.ReadUInt16();
				tickLabelSpacing = Math.Max(1, (int)reader.ReadUInt16());
				tickMarkSpacing = Math.Max(1, (int)reader.ReadUInt16());
				int flags = reader.ReadUInt16();
				tickLabelSpacingAuto = false;
				betweenCategories = (flags & 1) != 0;
				SetReversed((flags & 4) != 0);
				base.SetCrossesAt(Math.Max(1, crossing), false);
				if ((flags & 2) != 0)
				{
					SetCrosses(AxisCrosses.Maximum);
				}
				else
				{
					SetCrosses(crossing > 1 ? AxisCrosses.Custom : AxisCrosses.Automatic);
				}
			}

			internal void WriteCatSerRange(BiffRecordWriter writer)
			{
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.CatSerRange);
				double crossing = GetCrosses() == AxisCrosses.Custom ? base.GetCrossesAt() : 1.0;
				writer.WriteShort((int)Math.Max(1.0, Math.Min(31999.0, crossing)));
				writer.WriteShort(tickLabelSpacing);
				writer.WriteShort(tickMarkSpacing);
				int flags = 0;
				if (betweenCategories)
				{
					flags |= 1;
				}
				if (GetCrosses() == AxisCrosses.Maximum)
				{
					flags |= 2;
				}
				if (IsReversed())
				{
					flags |= 4;
				}
				writer.WriteShort(flags);
				writer.FinishRecord();
			}

			/// <summary>
			/// Category axis scale: adds the category type and the date settings (the binary AxcExt
			/// record). Dates are serial numbers; crossing of a date axis is a date, of any other
			/// category axis a 1-based category number.
			/// </summary>
			internal class CategoryAxisScale : CategoryScaleBase
			{
				private CategoryType categoryType;
				private double crossDate;
				private TimeUnit majorUnitScale;
				private TimeUnit minorUnitScale;
				private TimeUnit baseUnit;
				private bool baseUnitAuto;

				/// <summary>
				/// The base constructor's Reset call already runs this class's Reset.
				/// </summary>
				internal CategoryAxisScale(AxisAdapter axis)
					: base(axis)
				{
				}

				internal override bool HasBounds()
				{
					return true;
				}

				internal override CategoryType GetCategoryType()
				{
					return categoryType;
				}

				internal override void SetCategoryType(CategoryType value)
				{
					categoryType = value;
				}

				internal override TimeUnit GetBaseUnit()
				{
					return baseUnit;
				}

				internal override void SetBaseUnit(TimeUnit value)
				{
					baseUnit = value;
				}

				internal override bool IsBaseUnitAuto()
				{
					return baseUnitAuto;
				}

				internal override void SetBaseUnitAuto(bool value)
				{
					baseUnitAuto = value;
				}

				internal override TimeUnit GetMajorUnitScale()
				{
					return majorUnitScale;
				}

				internal override void SetMajorUnitScale(TimeUnit value)
				{
					majorUnitScale = value;
				}

				internal override TimeUnit GetMinorUnitScale()
				{
					return minorUnitScale;
				}

				internal override void SetMinorUnitScale(TimeUnit value)
				{
					minorUnitScale = value;
				}

				internal override double GetCrossesAt()
				{
					return IsDateScale() ? crossDate : base.GetCrossesAt();
				}

				internal override void SetCrossesAt(double value, bool makeCustom)
				{
					if (IsDateScale())
					{
						crossDate = value;
						if (makeCustom)
						{
							SetCrosses(AxisCrosses.Custom);
						}
						return;
					}
					base.SetCrossesAt(value, makeCustom);
				}

				/// <summary>
				/// The layout publishes the date range, step and unit it drew, the crossing date and
				/// the base unit; only automatic settings take them.
				/// </summary>
				internal void ApplyDateScale(double min, double max, int step, double crossing, TimeUnit unit, TimeUnit dateBaseUnit)
				{
					if (minimumAuto)
					{
						minimum = min;
					}
					if (maximumAuto)
					{
						maximum = max;
					}
					if (majorUnitAuto)
					{
						majorUnit = step;
						majorUnitScale = unit;
					}
					if (baseUnitAuto)
					{
						baseUnit = dateBaseUnit;
					}
					if (GetCrosses() != AxisCrosses.Custom)
					{
						crossDate = crossing;
					}
				}

				internal override void Reset()
				{
					base.Reset();
					categoryType = CategoryType.AutomaticScale;
					minimum = 0.0;
					maximum = 0.0;
					majorUnit = 1.0;
					minorUnit = 1.0;
					crossDate = 0.0;
					majorUnitScale = TimeUnit.Days;
					minorUnitScale = TimeUnit.Days;
					baseUnit = TimeUnit.Days;
					minimumAuto = true;
					maximumAuto = true;
					majorUnitAuto = true;
					minorUnitAuto = true;
					baseUnitAuto = true;
				}

				internal override void CopyFrom(AxisScale source)
				{
					base.CopyFrom(source);
					CategoryAxisScale other = (CategoryAxisScale)source;
					categoryType = other.categoryType;
					minimum = other.minimum;
					maximum = other.maximum;
					majorUnit = other.majorUnit;
					minorUnit = other.minorUnit;
					crossDate = other.crossDate;
					majorUnitScale = other.majorUnitScale;
					minorUnitScale = other.minorUnitScale;
					baseUnit = other.baseUnit;
					minimumAuto = other.minimumAuto;
					maximumAuto = other.maximumAuto;
					majorUnitAuto = other.majorUnitAuto;
					minorUnitAuto = other.minorUnitAuto;
					baseUnitAuto = other.baseUnitAuto;
				}

				/// <summary>
				/// Minimum, maximum, major and minor units with their time units, base unit and
				/// crossing date, then flags: bits 0-3 automatic minimum, maximum, major and minor
				/// unit, bit 4 date axis, bit 5 automatic base unit, bit 6 automatic crossing, bit 7
				/// automatic date detection.
				/// </summary>
				internal void ReadAxcExt(BiffRecordWriter reader)
				{
					minimum = reader.ReadUInt16();
					maximum = reader.ReadUInt16();
					majorUnit = reader.ReadUInt16();
					majorUnitScale = ToTimeUnit(reader.ReadUInt16());
					minorUnit = reader.ReadUInt16();
					minorUnitScale = ToTimeUnit(reader.ReadUInt16());
					baseUnit = ToTimeUnit(reader.ReadUInt16());
					crossDate = reader.ReadUInt16();
					int flags = reader.ReadUInt16();
					minimumAuto = (flags & 0x1) != 0;
					maximumAuto = (flags & 0x2) != 0;
					majorUnitAuto = (flags & 0x4) != 0;
					minorUnitAuto = (flags & 0x8) != 0;
					baseUnitAuto = (flags & 0x20) != 0;
					if ((flags & 0x80) != 0)
					{
						categoryType = CategoryType.AutomaticScale;
					}
					else
					{
						categoryType = (flags & 0x10) != 0 ? CategoryType.TimeScale : CategoryType.CategoryScale;
					}
					if ((flags & 0x40) == 0 && categoryType == CategoryType.TimeScale && GetCrosses() != AxisCrosses.Maximum)
					{
						SetCrosses(AxisCrosses.Custom);
					}
				}

				internal void WriteAxcExt(BiffRecordWriter writer)
				{
					writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AxcExt);
					writer.WriteShort(ToUInt16(minimum));
					writer.WriteShort(ToUInt16(maximum));
					writer.WriteShort(ToUInt16(majorUnit));
					writer.WriteShort((int)majorUnitScale);
					writer.WriteShort(ToUInt16(minorUnit));
					writer.WriteShort((int)minorUnitScale);
					writer.WriteShort((int)baseUnit);
					writer.WriteShort(ToUInt16(crossDate));
					int flags = 0;
					if (minimumAuto)
					{
						flags |= 0x1;
					}
					if (maximumAuto)
					{
						flags |= 0x2;
					}
					if (majorUnitAuto)
					{
						flags |= 0x4;
					}
					if (minorUnitAuto)
					{
						flags |= 0x8;
					}
					if (categoryType == CategoryType.TimeScale || (categoryType == CategoryType.AutomaticScale && IsDateScale()))
					{
						flags |= 0x10;
					}
					if (baseUnitAuto)
					{
						flags |= 0x20;
					}
					if (GetCrosses() != AxisCrosses.Custom)
					{
						flags |= 0x40;
					}
					if (categoryType == CategoryType.AutomaticScale)
					{
						flags |= 0x80;
					}
					writer.WriteShort(flags);
					writer.FinishRecord();
				}

				private bool IsDateScale()
				{
					return categoryType == CategoryType.TimeScale || (categoryType == CategoryType.AutomaticScale && GetAxis().GetScaleOption() == Option.Auto);
				}

				private static TimeUnit ToTimeUnit(int value)
				{
					return value >= 0 && value <= 2 ? (TimeUnit)value : TimeUnit.Days;
				}

				private static int ToUInt16(double value)
				{
					return (int)Math.Max(0.0, Math.Min(65535.0, Math.Round(value)));
				}
			}
		}

		/// <summary>
		/// Value scale (the binary ValueRange record): bounds, units, logarithmic scaling and the
		/// value at which the perpendicular axis crosses.
		/// </summary>
		internal class NumericAxisScale : AxisScale
		{
			private double logBase;
			private ScaleType scaleType;

			internal NumericAxisScale(AxisAdapter axis)
				: base(axis)
			{
				Reset();
			}

			internal override bool IsValueScale()
			{
				return true;
			}

			internal override bool HasBounds()
			{
				return true;
			}

			internal override double GetLogBase()
			{
				return logBase;
			}

			internal override void SetLogBase(double value)
			{
				logBase = value;
			}

			internal override ScaleType GetScaleType()
			{
				return scaleType;
			}

			internal override void SetScaleType(ScaleType value)
			{
				scaleType = value;
			}

			internal override double GetMaxBackward()
			{
				return double.MaxValue;
			}

			/// <summary>
			/// The layout publishes the bounds, units and crossing it drew; only automatic
			/// settings take them.
			/// </summary>
			internal void ApplyValueScale(double min, double max, double major, double minor, double crossing)
			{
				if (minimumAuto)
				{
					minimum = min;
				}
				if (maximumAuto)
				{
					maximum = max;
				}
				if (majorUnitAuto)
				{
					majorUnit = major;
				}
				if (minorUnitAuto)
				{
					minorUnit = minor;
				}
				if (GetCrosses() != AxisCrosses.Custom)
				{
					base.SetCrossesAt(crossing, false);
				}
			}

			internal override void Reset()
			{
				base.Reset();
				minimum = 0.0;
				maximum = 1.0;
				majorUnit = 0.2;
				minorUnit = 0.04;
				logBase = 10.0;
				scaleType = ScaleType.Linear;
				minimumAuto = true;
				maximumAuto = true;
				majorUnitAuto = true;
				minorUnitAuto = true;
			}

			internal override void CopyFrom(AxisScale source)
			{
				base.CopyFrom(source);
				NumericAxisScale other = (NumericAxisScale)source;
				minimum = other.minimum;
				maximum = other.maximum;
				majorUnit = other.majorUnit;
				minorUnit = other.minorUnit;
				logBase = other.logBase;
				scaleType = other.scaleType;
				minimumAuto = other.minimumAuto;
				maximumAuto = other.maximumAuto;
				majorUnitAuto = other.majorUnitAuto;
				minorUnitAuto = other.minorUnitAuto;
			}

			/// <summary>
			/// Minimum, maximum, major unit, minor unit and crossing value, then flags: bits 0-4
			/// automatic minimum, maximum, major, minor and crossing, bit 5 logarithmic, bit 6
			/// reversed, bit 7 crossing at the maximum. Values that are not finite keep their
			/// current settings.
			/// </summary>
			internal void ReadValueRange(BiffRecordWriter reader)
			{
				double crossing = 0.0;
				reader.ReadDoubleIfValid(ref minimum);
				reader.ReadDoubleIfValid(ref maximum);
				reader.ReadDoubleIfValid(ref majorUnit);
				reader.ReadDoubleIfValid(ref minorUnit);
				reader.ReadDoubleIfValid(ref crossing);
				int flags = reader.ReadUInt16();
				minimumAuto = (flags & 0x1) != 0;
				maximumAuto = (flags & 0x2) != 0;
				majorUnitAuto = (flags & 0x4) != 0;
				minorUnitAuto = (flags & 0x8) != 0;
				scaleType = (flags & 0x20) != 0 ? ScaleType.Logarithmic : ScaleType.Linear;
				SetReversed((flags & 0x40) != 0);
				base.SetCrossesAt(crossing, false);
				if ((flags & 0x80) != 0)
				{
					SetCrosses(AxisCrosses.Maximum);
				}
				else
				{
					SetCrosses((flags & 0x10) != 0 ? AxisCrosses.Automatic : AxisCrosses.Custom);
				}
			}

			internal void WriteValueRange(BiffRecordWriter writer)
			{
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ValueRange);
				writer.WriteDouble(minimum);
				writer.WriteDouble(maximum);
				writer.WriteDouble(majorUnit);
				writer.WriteDouble(minorUnit);
				writer.WriteDouble(GetCrosses() == AxisCrosses.Minimum ? minimum : base.GetCrossesAt());
				int flags = 0;
				if (minimumAuto)
				{
					flags |= 0x1;
				}
				if (maximumAuto)
				{
					flags |= 0x2;
				}
				if (majorUnitAuto)
				{
					flags |= 0x4;
				}
				if (minorUnitAuto)
				{
					flags |= 0x8;
				}
				if (GetCrosses() == AxisCrosses.Automatic)
				{
					flags |= 0x10;
				}
				if (scaleType == ScaleType.Logarithmic)
				{
					flags |= 0x20;
				}
				if (IsReversed())
				{
					flags |= 0x40;
				}
				if (GetCrosses() == AxisCrosses.Maximum)
				{
					flags |= 0x80;
				}
				writer.WriteShort(flags);
				writer.FinishRecord();
			}
		}
	}

	/// <summary>
	/// The title of an axis (IAxisTitle). Vertical axes default to text rotated by 90 degrees.
	/// </summary>
	internal class AxisTitleWrapper : ChartLabelBase, IAxisTitle
	{
		private readonly AxisAdapter axis;

		internal AxisTitleWrapper(AxisAdapter axis, DataLabel label)
			: base(label)
		{
			this.axis = axis;
		}

		public IFont Font
		{
			get { return GetContext().GetFont(); }
		}

		public IChartFormat Format
		{
			get { return GetChartGroup(); }
		}

		public bool IncludeInLayout
		{
			get { return GetTextOptions().IsOverlay(); }
			set { GetTextOptions().SetOverlay(value); }
		}

		public int Orientation
		{
			get { return GetTextRotation(); }
			set { SetRotation(value); }
		}

		string IAxisTitle.Text
		{
			get { return GetDisplayText(false); }
			set { SetText(value); }
		}

		/// <summary>
		/// The reference rotation: 90 on vertical axes, 0 otherwise.
		/// </summary>
		internal override int GetIndex()
		{
			return axis.IsVerticalAxis() ? 90 : 0;
		}

		internal override CellFormat GetStyle(bool create)
		{
			return GetChart().GetDefaultTextFormat();
		}

		internal override string Text()
		{
			return "Axis Title";
		}

		internal override bool HasCustomText()
		{
			return true;
		}

		internal override bool IsEnabled(bool value)
		{
			return true;
		}

		internal override void Refresh2()
		{
			SetPosition(CellEventKind.ChartLines, EffectFlags.Blur | EffectFlags.Emboss);
		}

		/// <summary>
		/// Bold is applied only where the format has no override yet, and is then marked as an
		/// override.
		/// </summary>
		internal override void ApplyStyle(CellFormat format)
		{
			if (!format.HasBoldOverride())
			{
				format.SetBold(true);
				format.SetBoldOverride(true);
			}
		}

		/// <summary>
		/// Gives the title text a bold copy of the chart text format unless it has text formatting
		/// already. Returns true only when it created the format.
		/// </summary>
		internal bool EnsureTextFormat()
		{
			if (GetContext().HasCustomText())
			{
				return false;
			}
			ChartAdapter chart = GetChart();
			CellFormat.ItemZetaRecord cache = chart.GetWorkbookSettings().GetStyleCollection();
			CellFormat entry = cache.Take();
			entry.Attach(chart.GetDefaultTextFormat());
			entry.SetBold(true);
			CellFormat textFormat = cache.Swap(entry);
			textFormat.method_17();
			GetContext().GetOrCreateRichText().SetSingleRun(textFormat);
			return true;
		}

		/// <summary>
		/// Sets the rotation an axis of this orientation gets by default: titles of vertical axes
		/// (value axes of column groups, category axes of horizontal bar groups) read upward.
		/// </summary>
		internal void ApplyDefaultRotation(bool horizontalBars)
		{
			bool vertical = axis.Type != AxisType.Series && (axis.Type == AxisType.Value) != horizontalBars;
			GetContext().SetRotationDegrees(vertical ? 90 : 0);
		}
	}

	/// <summary>
	/// Tick marks and tick labels of an axis (ITickLabels): positions, the label text format, the
	/// number format and the rotation. Automatic rotation is kept apart from the stored angle,
	/// which then holds the angle the layout last used.
	/// </summary>
	internal class TickLabelFormat : ITickLabels, DataLabel.IDataLabelSource
	{
		private readonly AxisAdapter axis;
		private DataLabel label;
		private TickMark majorTickMark;
		private TickMark minorTickMark;
		private SpreadsheetGear.Charts.TickLabelPosition position;
		private bool autoRotation;

		internal TickLabelFormat(AxisAdapter axis)
		{
			this.axis = axis;
			label = new DataLabel(axis.GetChart(), this);
			ResetFields();
		}

		public IFont Font
		{
			get { return label.GetFont(); }
		}

		public string NumberFormat
		{
			get
			{
				axis.GetChart().RequireWorksheet();
				return axis.GetChart().GetFormulaValue(GetNumberFormat(), false).ToString();
			}
			set
			{
				axis.GetChart().RequireWorksheet();
				GetFormatting().SetNumberFormat(axis.GetChart().ParseNumberFormat(value));
				MarkDirty();
			}
		}

		public bool NumberFormatLinked
		{
			get { return GetFormatting().GetNumberFormat() == null; }
			set
			{
				axis.GetChart().RequireWorksheet();
				if (NumberFormatLinked != value)
				{
					GetFormatting().SetNumberFormat(value ? null : axis.GetChart().GetFormulaForAxis(GetLinkedNumberFormat()));
					MarkDirty();
				}
			}
		}

		public int Orientation
		{
			get
			{
				if (autoRotation)
				{
					return SpreadsheetGear.Charts.TickLabelOrientation.Automatic;
				}
				return label.GetRotationDegrees();
			}
			set
			{
				axis.GetChart().RequireWorksheet();
				if (value == SpreadsheetGear.Charts.TickLabelOrientation.Automatic)
				{
					autoRotation = true;
				}
				else
				{
					ChartPositionHelper.ValidateOrientation(value);
					autoRotation = false;
					label.SetRotationDegrees(value);
				}
				MarkDirty();
			}
		}

		internal DataLabel GetLabel()
		{
			return label;
		}

		/// <summary>
		/// Holds the tick labels' own number format; none means linked to the source data.
		/// </summary>
		internal ChartSeriesReference GetFormatting()
		{
			return label.GetFormatting();
		}

		/// <summary>
		/// The own number format, or the source data's format of this axis when linked.
		/// </summary>
		internal NumberFormat2 GetNumberFormat()
		{
			NumberFormat2 format = GetFormatting().GetNumberFormat();
			if (format == null)
			{
				format = GetLinkedNumberFormat();
			}
			return format;
		}

		internal TickMark GetMajorTickMark()
		{
			return majorTickMark;
		}

		internal void SetMajorTickMark(TickMark value)
		{
			majorTickMark = value;
		}

		internal TickMark GetMinorTickMark()
		{
			return minorTickMark;
		}

		internal void SetMinorTickMark(TickMark value)
		{
			minorTickMark = value;
		}

		internal SpreadsheetGear.Charts.TickLabelPosition GetPosition()
		{
			return position;
		}

		internal void SetPosition(SpreadsheetGear.Charts.TickLabelPosition value)
		{
			position = value;
		}

		/// <summary>
		/// Keeps the angle the layout chose for automatically rotated labels.
		/// </summary>
		internal void SetComputedRotation(int rotation)
		{
			if (autoRotation)
			{
				label.SetRotationDegrees(rotation);
			}
		}

		internal void Reset(Worksheet2 sheet)
		{
			label.Detach(sheet);
			label = new DataLabel(axis.GetChart(), this);
			ResetFields();
		}

		internal void CopyFrom(TickLabelFormat source, FormulaNodes.ChartEventArgs args)
		{
			label.CopyFrom(source.label, args);
			majorTickMark = source.majorTickMark;
			minorTickMark = source.minorTickMark;
			position = source.position;
			autoRotation = source.autoRotation;
		}

		/// <summary>
		/// Major and minor tick mark, label position, background mode, colour, 16 reserved bytes,
		/// flags (bit 0 automatic colour, bit 5 automatic rotation), palette colour and rotation.
		/// </summary>
		internal void ReadTick(BiffRecordWriter reader)
		{
			majorTickMark = ToTickMark(reader.ReadByte());
			minorTickMark = ToTickMark(reader.ReadByte());
			int labelPosition = reader.ReadByte();
			position = labelPosition <= 3 ? (SpreadsheetGear.Charts.TickLabelPosition)labelPosition : SpreadsheetGear.Charts.TickLabelPosition.NextToAxis;
			reader.ReadByte();
			reader.SkipBytes(20);
			int flags = reader.ReadUInt16();
			SpreadsheetGear.Color color = reader.ReadColor();
			label.SetRotation(reader.ReadUInt16());
			autoRotation = (flags & 0x20) != 0;
			label.SetColorArgb((flags & 0x1) != 0 ? SpreadsheetGear.SystemColors.WindowText.ToArgb() : color.ToArgb());
		}

		/// <summary>
		/// The number format (only when the labels have their own), the tick record and the font.
		/// </summary>
		internal void WriteBinary(BiffRecordWriter writer)
		{
			GetFormatting().WriteBinaryRange(writer);
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Tick);
			writer.WriteByte((int)majorTickMark);
			writer.WriteByte((int)minorTickMark);
			writer.WriteByte((int)position);
			writer.WriteByte(1);
			int argb;
			int colorIndex;
			label.GetColorIndices(writer, out argb, out colorIndex);
			writer.WriteColor(argb);
			writer.WritePadding(16);
			int flags = 0x2;
			if (autoRotation)
			{
				flags |= 0x20;
			}
			if (label.GetRotationDegrees() == 255)
			{
				flags |= 0x4;
			}
			writer.WriteShort(flags);
			writer.WriteShort(colorIndex);
			writer.WriteShort(label.GetRotation());
			writer.FinishRecord();
			label.WriteRichTextParts(writer);
		}

		private NumberFormat2 GetLinkedNumberFormat()
		{
			return axis.GetAxisGroup(true).GetAxisFormat(axis.Type);
		}

		private void ResetFields()
		{
			label.InitializeDefaults(false);
			majorTickMark = TickMark.None;
			minorTickMark = TickMark.None;
			position = SpreadsheetGear.Charts.TickLabelPosition.NextToAxis;
			autoRotation = true;
		}

		private void MarkDirty()
		{
			axis.GetChart().MarkDirty(CellEventKind.ChartLines, EffectFlags.Blur);
		}

		private static TickMark ToTickMark(int value)
		{
			return value <= 3 ? (TickMark)value : TickMark.None;
		}

		#region IDataLabelSource

		/// <summary>
		/// Automatic rotation takes the place of the legacy layout: the text body then reports the
		/// automatic angle marker.
		/// </summary>
		bool DataLabel.IDataLabelSource.UseLegacyLayout()
		{
			return autoRotation;
		}

		void DataLabel.IDataLabelSource.SetDeleted(bool value)
		{
			autoRotation = value;
		}

		int DataLabel.IDataLabelSource.Refresh()
		{
			return 0;
		}

		CellFormat DataLabel.IDataLabelSource.GetTextBody(bool create)
		{
			return axis.GetChart().GetDefaultTextFormat();
		}

		string DataLabel.IDataLabelSource.GetText()
		{
			return null;
		}

		bool DataLabel.IDataLabelSource.HasLinkedData()
		{
			return false;
		}

		bool DataLabel.IDataLabelSource.IsShown()
		{
			return true;
		}

		bool DataLabel.IDataLabelSource.ValidateText(bool value)
		{
			return value;
		}

		void DataLabel.IDataLabelSource.ClearText()
		{
			MarkDirty();
		}

		void DataLabel.IDataLabelSource.SetTextBody(CellFormat format)
		{
		}

		#endregion
	}

	#endregion
}
