/// <summary>
/// Names one chart element by kind plus lookup keys (axis type and group, series position,
/// trendline index, chart-group index) instead of holding a reference to it. Each getter and setter
/// looks the element up again in the IChart it is given. The static For* factories and the Set*
/// methods fill in the keys, and every Set* method first calls SetElement, which calls Reset. When
/// the element cannot be found, the private lookups return null, and the public methods then leave
/// their defaults or do nothing. Kinds with no branch in a switch take the same path.
/// </summary>
internal class ChartElementSelector
{
	/// <summary>
	/// Selects the switch branch in every public method; None means nothing is selected, and
	/// HasElement reports false.
	/// </summary>
	private ChartElementKind elementKind;
	private SpreadsheetGear.Charts.AxisType axisType;
	/// <summary>
	/// Stored as int: GetAxis casts it to AxisGroup, and FindAxis receives it unchanged.
	/// </summary>
	private int axisGroup;
	/// <summary>
	/// Zero-based position in chart.SeriesCollection, used for Series, Trendline and error-bar
	/// kinds.
	/// </summary>
	private int seriesIndex;
	/// <summary>
	/// Index into the resolved series' Trendlines. Only SetTrendline writes it, and Reset leaves it
	/// unchanged.
	/// </summary>
	private int trendlineIndex;
	/// <summary>
	/// Zero-based index into chart.ChartGroups, used for up/down bars, drop lines, hi-lo lines and
	/// radar axis labels.
	/// </summary>
	private int chartGroupIndex;

	internal ChartElementSelector()
	{
		Reset();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasElement()
	{
		return elementKind != ChartElementKind.None;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartElementKind GetElementKind()
	{
		return elementKind;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetElementKind(ChartElementKind value)
	{
		elementKind = value;
	}

	/// <summary>
	/// result and supported are set together and are true only when one of these four kinds
	/// resolves. Any other kind returns false, with orientation 0.
	/// </summary>
	internal bool TryGetOrientation(SpreadsheetGear.Charts.IChart chart, out int orientation, out bool supported)
	{
		bool result = false;
		orientation = 0;
		supported = false;
		switch (elementKind)
		{
		case ChartElementKind.Axis:
		{
			// For the Axis kind the orientation belongs to the axis tick labels, not to the axis
			// itself.
			SpreadsheetGear.Charts.IAxis axis = GetAxis(chart);
			if (axis != null)
			{
				orientation = axis.TickLabels.Orientation;
				supported = true;
				result = true;
			}
			break;
		}
		case ChartElementKind.AxisTitle:
		{
			SpreadsheetGear.Charts.IAxisTitle axisTitle = GetAxisTitle(chart);
			if (axisTitle != null)
			{
				orientation = axisTitle.Orientation;
				supported = true;
				result = true;
			}
			break;
		}
		case ChartElementKind.ChartTitle:
		{
			SpreadsheetGear.Charts.IChartTitle chartTitle = GetChartTitle(chart);
			if (chartTitle != null)
			{
				orientation = chartTitle.Orientation;
				supported = true;
				result = true;
			}
			break;
		}
		case ChartElementKind.RadarAxisLabels:
		{
			SpreadsheetGear.Charts.ITickLabels tickLabels = GetRadarAxisLabels(chart);
			if (tickLabels != null)
			{
				orientation = tickLabels.Orientation;
				supported = true;
				result = true;
			}
			break;
		}
		}
		return result;
	}

	/// <summary>
	/// Returns null for None, for RadarAxisLabels and for any element that does not resolve.
	/// ChartArea and PlotArea return the chart's own objects directly.
	/// </summary>
	internal SpreadsheetGear.Charts.IChartFormat GetFormat(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IChartFormat result = null;
		switch (elementKind)
		{
		case ChartElementKind.Axis:
		{
			SpreadsheetGear.Charts.IAxis axis = GetAxis(chart);
			if (axis != null)
			{
				result = axis.Format;
			}
			break;
		}
		case ChartElementKind.AxisTitle:
		{
			SpreadsheetGear.Charts.IAxisTitle axisTitle = GetAxisTitle(chart);
			if (axisTitle != null)
			{
				result = axisTitle.Format;
			}
			break;
		}
		case ChartElementKind.ChartArea:
		{
			SpreadsheetGear.Charts.IChartArea chartArea = GetChartArea(chart);
			result = chartArea.Format;
			break;
		}
		case ChartElementKind.ChartTitle:
		{
			SpreadsheetGear.Charts.IChartTitle chartTitle = GetChartTitle(chart);
			if (chartTitle != null)
			{
				result = chartTitle.Format;
			}
			break;
		}
		case ChartElementKind.DownBars:
		{
			SpreadsheetGear.Charts.IDownBars downBars = GetDownBars(chart);
			if (downBars != null)
			{
				result = downBars.Format;
			}
			break;
		}
		case ChartElementKind.DropLines:
		{
			SpreadsheetGear.Charts.IDropLines dropLines = GetDropLines(chart);
			if (dropLines != null)
			{
				result = dropLines.Format;
			}
			break;
		}
		case ChartElementKind.XErrorBars:
		case ChartElementKind.YErrorBars:
		{
			ChartRecords.SeriesFormatting.FormatCache formatCache = GetFormatCache(chart);
			if (formatCache != null)
			{
				// Both error-bar kinds use the cache from the series at seriesIndex. The key is
				// Scale.Small for X and Scale.Normal for Y.
				result = formatCache.GetErrorBarFormat((elementKind == ChartElementKind.XErrorBars) ? Scale.Small : Scale.Normal);
			}
			break;
		}
		case ChartElementKind.MajorGridlines:
		case ChartElementKind.MinorGridlines:
		{
			// GetGridlines chooses major or minor from elementKind, so both kinds share this
			// branch.
			SpreadsheetGear.Charts.IGridlines gridlines = GetGridlines(chart);
			if (gridlines != null)
			{
				result = gridlines.Format;
			}
			break;
		}
		case ChartElementKind.HiLoLines:
		{
			SpreadsheetGear.Charts.IHiLoLines hiLoLines = GetHiLoLines(chart);
			if (hiLoLines != null)
			{
				result = hiLoLines.Format;
			}
			break;
		}
		case ChartElementKind.Legend:
		{
			SpreadsheetGear.Charts.ILegend legend = GetLegend(chart);
			if (legend != null)
			{
				result = legend.Format;
			}
			break;
		}
		case ChartElementKind.PlotArea:
		{
			SpreadsheetGear.Charts.IPlotArea plotArea = GetPlotArea(chart);
			result = plotArea.Format;
			break;
		}
		case ChartElementKind.Series:
		{
			SpreadsheetGear.Charts.ISeries series = GetSeries(chart);
			if (series != null)
			{
				result = series.Format;
			}
			break;
		}
		case ChartElementKind.Trendline:
		{
			SpreadsheetGear.Charts.ITrendline trendline = GetTrendline(chart);
			if (trendline != null)
			{
				result = trendline.Format;
			}
			break;
		}
		case ChartElementKind.UpBars:
		{
			SpreadsheetGear.Charts.IUpBars upBars = GetUpBars(chart);
			if (upBars != null)
			{
				result = upBars.Format;
			}
			break;
		}
		}
		return result;
	}

	/// <summary>
	/// Only text-bearing elements have a font here. Axis again uses its tick labels, and kinds such
	/// as Series or PlotArea return null.
	/// </summary>
	internal SpreadsheetGear.IFont GetFont(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.IFont result = null;
		switch (elementKind)
		{
		case ChartElementKind.Axis:
		{
			SpreadsheetGear.Charts.IAxis axis = GetAxis(chart);
			if (axis != null)
			{
				result = axis.TickLabels.Font;
			}
			break;
		}
		case ChartElementKind.AxisTitle:
		{
			SpreadsheetGear.Charts.IAxisTitle axisTitle = GetAxisTitle(chart);
			if (axisTitle != null)
			{
				result = axisTitle.Font;
			}
			break;
		}
		case ChartElementKind.ChartArea:
		{
			SpreadsheetGear.Charts.IChartArea chartArea = GetChartArea(chart);
			result = chartArea.Font;
			break;
		}
		case ChartElementKind.ChartTitle:
		{
			SpreadsheetGear.Charts.IChartTitle chartTitle = GetChartTitle(chart);
			if (chartTitle != null)
			{
				result = chartTitle.Font;
			}
			break;
		}
		case ChartElementKind.Legend:
		{
			SpreadsheetGear.Charts.ILegend legend = GetLegend(chart);
			if (legend != null)
			{
				result = legend.Font;
			}
			break;
		}
		case ChartElementKind.RadarAxisLabels:
		{
			SpreadsheetGear.Charts.ITickLabels tickLabels = GetRadarAxisLabels(chart);
			if (tickLabels != null)
			{
				result = tickLabels.Font;
			}
			break;
		}
		}
		return result;
	}

	/// <summary>
	/// Only axis tick labels and radar axis labels have a number format. supported separates "not
	/// applicable" from a format that resolved but is null.
	/// </summary>
	internal void GetNumberFormat(SpreadsheetGear.Charts.IChart chart, out string numberFormat, out bool linked, out bool supported)
	{
		numberFormat = null;
		linked = false;
		supported = false;
		switch (elementKind)
		{
		case ChartElementKind.Axis:
		{
			SpreadsheetGear.Charts.IAxis axis = GetAxis(chart);
			if (axis != null)
			{
				numberFormat = axis.TickLabels.NumberFormat;
				linked = axis.TickLabels.NumberFormatLinked;
				supported = true;
			}
			break;
		}
		case ChartElementKind.RadarAxisLabels:
		{
			SpreadsheetGear.Charts.ITickLabels tickLabels = GetRadarAxisLabels(chart);
			if (tickLabels != null)
			{
				numberFormat = tickLabels.NumberFormat;
				linked = tickLabels.NumberFormatLinked;
				supported = true;
			}
			break;
		}
		}
	}

	/// <summary>
	/// All keys keep their Reset values, so kinds needing lookups resolve to category axis group 0,
	/// series 0 and chart group 0.
	/// </summary>
	internal static ChartElementSelector ForElement(ChartElementKind kind)
	{
		ChartElementSelector selector = new ChartElementSelector();
		selector.SetElement(kind);
		return selector;
	}

	/// <summary>
	/// Copies only the axis type and group, so the axis is looked up again in whatever chart is
	/// passed later.
	/// </summary>
	internal static ChartElementSelector ForAxis(ChartElementKind kind, SpreadsheetGear.Charts.IAxis axis)
	{
		ChartElementSelector selector = new ChartElementSelector();
		selector.SetAxis(kind, axis);
		return selector;
	}

	/// <summary>
	/// series must be a ChartRecords; the cast in SetSeries throws InvalidCastException otherwise.
	/// </summary>
	internal static ChartElementSelector ForSeries(ChartElementKind kind, SpreadsheetGear.Charts.ISeries series)
	{
		ChartElementSelector selector = new ChartElementSelector();
		selector.SetSeries(kind, series);
		return selector;
	}

	/// <summary>
	/// trendline must also implement ChartRecords.ITrendlineLimits, which SetTrendline casts it to.
	/// </summary>
	internal static ChartElementSelector ForTrendline(ChartElementKind kind, SpreadsheetGear.Charts.ITrendline trendline)
	{
		ChartElementSelector selector = new ChartElementSelector();
		selector.SetTrendline(kind, trendline);
		return selector;
	}

	/// <summary>
	/// axisType goes back to Category, and the three indices used here go back to 0.
	/// </summary>
	internal void Reset()
	{
		elementKind = ChartElementKind.None;
		axisType = SpreadsheetGear.Charts.AxisType.Category;
		axisGroup = 0;
		seriesIndex = 0;
		chartGroupIndex = 0;
	}

	internal void SetElement(ChartElementKind kind)
	{
		Reset();
		elementKind = kind;
	}

	internal void SetAxis(ChartElementKind kind, SpreadsheetGear.Charts.IAxis axis)
	{
		// SetElement comes first, so keys from an earlier target are cleared before the axis keys
		// are written.
		SetElement(kind);
		axisType = axis.Type;
		axisGroup = (int)axis.AxisGroup;
	}

	internal void SetSeries(ChartElementKind kind, SpreadsheetGear.Charts.ISeries series)
	{
		SetElement(kind);
		// GetPositionIndex becomes the SeriesCollection index that GetSeries uses. GetIndex feeds
		// chartGroupIndex for the chart-group lookups.
		ChartRecords records = (ChartRecords)series;
		seriesIndex = records.GetPositionIndex();
		chartGroupIndex = records.GetIndex();
	}

	internal void SetTrendline(ChartElementKind kind, SpreadsheetGear.Charts.ITrendline trendline)
	{
		SetElement(kind);
		ChartRecords.ITrendlineLimits limits = (ChartRecords.ITrendlineLimits)trendline;
		// Stores the position of the trendline's own series; chartGroupIndex stays 0 after
		// SetElement.
		seriesIndex = limits.GetSeries().GetPositionIndex();
		trendlineIndex = trendline.Index;
	}

	/// <summary>
	/// Covers the same four kinds as TryGetOrientation. For any other kind, or an element that does
	/// not resolve, nothing changes.
	/// </summary>
	internal void SetOrientation(SpreadsheetGear.Charts.IChart chart, int orientation)
	{
		switch (elementKind)
		{
		case ChartElementKind.Axis:
		{
			SpreadsheetGear.Charts.IAxis axis = GetAxis(chart);
			if (axis != null)
			{
				axis.TickLabels.Orientation = orientation;
			}
			break;
		}
		case ChartElementKind.AxisTitle:
		{
			SpreadsheetGear.Charts.IAxisTitle axisTitle = GetAxisTitle(chart);
			if (axisTitle != null)
			{
				axisTitle.Orientation = orientation;
			}
			break;
		}
		case ChartElementKind.ChartTitle:
		{
			SpreadsheetGear.Charts.IChartTitle chartTitle = GetChartTitle(chart);
			if (chartTitle != null)
			{
				chartTitle.Orientation = orientation;
			}
			break;
		}
		case ChartElementKind.RadarAxisLabels:
		{
			SpreadsheetGear.Charts.ITickLabels tickLabels = GetRadarAxisLabels(chart);
			if (tickLabels != null)
			{
				tickLabels.Orientation = orientation;
			}
			break;
		}
		}
	}

	internal void SetNumberFormat(SpreadsheetGear.Charts.IChart chart, string numberFormat, bool linked)
	{
		switch (elementKind)
		{
		case ChartElementKind.Axis:
		{
			SpreadsheetGear.Charts.IAxis axis = GetAxis(chart);
			if (axis != null)
			{
				// A null format writes only the linked flag; a non-null format is written and
				// linked is ignored. For example, (null, true) sets NumberFormatLinked to true and
				// leaves the format string unchanged.
				if (numberFormat == null)
				{
					axis.TickLabels.NumberFormatLinked = linked;
				}
				else
				{
					axis.TickLabels.NumberFormat = numberFormat;
				}
			}
			break;
		}
		case ChartElementKind.RadarAxisLabels:
		{
			SpreadsheetGear.Charts.ITickLabels tickLabels = GetRadarAxisLabels(chart);
			if (tickLabels != null)
			{
				if (numberFormat == null)
				{
					tickLabels.NumberFormatLinked = linked;
				}
				else
				{
					tickLabels.NumberFormat = numberFormat;
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Uses the public Axes indexer. Only the Axis kind goes through here, and its callers check
	/// the result for null.
	/// </summary>
	private SpreadsheetGear.Charts.IAxis GetAxis(SpreadsheetGear.Charts.IChart chart)
	{
		return chart.Axes[axisType, (SpreadsheetGear.Charts.AxisGroup)axisGroup];
	}

	/// <summary>
	/// chart must be a ChartAdapter. Axis-title and gridline lookups go through here and treat null
	/// as "no such axis".
	/// </summary>
	private SpreadsheetGear.Charts.IAxis FindAxis(SpreadsheetGear.Charts.IChart chart)
	{
		return ((ChartAdapter)chart).GetAxesImpl().FindAxis(axisType, axisGroup);
	}

	private SpreadsheetGear.Charts.IAxisTitle GetAxisTitle(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IAxis axis = FindAxis(chart);
		if (axis != null)
		{
			return axis.AxisTitle;
		}
		return null;
	}

	private SpreadsheetGear.Charts.IChartArea GetChartArea(SpreadsheetGear.Charts.IChart chart)
	{
		return chart.ChartArea;
	}

	private SpreadsheetGear.Charts.IChartGroup GetChartGroup(SpreadsheetGear.Charts.IChart chart)
	{
		// Returns null when the index is at or past Count; for example, index 1 with one chart
		// group gives null.
		if (chart.ChartGroups.Count <= chartGroupIndex)
		{
			return null;
		}
		return chart.ChartGroups[chartGroupIndex];
	}

	private SpreadsheetGear.Charts.IChartTitle GetChartTitle(SpreadsheetGear.Charts.IChart chart)
	{
		return chart.ChartTitle;
	}

	private SpreadsheetGear.Charts.IDownBars GetDownBars(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IChartGroup chartGroup = GetChartGroup(chart);
		if (chartGroup != null)
		{
			return chartGroup.DownBars;
		}
		return null;
	}

	private SpreadsheetGear.Charts.IDropLines GetDropLines(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IChartGroup chartGroup = GetChartGroup(chart);
		if (chartGroup != null)
		{
			return chartGroup.DropLines;
		}
		return null;
	}

	private ChartRecords.SeriesFormatting.FormatCache GetFormatCache(SpreadsheetGear.Charts.IChart chart)
	{
		// GetSeries returns the ISeries from the collection, which is cast to ChartRecords to
		// reach its error-bar cache.
		ChartRecords series = (ChartRecords)GetSeries(chart);
		if (series != null)
		{
			return series.GetErrorBars();
		}
		return null;
	}

	private SpreadsheetGear.Charts.IGridlines GetGridlines(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IAxis axis = FindAxis(chart);
		if (axis != null)
		{
			// Any kind other than the two gridline kinds returns null, even when the axis exists.
			switch (elementKind)
			{
			case ChartElementKind.MajorGridlines:
				return axis.MajorGridlines;
			case ChartElementKind.MinorGridlines:
				return axis.MinorGridlines;
			}
		}
		return null;
	}

	private SpreadsheetGear.Charts.IHiLoLines GetHiLoLines(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IChartGroup chartGroup = GetChartGroup(chart);
		if (chartGroup != null)
		{
			return chartGroup.HiLoLines;
		}
		return null;
	}

	private SpreadsheetGear.Charts.ILegend GetLegend(SpreadsheetGear.Charts.IChart chart)
	{
		return chart.Legend;
	}

	private SpreadsheetGear.Charts.IPlotArea GetPlotArea(SpreadsheetGear.Charts.IChart chart)
	{
		return chart.PlotArea;
	}

	private SpreadsheetGear.Charts.ITickLabels GetRadarAxisLabels(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IChartGroup chartGroup = GetChartGroup(chart);
		if (chartGroup != null)
		{
			return chartGroup.RadarAxisLabels;
		}
		return null;
	}

	private SpreadsheetGear.Charts.ISeries GetSeries(SpreadsheetGear.Charts.IChart chart)
	{
		// Returns null when the index is at or past Count; for example, index 3 with three series
		// gives null.
		if (chart.SeriesCollection.Count <= seriesIndex)
		{
			return null;
		}
		return chart.SeriesCollection[seriesIndex];
	}

	private SpreadsheetGear.Charts.ITrendline GetTrendline(SpreadsheetGear.Charts.IChart chart)
	{
		// The series is resolved first, so a trendline whose series is past the end of the
		// collection yields null.
		SpreadsheetGear.Charts.ISeries series = GetSeries(chart);
		if (series != null)
		{
			return series.Trendlines[trendlineIndex];
		}
		return null;
	}

	private SpreadsheetGear.Charts.IUpBars GetUpBars(SpreadsheetGear.Charts.IChart chart)
	{
		SpreadsheetGear.Charts.IChartGroup chartGroup = GetChartGroup(chart);
		if (chartGroup != null)
		{
			return chartGroup.UpBars;
		}
		return null;
	}
}
