/*
 * Models the series of a spreadsheet chart for the public chart API, for chart XML and for binary
 * chart records. ChartRecords is the public series object. Its data lives in a ChartRecord, which
 * holds four ChartSeriesReference objects keyed by Source (name, values, categories and bubble
 * sizes), a SeriesStyle, and a DataPointCollection of sparse per-point overrides and labels. Error
 * bar entries (SeriesFormatting, kept in a FormatCache) and trendlines (ITrendlineLimits, kept in
 * a TrendlineCollection) each own a ChartRecord too and register as its IResourceLookup owner, so
 * one reference, style and record-writing path serves all three. Setters check for a worksheet,
 * change the series style, copy the value into existing point styles, then mark the chart dirty.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Charts;

/// <summary>
/// Public series object. Its chart group is found by position in the chart's group list and cached.
/// The series record, the trendline collection and the optional error bar container are owned here
/// and released together by DetachChartData.
/// </summary>
internal class ChartRecords : ISeries, IResourceLookup
{
    /// <summary>
    /// The owning collection. It is used for removal, for reordering while loading, and for
    /// position lookups; DetachChartData nulls it.
    /// </summary>
    private SeriesCollection collection;
    /// <summary>
    /// Backing data and style. Nearly every member goes through it, so it must stay non-null until
    /// DetachChartData clears it.
    /// </summary>
    private ChartRecord record;
    /// <summary>
    /// Created in the constructor. Members here call it without a null check, so it is usable only
    /// until DetachChartData nulls it.
    /// </summary>
    private ITrendlineLimits.TrendlineCollection trendlines;
    /// <summary>
    /// Null while the series has no error bars, and HasErrorBars tests exactly that. Any path that
    /// can leave the container without entries therefore sets it back to null.
    /// </summary>
    private SeriesFormatting.FormatCache errorBars;
    /// <summary>
    /// Cache of the group at axisGroupIndex in the chart's group list. A null value means the next
    /// GetSeriesGroup looks it up again.
    /// </summary>
    private ChartContext chartGroup;
    /// <summary>
    /// Position of this series' chart group in the chart's group list. It is used for the cached
    /// lookup and written as the link in WriteLink.
    /// </summary>
    private int axisGroupIndex;

    public AxisGroup AxisGroup
    {
        get
        {
            return GetSeriesGroup().AxisGroup;
        }
        set
        {
            CheckWorksheet();
            ChartPositionHelper.ValidateAxisGroup(value);
            ChartContext group = GetSeriesGroup();
            // Only chart kinds accepted by IsSingleAxisKind can move between axis groups; any
            // other kind throws through Throw3DNotValid. The move is skipped when the value is
            // already current, so a no-op set raises no dirty mark.
            if (ChartPositionHelper.IsSingleAxisKind(group.GetChartTypeKind()))
            {
                if (AxisGroup != value)
                {
                    // The series moves to a group of the same chart type on the requested axis
                    // group. ChangeChartType calls the same method with true as the last argument.
                    GetSeriesGroupCollection().AssignSeriesToGroup(this, group.GetChartType(), (int)value, false);
                    MarkDirty(CellEventKind.Series, EffectFlags.AllEffect);
                }
            }
            else
            {
                ChartPositionHelper.Throw3DNotValid();
            }
        }
    }

    public BarShape BarShape
    {
        get
        {
            return GetSeriesData().GetBarShape().GetShape();
        }
        set
        {
            CheckWorksheet();
            ChartPositionHelper.ValidateBarShape(value);
            // In a stacked group the shape is stored on the group and not on the series. Otherwise
            // the series style and every point that has its own style take the shape.
            if (GetSeriesGroup().IsStackedAny())
                GetSeriesGroup().SetBarShape(value);
            else
                SetBarShape(value);
            // Format changes are announced through the group, not through MarkDirty, here and in
            // the other group-notifying setters.
            GetSeriesGroup().NotifyChanged(CellEventKind.Format, EffectFlags.Reflect, ShadowFlags.Inner);
        }
    }

    public object BubbleSizes
    {
        get
        {
            CheckWorksheet();
            // RequireBubbleChart guards both the getter and the setter, so bubble sizes are
            // reachable through this property only in a bubble group.
            GetSeriesGroup().RequireBubbleChart();
            return record.BubbleSizesRef().GetFormulaText();
        }
        set
        {
            CheckWorksheet();
            GetSeriesGroup().RequireBubbleChart();
            // The second argument is true for bubble sizes and XValues but false for Values. The
            // formula setters further down keep the same split.
            record.BubbleSizesRef().SetValue(value, true);
            MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur);
        }
    }

    public ChartType ChartType
    {
        get
        {
            // Not stored on the series. The group resolves the type with this series passed in.
            return GetSeriesGroup().ResolveChartTypeFromSeries(this);
        }
        set
        {
            // Passing true lets ChangeChartType fall back to a chart-wide type change when the
            // target kind cannot be placed in a per-series group.
            ChangeChartType(value, true);
        }
    }

    public IDataLabels DataLabels
    {
        get
        {
            // Returns the point collection itself, which also implements IDataLabels, but only
            // while the series label is shown; otherwise it returns null.
            if (HasDataLabels)
                return GetPoints();
            return null;
        }
    }

    public IErrorBars ErrorBars
    {
        get
        {
            // The same container object serves as the IErrorBars, so this is null exactly when
            // HasErrorBars is false.
            return errorBars;
        }
    }

    public double Explosion
    {
        get
        {
            return GetSeriesData().GetExplosion().GetAmount();
        }
        set
        {
            CheckWorksheet();
            // Values below 0 are rejected. The rest are rounded by Math.Round, which rounds halves
            // to even: 12.6 stores 13 and 2.5 stores 2.
            ChartPositionHelper.ValidateMinimumDoubleValue(value, 0d, "Explosion");
            int explosion = (int)Math.Round(value);
            GetSeriesData().GetExplosion().SetAmount(explosion);
            // Points with their own style receive the same amount, so a series-level set overrides
            // earlier per-point explosions. Points without a style already follow the series.
            GetPoints().SetExplosion(explosion);
            GetSeriesGroup().NotifyChanged(CellEventKind.Format, EffectFlags.Reflect, ShadowFlags.Inner);
        }
    }

    public IChartFormat Format
    {
        get
        {
            // Scale.Large makes the fill settings gather the series shape format plus every
            // per-point shape format (see FillItems), so a change made through it reaches all of
            // them.
            return GetPoints().GetFormat(Scale.Large);
        }
    }

    public bool Has3DEffect
    {
        get
        {
            return GetSeriesData().GetFlags3().GetBubble3D();
        }
        set
        {
            CheckWorksheet();
            // Stored on the series style first. Set3DEffect then copies the flag into every point
            // that has its own style and drops the cached temporary style.
            GetSeriesData().GetFlags3().SetBubble3D(value);
            GetPoints().Set3DEffect(value);
            GetSeriesGroup().NotifyChanged(CellEventKind.Format, EffectFlags.Reflect, ShadowFlags.Inner);
        }
    }

    public bool HasDataLabels
    {
        get
        {
            CheckWorksheet();
            // Shown means that the series-level label exists and IsShown holds. Per-point labels
            // do not count here.
            return GetPoints().HasDataLabels();
        }
        set
        {
            CheckWorksheet();
            // SetHasDataLabels detaches every per-point label in both directions, so turning
            // labels on or off discards point label customisations.
            GetPoints().SetHasDataLabels(value);
            MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
        }
    }

    public bool HasErrorBars
    {
        get
        {
            return errorBars != null;
        }
        set
        {
            CheckWorksheet();
            ChartContext group = GetSeriesGroup();
            // Support is checked separately for X and Y. A chart type that supports neither
            // direction throws before anything changes.
            bool supportsX = group.GetChartTypeInfo().SupportsErrorBarDirection(ErrorBarDirection.X);
            bool supportsY = group.GetChartTypeInfo().SupportsErrorBarDirection(ErrorBarDirection.Y);
            if (!supportsX && !supportsY)
                ChartPositionHelper.ThrowInvalidChartType();
            // Turning bars on adds plus and minus bars with fixed value 0.5 in each supported
            // direction, through the same ErrorBar call the public API uses. Existing entries in
            // those directions get that type and amount.
            if (value)
            {
                if (supportsX)
                    ErrorBar(ErrorBarDirection.X, ErrorBarInclude.Both, ErrorBarType.FixedValue, 0.5);
                if (supportsY)
                    ErrorBar(ErrorBarDirection.Y, ErrorBarInclude.Both, ErrorBarType.FixedValue, 0.5);
            }
            else
            {
                // Turning bars off releases the whole container against the worksheet and nulls
                // it. Unlike the on path, the dirty mark is raised here rather than inside
                // ErrorBar.
                RemoveErrorBars();
                MarkDirty(CellEventKind.ErrorBars, EffectFlags.Blur | EffectFlags.Bevel);
            }
        }
    }

    public bool HasLeaderLines
    {
        get
        {
            return GetSeriesGroup().HasLeaderLines();
        }
        set
        {
            // Leader lines belong to the group, so this changes them for every series that shares
            // the group, as the getter also reads them from the group.
            GetSeriesGroup().SetHasLeaderLines(value);
        }
    }

    public bool InvertIfNegative
    {
        get
        {
            return GetSeriesData().GetShapeFormat().get_InvertIfNegative();
        }
        set
        {
            CheckWorksheet();
            // The series-level flag is set first. SetInvertIfNegative then applies it to point
            // styles and drops the temporary style.
            GetSeriesData().GetShapeFormat().set_InvertIfNegative(value);
            GetPoints().SetInvertIfNegative(value);
            MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
        }
    }

    public ILeaderLines LeaderLines
    {
        get
        {
            return GetSeriesGroup().LeaderLines();
        }
    }

    public Color MarkerBackgroundColor
    {
        get
        {
            return GetSeriesData().GetMarker().GetFillColor();
        }
        set
        {
            CheckWorksheet();
            // The series marker fill is set first, then the fill of every point marker that has
            // its own style.
            GetSeriesData().GetMarker().SetFillColor(value);
            GetPoints().SetMarkerFillColor(value);
            MarkDirty(CellEventKind.Marker, EffectFlags.NoneEffect);
        }
    }

    public Color MarkerForegroundColor
    {
        get
        {
            return GetSeriesData().GetMarker().GetLineColor();
        }
        set
        {
            CheckWorksheet();
            // The same order as the background colour, applied to the marker line colour.
            GetSeriesData().GetMarker().SetLineColor(value);
            GetPoints().SetMarkerLineColor(value);
            MarkDirty(CellEventKind.Marker, EffectFlags.NoneEffect);
        }
    }

    public double MarkerSize
    {
        get
        {
            return GetSeriesData().GetMarker().GetSize();
        }
        set
        {
            CheckWorksheet();
            // Accepts 2 through 72 and rounds halves to even, so 7.5 becomes 8 and 6.5 becomes 6.
            ChartPositionHelper.ValidateDoubleRange(value, 2d, 72d, "MarkerSize");
            int size = (int)Math.Round(value);
            GetSeriesData().GetMarker().SetSize(size);
            // SetSeriesPointValues sets the marker size on every point that has its own style.
            GetPoints().SetSeriesPointValues(size);
            MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
        }
    }

    public MarkerStyle MarkerStyle
    {
        get
        {
            return GetSeriesData().GetMarker().GetStyle();
        }
        set
        {
            CheckWorksheet();
            ChartPositionHelper.ValidateMarkerStyle(value);
            // The style is validated before anything is stored, so an invalid value leaves both
            // series and points unchanged.
            GetSeriesData().GetMarker().SetStyle(value);
            GetPoints().SetMarkerStyle(value);
            GetSeriesGroup().NotifyChanged(CellEventKind.Format, EffectFlags.Reflect, ShadowFlags.Inner);
        }
    }

    public string Name
    {
        get
        {
            CheckWorksheet();
            // The cached name is refreshed before it is read, so a name linked to a cell reflects
            // the current cell value.
            ChartSeriesReference name = record.GetRefreshedNameRef();
            // With neither literal text nor a formula result, a default is built from the 0-based
            // series index of the style: index 0 gives "Series1" and index 4 gives "Series5".
            if (!name.HasLiteralText() && !name.HasFormulaResult())
                return "Series" + (GetSeriesData().GetSeriesIndex() + 1);
            return name.BuildPointsText();
        }
        set
        {
            CheckWorksheet();
            // The raw string is parsed by ParseInput. SetNameFormula uses the same call, so both
            // accept the same input.
            record.NameRef().ParseInput(value, true);
            MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur | EffectFlags.Emboss);
        }
    }

    public int SeriesIndexZero()
    {
        CheckWorksheet();
        return 0;
    }

    public void SetSeriesIndexZero(int value)
    {
        CheckWorksheet();
        GetSeriesGroup().NotifyChanged(CellEventKind.Series, EffectFlags.Blur | EffectFlags.Reflect | EffectFlags.Emboss, ShadowFlags.Inner);
    }

    public IPoints Points
    {
        get
        {
            // The same collection object is returned by DataLabels and backs Format.
            return GetPoints();
        }
    }

    public bool Smooth
    {
        get
        {
            return GetSeriesData().GetFlags3().GetSmooth();
        }
        set
        {
            CheckWorksheet();
            // Smooth is stored on the series style, copied to point styles, and announced through
            // the group.
            GetSeriesData().GetFlags3().SetSmooth(value);
            GetPoints().SetSmooth(value);
            GetSeriesGroup().NotifyChanged(CellEventKind.Format, EffectFlags.Blur | EffectFlags.Reflect | EffectFlags.Bevel, ShadowFlags.Inner);
        }
    }

    public ITrendlines Trendlines
    {
        get
        {
            return trendlines;
        }
    }

    public object Values
    {
        get
        {
            CheckWorksheet();
            // Returns the reference's formula text rather than the cached numbers.
            // GetValuesFormula returns the same text.
            return record.ValuesRef().GetFormulaText();
        }
        set
        {
            CheckWorksheet();
            // Values passes false as the second argument, unlike XValues and BubbleSizes, which
            // pass true.
            record.ValuesRef().SetValue(value, false);
            MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur);
        }
    }

    public object XValues
    {
        get
        {
            CheckWorksheet();
            return record.CategoriesRef().GetFormulaText();
        }
        set
        {
            CheckWorksheet();
            // The category (X) reference is the same one that XML writes as cat or xVal, depending
            // on the series kind.
            record.CategoriesRef().SetValue(value, true);
            MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur);
        }
    }

    public void Delete()
    {
        // The chart is captured first because GetChartData goes through record, which RemoveSeries
        // nulls while it detaches this series.
        ChartAdapter chart = GetChartData();
        chart.RequireWorksheet();
        // After this call the object holds no record, collection or trendlines, so no further
        // member can be used on it.
        collection.RemoveSeries(this);
        chart.MarkDirty(CellEventKind.Series, EffectFlags.Blur | EffectFlags.Emboss);
    }

    public IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, double amount)
    {
        CheckWorksheet();
        // Direction support is checked on the group. ValidateErrorBar then checks the combination,
        // with false meaning that no custom ranges were given.
        GetSeriesGroup().RequireErrorBarDirection(direction);
        ChartPositionHelper.ValidateErrorBar(direction, include, type, false);
        // EnsureErrorBars creates the container on first use. BuildErrorBarEntries then creates or
        // removes the plus and minus entries of this direction; with include None, every entry of
        // that direction is removed.
        EnsureErrorBars().BuildErrorBarEntries(direction, include, type, amount, null, null, true);
        // When no entry is left, the container is dropped so HasErrorBars turns false, and the
        // return value is null. Entries removed in the step above were already detached by
        // RemoveErrorBarEntry.
        if (!errorBars.HasErrorBarEntries())
            errorBars = null;
        MarkDirty(CellEventKind.ErrorBars, EffectFlags.Blur | EffectFlags.Bevel);
        return errorBars;
    }

    public IErrorBars ErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, string plusValues, string minusValues)
    {
        CheckWorksheet();
        GetSeriesGroup().RequireErrorBarDirection(direction);
        ChartPositionHelper.ValidateErrorBar(direction, include, type, true);
        // The amount is stored as 0. For custom bars, SetValues stores plusValues and minusValues
        // as formulas in each entry's reference; for other types the reference is blanked.
        EnsureErrorBars().BuildErrorBarEntries(direction, include, type, 0d, plusValues, minusValues, true);
        if (!errorBars.HasErrorBarEntries())
            errorBars = null;
        MarkDirty(CellEventKind.ErrorBars, EffectFlags.Blur | EffectFlags.Bevel);
        return errorBars;
    }

    /// <summary>
    /// The axis group index reported by the group itself. It differs from axisGroupIndex, which is
    /// the group's position in the chart's list.
    /// </summary>
    internal int GetAxisIndex()
    {
        return GetSeriesGroup().GetAxisGroupIndex();
    }

    internal ChartAdapter GetChartData()
    {
        return record.GetChart();
    }

    /// <summary>
    /// A lazy lookup by list position. The cache stays in use until SetIndex, SetSeriesIndex,
    /// CopyFrom or DetachChartData clears it.
    /// </summary>
    internal ChartContext GetSeriesGroup()
    {
        // The indexer throws if axisGroupIndex is outside the group list, because List indexing
        // checks bounds.
        if (chartGroup == null)
            chartGroup = GetSeriesGroupCollection().GetChartGroupList()[axisGroupIndex];
        return chartGroup;
    }

    internal ChartContext.ChartGroupCollection GetSeriesGroupCollection()
    {
        return GetChartData().GetChartGroups();
    }

    /// <summary>
    /// Returns the group position, not the series index kept in the style.
    /// </summary>
    internal int GetIndex()
    {
        return axisGroupIndex;
    }

    /// <summary>
    /// Clearing the cached group forces the next access to look up the group at the new position.
    /// </summary>
    internal void SetIndex(int index)
    {
        axisGroupIndex = index;
        chartGroup = null;
    }

    internal ChartKind GetAxisType()
    {
        return GetSeriesGroup().GetChartTypeKind();
    }

    /// <summary>
    /// Layout data of the whole group, with refresh passed through to GetDataSource.
    /// </summary>
    internal ChartLayout.SeriesLayout GetChartTypeFlag(bool refresh)
    {
        return GetSeriesGroup().GetDataSource(refresh);
    }

    /// <summary>
    /// Finds this series' item within the group layout. The result can be null, and
    /// ITrendlineLimits.GetLayout checks for that.
    /// </summary>
    internal ChartLayout.SeriesItemLayout GetChartFormat(bool refresh)
    {
        return GetChartTypeFlag(refresh).GetItems().FindItem(this);
    }

    internal SeriesStyle GetSeriesData()
    {
        return record.GetStyle();
    }

    internal ChartRecord GetSeriesDataRef()
    {
        return record;
    }

    internal SeriesFormatting.FormatCache GetErrorBars()
    {
        return errorBars;
    }

    /// <summary>
    /// The 0-based position in the collection list, or -1 when the series is absent (List.IndexOf).
    /// XML writes it as order, and error bars and trendlines write it plus one as their parent
    /// link.
    /// </summary>
    internal int GetPositionIndex()
    {
        return collection.SeriesList().IndexOf(this);
    }

    internal string GetBubbleSizesFormula()
    {
        CheckWorksheet();
        return record.BubbleSizesRef().GetFormulaText();
    }

    /// <summary>
    /// Unlike the BubbleSizes setter, this takes formula text through SetFormula and does not
    /// require a bubble group.
    /// </summary>
    internal void SetBubbleSizesFormula(string text)
    {
        CheckWorksheet();
        record.BubbleSizesRef().SetFormula(text, true);
        MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur);
    }

    internal string GetNameFormula()
    {
        CheckWorksheet();
        return record.NameRef().GetText();
    }

    /// <summary>
    /// Shares ParseInput and the dirty flags with the Name setter.
    /// </summary>
    internal void SetNameFormula(string text)
    {
        CheckWorksheet();
        record.NameRef().ParseInput(text, true);
        MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur | EffectFlags.Emboss);
    }

    internal string GetCategoriesFormula()
    {
        CheckWorksheet();
        return record.CategoriesRef().GetFormulaText();
    }

    internal void SetCategoriesFormula(string text)
    {
        CheckWorksheet();
        record.CategoriesRef().SetFormula(text, true);
        MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur);
    }

    internal string GetValuesFormula()
    {
        CheckWorksheet();
        return record.ValuesRef().GetFormulaText();
    }

    /// <summary>
    /// Passes false, matching the Values setter; the categories and bubble-size formula setters
    /// pass true.
    /// </summary>
    internal void SetValuesFormula(string text)
    {
        CheckWorksheet();
        record.ValuesRef().SetFormula(text, false);
        MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur);
    }

    /// <summary>
    /// The collection is owned by the record, so it is gone once the record is detached.
    /// </summary>
    internal ChartRecord.DataPoint.DataPointCollection GetPoints()
    {
        return record.GetPoints();
    }

    internal ITrendlineLimits.TrendlineCollection GetTrendlines()
    {
        return trendlines;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    internal void LogDebug()
    {
    }

    /// <summary>
    /// Releases error bars, trendlines and the record against the given sheet in that order, then
    /// clears all references. Error bars go first because RemoveErrorBars reaches the worksheet
    /// through record.
    /// </summary>
    internal void DetachChartData(Worksheet2 sheet)
    {
        // Error bars must be released while record is still set, since RemoveErrorBars gets the
        // worksheet through GetChartData.
        RemoveErrorBars();
        trendlines.ReleaseTrendlines(sheet);
        record.Detach(sheet);
        record = null;
        collection = null;
        trendlines = null;
        chartGroup = null;
    }

    /// <summary>
    /// Visits the series record (its four references and its points) first, then any error bar
    /// records, then the trendline records.
    /// </summary>
    internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
    {
        record.ApplyStyleSheet(visitor);
        if (errorBars != null)
            errorBars.WriteErrorBarValues(visitor);
        trendlines.ApplyStyleSheet(visitor);
    }

    /// <summary>
    /// Same traversal as ApplyStyleSheet: the series record, optional error bars, then trendlines.
    /// </summary>
    internal void ReleaseEventHandlers()
    {
        record.ReleaseEventHandlers();
        if (errorBars != null)
            errorBars.ResetErrorBarValues();
        trendlines.ReleaseEventHandlers();
    }

    /// <summary>
    /// Forwarded to the points, which apply the format to series and point labels and to legend
    /// entries.
    /// </summary>
    internal void CopySeriesData(CellFormat format)
    {
        record.ApplyFormat(format);
    }

    /// <summary>
    /// Resets point formatting: label auto-update is disabled and legend entry formats are
    /// released.
    /// </summary>
    internal void ResetSeriesData()
    {
        record.ClearFormats();
    }

    /// <summary>
    /// Releases only the legend entry formats of the series and its points.
    /// </summary>
    internal void SetChartTypeInternal()
    {
        record.ClearLegendFormats();
    }

    /// <summary>
    /// Applies group defaults to a newly created series style; ChartRecord.ApplyDefaultStyle does
    /// this only once. Trendline and error bar records then get the same call with no defaults,
    /// which just clears their new-style flags and applies pending labels.
    /// </summary>
    internal void CopyAxisData(SeriesStyle defaults)
    {
        record.ApplyDefaultStyle(defaults);
        trendlines.ApplyDefaultStyles();
        if (errorBars != null)
            errorBars.WriteErrorBarsToXml();
    }

    /// <summary>
    /// Refreshes cached data of all four references and of each error bar reference, so later reads
    /// and writes see current cell values.
    /// </summary>
    internal void WriteSeriesData()
    {
        record.RefreshReferences();
        if (errorBars != null)
            errorBars.RefreshReferences();
    }

    /// <summary>
    /// Refreshes formatting of the series style and of every point style.
    /// </summary>
    internal void ClearLayout()
    {
        GetSeriesData().RefreshFormatting();
        GetPoints().EnsureDataLabels();
    }

    /// <summary>
    /// The axis of the given type comes from the group, so series sharing a group share their axes.
    /// </summary>
    internal AxisAdapter GetAxis(AxisType type)
    {
        return GetSeriesGroup().GetAxis(type);
    }

    /// <summary>
    /// Makes this series a copy of another. The record, trendlines and error bars are deep-copied
    /// through their own CopyFrom methods, using args.
    /// </summary>
    internal void CopyFrom(ChartRecords source, FormulaNodes.ChartEventArgs args)
    {
        // The cached group is dropped so the next GetSeriesGroup looks up the group at the copied
        // position.
        chartGroup = null;
        axisGroupIndex = source.axisGroupIndex;
        record.CopyFrom(source.record, args);
        trendlines.CopyTrendlines(source.trendlines, args);
        // Error bars follow the source: they are copied into a new or existing container, or
        // released when the source has none.
        if (source.errorBars != null)
        {
            EnsureErrorBars().CopyErrorBarsFrom(source.errorBars, args);
            return;
        }
        RemoveErrorBars();
    }

    /// <summary>
    /// Called right after a series is created. Besides the group position and the cached group, it
    /// also clears the error bar reference.
    /// </summary>
    internal void SetSeriesIndex(int index)
    {
        axisGroupIndex = index;
        chartGroup = null;
        errorBars = null;
    }

    /// <summary>
    /// Adjusts the series after its group changed type. Order matters: type info is read from the
    /// group after the style and points are updated.
    /// </summary>
    internal void ApplyChartType(ChartType type, int axisIndex)
    {
        ChartContext group = GetSeriesGroup();
        // OnChartTypeChanged resets the counters of all four references.
        record.OnChartTypeChanged(type);
        // Bubble sizes are blanked when the group is not a bubble group.
        if (!group.IsBubble())
            record.BubbleSizesRef().ClearToBlank();
        GetSeriesData().ApplyChartType(type, axisIndex);
        GetPoints().SetChartTypeOnPoints(type, axisIndex);
        ChartContext.ChartTypeInfo info = group.GetChartTypeInfo();
        // Entries in a direction the new type does not support are removed. A container left empty
        // is dropped so HasErrorBars turns false.
        if (errorBars != null)
        {
            if (!info.SupportsErrorBarDirection(ErrorBarDirection.X))
                errorBars.RemoveErrorBarsForDirection(ErrorBarDirection.X);
            if (!info.SupportsErrorBarDirection(ErrorBarDirection.Y))
                errorBars.RemoveErrorBarsForDirection(ErrorBarDirection.Y);
            if (!errorBars.HasErrorBarEntries())
                errorBars = null;
        }
        // Trendlines are all removed when the group's type info lacks HasLeaderLinesFlag.
        if (!info.HasLeaderLinesFlag())
            trendlines.ClearTrendlines(GetChartData().GetWorksheet());
    }

    /// <summary>
    /// The out values start at defaults (None, FixedValue, Cap, amount 1, null ranges). They stay
    /// that way when the series has no bars or none in the direction, because GetErrorBarParameters
    /// overwrites only what it finds.
    /// </summary>
    internal void GetErrorBars(ErrorBarDirection direction, out ErrorBarInclude include, out ErrorBarType type, out EndStyleCap endStyle, out double amount, out string plusValues, out string minusValues)
    {
        CheckWorksheet();
        include = ErrorBarInclude.None;
        type = ErrorBarType.FixedValue;
        endStyle = EndStyleCap.Cap;
        amount = 1d;
        plusValues = minusValues = null;
        // HasErrorBars means only that the container exists; the direction is resolved inside
        // GetErrorBarParameters.
        if (HasErrorBars)
            errorBars.GetErrorBarParameters(direction, ref include, ref type, ref endStyle, ref amount, ref plusValues, ref minusValues);
    }

    /// <summary>
    /// Creates the container on first use. Callers that may leave it without entries must null it
    /// again, as ErrorBar and ApplyChartType do.
    /// </summary>
    internal SeriesFormatting.FormatCache EnsureErrorBars()
    {
        if (errorBars == null)
            errorBars = new SeriesFormatting.FormatCache(this);
        return errorBars;
    }

    /// <summary>
    /// Gets or creates the entry for a position slot, using a record supplied by the caller. An
    /// existing entry is returned unchanged.
    /// </summary>
    internal SeriesFormatting GetErrorBarEntry(Position3 position, ChartRecord entryRecord)
    {
        return EnsureErrorBars().GetOrCreateEntry(position, entryRecord);
    }

    /// <summary>
    /// Releases entry records against the worksheet before forgetting the container. A series
    /// without error bars is left unchanged.
    /// </summary>
    private void RemoveErrorBars()
    {
        if (errorBars != null)
        {
            errorBars.ReleaseErrorBars(GetChartData().GetWorksheet());
            errorBars = null;
        }
    }

    /// <summary>
    /// Reads the children of a series XML element. GetSeriesFlags decides which children this kind
    /// of series accepts; a disallowed child is reported through ReportError, except smooth, which
    /// is simply not applied. extLst and unknown children are skipped.
    /// </summary>
    internal void CopyErrorBars(ElementReader reader, ChartBuilder2.BarGroupBuilder.SeriesBuilder builder, ChartContext group, SeriesChartGroup chartGroupType)
    {
        ErrorBarFlags flags = GetSeriesFlags(group, chartGroupType);
        // XY kinds take xVal and yVal, all others take cat and val. Both pairs fill the same
        // categories and values references, and the wrong pair for the kind is reported.
        bool isXY = (flags & ErrorBarFlags.XYValues) != 0;
        // The line width scale used when reading shape properties of the series and of its points;
        // see GetLineScale.
        double scale = GetLineScale(group, chartGroupType);
        reader.ReadChildren(new ReaderCallback(() =>
        {
            switch (reader.GetLocalName())
            {
                case "explosion":
                    if ((flags & ErrorBarFlags.Explosion) != 0)
                        GetSeriesData().GetExplosion().ReadXml(reader);
                    else
                        reader.ReportError();
                    break;
                // Unlike the other gated children, a disallowed smooth element is neither read nor
                // reported.
                case "smooth":
                    if ((flags & ErrorBarFlags.Smooth) != 0)
                        GetSeriesData().GetFlags3().ReadSmooth(reader);
                    break;
                case "bubbleSize":
                    if ((flags & ErrorBarFlags.BubbleSize) != 0)
                        GetSeriesDataRef().BubbleSizesRef().ReadNumericData(reader, Lock.Locked);
                    else
                        reader.ReportError();
                    break;
                // Shape properties are always accepted and read with the kind's line scale.
                case "spPr":
                    GetSeriesData().GetShapeFormat().ReadShapeProperties(reader, scale);
                    break;
                case "cat":
                    if (!isXY)
                        GetSeriesDataRef().CategoriesRef().ReadNumericData(reader, Lock.Unlocked);
                    else
                        reader.ReportError();
                    break;
                case "tx":
                    GetSeriesDataRef().NameRef().ReadNumericData(reader, Lock.Partial);
                    break;
                case "extLst":
                    reader.SkipElement();
                    break;
                // order moves this series to that slot of the collection list through
                // ReplaceSeries, padding with nulls as needed. Values outside 0 through 65534 are
                // reported.
                case "order":
                    {
                        int order = reader.ReadIntVal();
                        if (IsRecordIndex(order))
                            collection.ReplaceSeries(this, order);
                        else
                            reader.ReportError();
                        break;
                    }
                case "bubble3D":
                    if ((flags & ErrorBarFlags.Bubble3D) != 0)
                        GetSeriesData().GetFlags3().ReadBubble3D(reader);
                    else
                        reader.ReportError();
                    break;
                // idx sets the series index, but only when the record has no style yet;
                // GetOrCreateStyle returns an existing style unchanged.
                case "idx":
                    GetSeriesDataRef().GetOrCreateStyle(reader.ReadIntVal(), true);
                    break;
                case "val":
                    if (!isXY)
                        GetSeriesDataRef().ValuesRef().ReadNumericData(reader, Lock.Locked);
                    else
                        reader.ReportError();
                    break;
                case "invertIfNegative":
                    if ((flags & ErrorBarFlags.InvertIfNegative) != 0)
                        GetSeriesData().GetShapeFormat().ReadInvertIfNegative(reader);
                    else
                        reader.ReportError();
                    break;
                case "errBars":
                    if ((flags & ErrorBarFlags.ErrorBars) != 0)
                        EnsureErrorBars().LoadErrorBarXml(reader, group, chartGroupType);
                    else
                        reader.ReportError();
                    break;
                case "marker":
                    if ((flags & ErrorBarFlags.Marker) != 0)
                        GetSeriesData().GetMarker().BindReader(reader);
                    else
                        reader.ReportError();
                    break;
                // The shape read into the series style is also handed to the builder.
                case "shape":
                    if ((flags & ErrorBarFlags.Shape) != 0)
                    {
                        BarShape shape = GetSeriesData().GetBarShape().ReadShape(reader);
                        builder.Shape(shape);
                    }
                    else
                    {
                        reader.ReportError();
                    }
                    break;
                case "pictureOptions":
                    if ((flags & ErrorBarFlags.PictureOptions) != 0)
                        GetSeriesData().GetShapeFormat().ReadChildElements(reader);
                    else
                        reader.ReportError();
                    break;
                // Data labels are read with a point formatter from the builder, which collects the
                // points whose labels are found.
                case "dLbls":
                    if ((flags & ErrorBarFlags.DataLabels) != 0)
                    {
                        ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.PointFormatter formatter = builder.CreatePointFormatter();
                        GetPoints().LoadDataLabelsFromXml(reader, formatter, group);
                    }
                    else
                    {
                        reader.ReportError();
                    }
                    break;
                // Each trendline element adds a new linear trendline, and the element's children
                // then overwrite its type and settings.
                case "trendline":
                    if ((flags & ErrorBarFlags.Trendlines) != 0)
                        trendlines.AddDefaultTrendline().LoadTrendlineSpPr(reader);
                    else
                        reader.ReportError();
                    break;
                case "xVal":
                    if (isXY)
                        GetSeriesDataRef().CategoriesRef().ReadNumericData(reader, Lock.Unlocked);
                    else
                        reader.ReportError();
                    break;
                // dPt creates a new point and reads it. The point's own idx child then moves it
                // into its slot through SetPointAtIndex.
                case "dPt":
                    if ((flags & ErrorBarFlags.DataPoints) != 0)
                        GetPoints().CreatePoint().ReadXml(reader, flags, scale);
                    else
                        reader.ReportError();
                    break;
                case "yVal":
                    if (isXY)
                        GetSeriesDataRef().ValuesRef().ReadNumericData(reader, Lock.Locked);
                    else
                        reader.ReportError();
                    break;
                default:
                    reader.SkipElement();
                    break;
            }
        }));
    }

    /// <summary>
    /// Writes one ser element, with children in the order below. The flags from GetSeriesFlags gate
    /// the optional children the same way they gate reading in CopyErrorBars.
    /// </summary>
    internal void WriteSeriesXml(ElementWriter2 writer, ChartContext group, SeriesChartGroup chartGroupType)
    {
        SeriesStyle style = GetSeriesData();
        SeriesStyle groupStyle = group.GetSeriesStyle();
        ChartFormat format = style.GetShapeFormat();
        ErrorBarFlags flags = GetSeriesFlags(group, chartGroupType);
        double scale = GetLineScale(group, chartGroupType);
        // defaultScale is true for kinds using the 0.75 scale. It is passed to shape writers, and
        // DataPoint.WriteXml also compares fills only in that case.
        bool defaultScale = scale == 0.75;
        // References are refreshed first so cached values written below are current.
        GetSeriesDataRef().RefreshReferences();
        writer.WriteStartNsElement("c", "ser");
        writer.WriteNsIntValue3("c", "idx", style.GetSeriesIndex());
        // idx is the style's series index while order is the list position. The two can differ,
        // for example after a series is deleted or moved.
        writer.WriteNsIntValue3("c", "order", GetPositionIndex());
        GetSeriesDataRef().NameRef().WriteData(writer, Lock.Partial, "tx");
        // Shape properties are always written, with the kind's scale.
        format.WriteShapeProperties(writer, defaultScale, true, scale);
        if ((flags & ErrorBarFlags.InvertIfNegative) != 0)
            format.WriteInvertIfNegative(writer);
        if ((flags & ErrorBarFlags.PictureOptions) != 0)
            format.WriteNoOp(writer);
        if ((flags & ErrorBarFlags.Marker) != 0)
            style.GetMarker().WriteMarker(writer, false);
        if ((flags & ErrorBarFlags.Explosion) != 0)
            style.GetExplosion().WriteXml(writer, false);
        if ((flags & ErrorBarFlags.DataPoints) != 0)
            GetPoints().WriteDataPointsXml(writer, flags, defaultScale, scale);
        if ((flags & ErrorBarFlags.DataLabels) != 0)
            GetPoints().WriteDataLabelsXml(writer);
        if ((flags & ErrorBarFlags.Trendlines) != 0)
            trendlines.WriteTrendlinesXml(writer);
        // Error bars need both the flag and an existing container.
        if ((flags & ErrorBarFlags.ErrorBars) != 0 && errorBars != null)
            errorBars.WriteErrorBarsXml(writer, group);
        // XY kinds write the category and value references under xVal and yVal; others write them
        // under cat and val.
        if ((flags & ErrorBarFlags.XYValues) != 0)
        {
            GetSeriesDataRef().CategoriesRef().WriteData(writer, Lock.Unlocked, "xVal");
            GetSeriesDataRef().ValuesRef().WriteData(writer, Lock.Locked, "yVal");
        }
        else
        {
            GetSeriesDataRef().CategoriesRef().WriteData(writer, Lock.Unlocked, "cat");
            GetSeriesDataRef().ValuesRef().WriteData(writer, Lock.Locked, "val");
        }
        if ((flags & ErrorBarFlags.BubbleSize) != 0)
            GetSeriesDataRef().BubbleSizesRef().WriteData(writer, Lock.Locked, "bubbleSize");
        if ((flags & ErrorBarFlags.Bubble3D) != 0)
            style.GetFlags3().WriteBubble3D(writer);
        // The bar shape is written only where it differs from the group's shape.
        if ((flags & ErrorBarFlags.Shape) != 0 && groupStyle.GetBarShape().GetShape() != style.GetBarShape().GetShape())
            style.GetBarShape().WriteShape(writer);
        if ((flags & ErrorBarFlags.Smooth) != 0)
            GetSeriesData().GetFlags3().WriteSmooth(writer);
        writer.CloseElement();
    }

    /// <summary>
    /// Builds the set of children a series of this kind may have. Every kind starts with Bubble3D.
    /// Area, bar and line get ErrorBars only in 2-D charts, and Trendlines only when also not
    /// stacked; 3-D bars get Shape instead. Example: a stacked 2-D Bar group yields Bubble3D,
    /// DataLabels, DataPoints, InvertIfNegative, PictureOptions and ErrorBars, but not Trendlines.
    /// </summary>
    internal ErrorBarFlags GetSeriesFlags(ChartContext group, SeriesChartGroup chartGroupType)
    {
        // The starting flag is kept for every kind, including Surface, which adds nothing more.
        ErrorBarFlags flags = ErrorBarFlags.Bubble3D;
        bool threeDimensional = GetChartData().Is3D();
        bool stacked = group.IsStackedAny();
        switch (chartGroupType)
        {
            case SeriesChartGroup.Area:
                flags |= ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints | ErrorBarFlags.PictureOptions;
                if (!threeDimensional)
                {
                    flags |= ErrorBarFlags.ErrorBars;
                    if (!stacked)
                        flags |= ErrorBarFlags.Trendlines;
                }
                break;
            case SeriesChartGroup.Bar:
                flags |= ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints | ErrorBarFlags.InvertIfNegative | ErrorBarFlags.PictureOptions;
                if (threeDimensional)
                {
                    flags |= ErrorBarFlags.Shape;
                }
                else
                {
                    flags |= ErrorBarFlags.ErrorBars;
                    if (!stacked)
                        flags |= ErrorBarFlags.Trendlines;
                }
                break;
            case SeriesChartGroup.Bubble:
                flags |= ErrorBarFlags.BubbleSize | ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints | ErrorBarFlags.ErrorBars | ErrorBarFlags.InvertIfNegative | ErrorBarFlags.Trendlines | ErrorBarFlags.XYValues;
                break;
            case SeriesChartGroup.Line:
                flags |= ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints | ErrorBarFlags.Marker | ErrorBarFlags.Smooth;
                if (!threeDimensional)
                {
                    flags |= ErrorBarFlags.ErrorBars;
                    if (!stacked)
                        flags |= ErrorBarFlags.Trendlines;
                }
                break;
            case SeriesChartGroup.Pie:
                flags |= ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints | ErrorBarFlags.Explosion;
                break;
            case SeriesChartGroup.Radar:
                flags |= ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints;
                // Filled radar series have no markers or smoothing; unfilled ones get both.
                if (!group.IsFilled())
                    flags |= ErrorBarFlags.Marker | ErrorBarFlags.Smooth;
                break;
            case SeriesChartGroup.Scatter:
                flags |= ErrorBarFlags.DataLabels | ErrorBarFlags.DataPoints | ErrorBarFlags.ErrorBars | ErrorBarFlags.Marker | ErrorBarFlags.Smooth | ErrorBarFlags.Trendlines | ErrorBarFlags.XYValues;
                break;
            case SeriesChartGroup.Surface:
                break;
        }
        return flags;
    }

    /// <summary>
    /// 0.75 unless the series is drawn as lines: 2.25 for 2-D line, unfilled radar and scatter.
    /// Example: a 3-D line chart keeps 0.75, so WriteSeriesXml treats it as the default scale.
    /// </summary>
    private float GetLineScale(ChartContext group, SeriesChartGroup chartGroupType)
    {
        float scale = 0.75f;
        switch (chartGroupType)
        {
            case SeriesChartGroup.Line:
                if (!GetChartData().Is3D())
                    scale = 2.25f;
                break;
            case SeriesChartGroup.Radar:
                if (!group.IsFilled())
                    scale = 2.25f;
                break;
            case SeriesChartGroup.Scatter:
                scale = 2.25f;
                break;
        }
        return scale;
    }

    /// <summary>
    /// Changes the type of this series, or of the whole chart, in three cases tried in order.
    /// </summary>
    internal void ChangeChartType(ChartType type, bool allowChartWide)
    {
        CheckWorksheet();
        ChartPositionHelper.ValidateChartType(type, true);
        // With one group and one series, changing the series is the same as changing the chart, so
        // the chart type is set directly.
        if (GetChartData().HasSingleChartGroup() && GetChartData().HasSingleSeries())
        {
            GetChartData().ChartType = type;
            return;
        }
        // A stackable target kind moves only this series into a group of that type on its current
        // axis group.
        if (ChartPositionHelper.IsStackableKind(ChartPositionHelper.GetChartTypeKind(type)))
        {
            GetSeriesGroupCollection().AssignSeriesToGroup(this, type, GetAxisIndex(), true);
            MarkDirty(CellEventKind.Series, EffectFlags.AllEffect);
            return;
        }
        // Other kinds can only apply to the whole chart. The public ChartType setter allows that;
        // other callers passing false get an exception instead.
        if (allowChartWide)
        {
            GetChartData().ChartType = type;
            return;
        }
        ChartPositionHelper.ThrowInvalidChartType();
    }

    /// <summary>
    /// Sets all four references from ranges. No worksheet check or dirty mark is done here.
    /// </summary>
    internal void SetRangesFromRanges(IRange name, IRange categories, IRange values, IRange bubbleSizes)
    {
        record.NameRef().SetValue(name, true);
        record.CategoriesRef().SetValue(categories, true);
        record.ValuesRef().SetValue(values, true);
        record.BubbleSizesRef().SetValue(bubbleSizes, true);
    }

    /// <summary>
    /// Sets the shape on the series style and on each point that has its own style. The group-level
    /// path is in the BarShape setter.
    /// </summary>
    internal void SetBarShape(BarShape shape)
    {
        GetSeriesData().GetBarShape().SetShape(shape);
        GetPoints().SetBarShape(shape);
    }

    /// <summary>
    /// The precondition of most public members: RequireWorksheet on the chart.
    /// </summary>
    private void CheckWorksheet()
    {
        GetChartData().RequireWorksheet();
    }

    /// <summary>
    /// Accepts 0 through 65534. 65535 is excluded because code here uses it to mean the series
    /// level rather than a point.
    /// </summary>
    private static bool IsRecordIndex(int index)
    {
        return index >= 0 && index < 65535;
    }

    /// <summary>
    /// All dirty marks from series members go to the chart.
    /// </summary>
    private void MarkDirty(CellEventKind kind, EffectFlags flags)
    {
        GetChartData().MarkDirty(kind, flags);
    }

    Month2 IResourceLookup.GetLayoutKind()
    {
        return GetSeriesGroup().GetSubtype();
    }

    ChartContext IResourceLookup.GetChartGroup()
    {
        return GetSeriesGroup();
    }

    /// <summary>
    /// The index is ignored, because a series has one name for all legend entries.
    /// </summary>
    string IResourceLookup.GetName(int index)
    {
        return Name;
    }

    /// <summary>
    /// Reference options for a series come from its group.
    /// </summary>
    void IResourceLookup.GetAxisOptions(Source source, out Permissions permissions, out Density density)
    {
        GetSeriesGroup().GetAxisOptions(source, out permissions, out density);
    }

    bool IResourceLookup.IsSeries()
    {
        return true;
    }

    /// <summary>
    /// Every source is allowed except Clipboard (the bubble sizes reference), which is allowed only
    /// in a bubble group.
    /// </summary>
    bool IResourceLookup.IsSourceAllowed(Source source)
    {
        return source != Source.Clipboard || GetSeriesGroup().IsBubble();
    }

    /// <summary>
    /// Links the series record block to its chart group by writing the group's list position after
    /// the block's other records.
    /// </summary>
    void IResourceLookup.WriteLink(BiffRecordWriter writer)
    {
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SerToCrt);
        writer.WriteUInt16(axisGroupIndex);
        writer.FinishRecord();
    }

    /// <summary>
    /// A new series starts with no error bars and an empty trendline collection.
    /// </summary>
    internal ChartRecords(SeriesCollection collection, ChartRecord record)
    {
        this.collection = collection;
        this.record = record;
        // The record is given its owner before anything else uses it, because its host callbacks
        // for names, layouts and allowed sources go through that owner.
        this.record.SetOwner(this);
        trendlines = new ITrendlineLimits.TrendlineCollection(this);
    }

    /// <summary>
    /// Ordered list of the chart's series; list order is the series order written to files. Slots
    /// can be null after ReplaceSeries pads the list, until RemoveNullSeries drops them.
    /// </summary>
    internal class SeriesCollection : ISeriesCollection
    {
        private ChartAdapter chart;
        /// <summary>
        /// Nulled by ClearSeries, after which the collection cannot be used.
        /// </summary>
        private List<ChartRecords> seriesList;

        public int Count
        {
            get
            {
                return seriesList.Count;
            }
        }

        /// <summary>
        /// Public index access does no worksheet check and uses List bounds checking.
        /// </summary>
        ISeries ISeriesCollection.this[int index]
        {
            get
            {
                return seriesList[index];
            }
        }

        /// <summary>
        /// Adds a series to the first group with placeholder data.
        /// </summary>
        ISeries ISeriesCollection.Add()
        {
            CheckWorksheet();
            ChartPositionHelper.ValidateSeriesCount(Count);
            // New series go to group 0. AddSeriesInternal builds the record and style and marks
            // the groups changed.
            ChartRecords series = AddSeriesInternal(null, 0);
            ChartRecord seriesRecord = series.GetSeriesDataRef();
            // A new series starts with the single value 1 and empty literal categories.
            seriesRecord.ValuesRef().SetNumber(1d);
            seriesRecord.CategoriesRef().ClearToEmptyLiteral();
            MarkDirty(CellEventKind.Series, EffectFlags.Blur | EffectFlags.Emboss);
            return series;
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift indices still to be visited.
        /// </summary>
        internal void RemoveNullSeries()
        {
            for (int i = seriesList.Count - 1; i >= 0; i--)
            {
                if (seriesList[i] == null)
                    seriesList.RemoveAt(i);
            }
        }

        internal List<ChartRecords> SeriesList()
        {
            return seriesList;
        }

        /// <summary>
        /// Each of these loops forwards one call to every series in list order; they expect no null
        /// slots.
        /// </summary>
        internal void ApplyFormat(CellFormat format)
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].CopySeriesData(format);
        }

        internal void LoadLayouts()
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].ResetSeriesData();
        }

        internal void LoadEndings()
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].SetChartTypeInternal();
        }

        /// <summary>
        /// Detaches every series, then drops the list and the chart, after which the collection is
        /// unusable.
        /// </summary>
        internal void ClearSeries(Worksheet2 sheet)
        {
            DetachAll(sheet);
            seriesList = null;
            chart = null;
        }

        /// <summary>
        /// Removes one series and refreshes the chart groups.
        /// </summary>
        internal void RemoveSeries(ChartRecords series)
        {
            // The series is detached while it still has its record. It is then removed, and all
            // groups are flagged and refreshed.
            series.DetachChartData(chart.GetWorksheet());
            seriesList.Remove(series);
            ChartContext.ChartGroupCollection groups = chart.GetChartGroups();
            // All groups are flagged as changed, because removing a series can affect any of them.
            groups.ApplyChangeFlagsToGroups(ShadowFlags.AllShadow);
            groups.RefreshGroups(false);
        }

        internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].ApplyStyleSheet(visitor);
        }

        internal void ReleaseEventHandlers()
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].ReleaseEventHandlers();
        }

        internal void ApplyDataLabels()
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].WriteSeriesData();
        }

        /// <summary>
        /// Rebuilds the list with new series on this chart, each copying its source in order. The
        /// source list is only read.
        /// </summary>
        internal void CopyFrom(SeriesCollection source, FormulaNodes.ChartEventArgs args)
        {
            seriesList.Clear();
            List<ChartRecords> sourceList = source.seriesList;
            int count = sourceList.Count;
            seriesList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                ChartRecords sourceSeries = sourceList[i];
                ChartRecords series = CreateSeries();
                series.CopyFrom(sourceSeries, args);
                seriesList.Add(series);
            }
        }

        /// <summary>
        /// Builds a series that is not added to the list, with reset references and empty
        /// categories, pointed at the given group position.
        /// </summary>
        internal ChartRecords CreateClone(int index)
        {
            ChartRecords series = CreateSeries();
            // true clears the categories to an empty literal after the four references are reset.
            series.GetSeriesDataRef().ResetReferences(true);
            series.SetSeriesIndex(index);
            return series;
        }

        /// <summary>
        /// Detaches and removes all series but keeps the chart, so new series can be added
        /// afterwards.
        /// </summary>
        internal void Reset()
        {
            DetachAll(chart.GetWorksheet());
        }

        /// <summary>
        /// The smallest series index that no series uses, checking each candidate from 0 against
        /// all series, so the cost is quadratic. Indices {0, 1, 3} give 2; indices {0, 1, 2} give
        /// 3, the count.
        /// </summary>
        internal int FindLowestGap()
        {
            int count = seriesList.Count;
            for (int candidate = 0; candidate < count; candidate++)
            {
                bool used = false;
                for (int i = 0; i < count; i++)
                {
                    if (seriesList[i].GetSeriesData().GetSeriesIndex() == candidate)
                    {
                        used = true;
                        break;
                    }
                }
                if (!used)
                    return candidate;
            }
            return count;
        }

        /// <summary>
        /// One past the highest series index, but at least the count. Three series with indices {0,
        /// 5, 1} give 6; indices {0, 1, 2} give 3.
        /// </summary>
        internal int NextSeriesIndex()
        {
            int count = Count;
            int next = count;
            for (int i = 0; i < count; i++)
            {
                SeriesStyle style = seriesList[i].GetSeriesData();
                if (style.GetSeriesIndex() + 1 > next)
                    next = style.GetSeriesIndex() + 1;
            }
            return next;
        }

        /// <summary>
        /// Appends new series in the last chart group until the requested position exists. With 2
        /// series, asking for index 4 adds 3 series.
        /// </summary>
        internal ChartRecords GetOrAddSeries(int index)
        {
            while (Count < index + 1)
                AddSeriesInternal(null, chart.GetChartGroups().Count - 1);
            return seriesList[index];
        }

        /// <summary>
        /// Adds a series for an existing record, or builds a new record when none is given. The
        /// series is always appended at the end of the list.
        /// </summary>
        internal ChartRecords AddSeriesInternal(ChartRecord seriesRecord, int groupIndex)
        {
            bool created = false;
            ChartContext.ChartGroupCollection groups = chart.GetChartGroups();
            // Without a record, a new one is built together with its style.
            if (seriesRecord == null)
            {
                seriesRecord = new ChartRecord(chart);
                ChartContext group = groups.GetOrCreateGroupAt(groupIndex);
                ChartFamily family = group.GetSeriesKind();
                // Surface and stock groups copy the group's series style, using the current count
                // as index. Other families take the lowest free index and apply the group's chart
                // type.
                if (family == ChartFamily.Surface || family == ChartFamily.Stock)
                    seriesRecord.GetOrCreateStyleFrom(Count, group.GetSeriesStyle());
                else
                    seriesRecord.GetOrCreateStyle(FindLowestGap(), true).ApplyChartType(group.GetChartType(), group.GetAxisGroupIndex());
                // References are reset and categories cleared to an empty literal.
                seriesRecord.ResetReferences(true);
                created = true;
            }
            ChartRecords series = new ChartRecords(this, seriesRecord);
            // Records the group position, which is not the style's series index.
            series.SetSeriesIndex(groupIndex);
            seriesList.Add(series);
            // Only a newly built record marks the groups changed and sets chart dirty flags; a
            // supplied record does not.
            if (created)
            {
                groups.ApplyChangeFlagsToGroups(ShadowFlags.AllShadow);
                chart.SetDirtyFlags(EffectFlags.Reflect | EffectFlags.Bevel);
            }
            return series;
        }

        /// <summary>
        /// Pads the list with nulls up to index and writes the series into that slot, replacing
        /// whatever was there.
        /// </summary>
        internal void ReplaceSeries(ChartRecords series, int index)
        {
            EnsureSize(index + 1);
            seriesList[index] = series;
        }

        /// <summary>
        /// Grows through GetOrAddSeries, then removes from the tail. Each RemoveSeries shortens the
        /// list, so seriesList[count] is always the next extra series; resizing 5 series to 3
        /// removes those at positions 3 and 4.
        /// </summary>
        internal void ResizeSeries(int count)
        {
            while (Count < count)
                GetOrAddSeries(Count);
            while (count < Count)
                RemoveSeries(seriesList[count]);
        }

        /// <summary>
        /// Record indices run through three passes: all series first, then all trendlines, then all
        /// error bar entries. Two series, where the first has one trendline and the second has Y
        /// plus and minus bars, give series 0 and 1, trendline 2, and error bars 3 and 4.
        /// </summary>
        internal void WriteSeriesValues(BiffRecordWriter writer)
        {
            int index = 0;
            int count = seriesList.Count;
            for (int i = 0; i < count; i++)
                seriesList[i].record.WriteRecords(writer, index++);
            for (int i = 0; i < count; i++)
                index = seriesList[i].trendlines.WriteTrendlineIndices(writer, index);
            for (int i = 0; i < count; i++)
            {
                ChartRecords series = seriesList[i];
                if (series.errorBars != null)
                    index = series.errorBars.WriteErrorBarIndices(writer, index);
            }
        }

        /// <summary>
        /// Label records use the same numbering for series and then trendlines. Error bars write no
        /// label records here, so these indices match the first two passes of WriteSeriesValues.
        /// </summary>
        internal void WriteSeriesNames(BiffRecordWriter writer)
        {
            int index = 0;
            int count = seriesList.Count;
            for (int i = 0; i < count; i++)
                seriesList[i].GetPoints().WriteDataLabelsPointValues(writer, index++);
            for (int i = 0; i < count; i++)
                index = seriesList[i].trendlines.WriteTrendlineLayout(writer, index);
        }

        /// <summary>
        /// Grows the list with null slots up to size; a list that is already large enough is left
        /// alone.
        /// </summary>
        private void EnsureSize(int size)
        {
            if (seriesList.Count < size)
            {
                seriesList.Capacity = size;
                while (seriesList.Count < size)
                    seriesList.Add(null);
            }
        }

        private void CheckWorksheet()
        {
            chart.RequireWorksheet();
        }

        private ChartRecords CreateSeries()
        {
            ChartRecord seriesRecord = new ChartRecord(chart);
            return new ChartRecords(this, seriesRecord);
        }

        private void MarkDirty(CellEventKind kind, EffectFlags flags)
        {
            chart.MarkDirty(kind, flags);
        }

        /// <summary>
        /// Detaches each series against the sheet, then empties the list.
        /// </summary>
        private void DetachAll(Worksheet2 sheet)
        {
            for (int count = seriesList.Count, i = 0; i < count; i++)
                seriesList[i].DetachChartData(sheet);
            seriesList.Clear();
        }

        /// <summary>
        /// Starts with an empty series list.
        /// </summary>
        internal SeriesCollection(ChartAdapter chart)
        {
            this.chart = chart;
            seriesList = new List<ChartRecords>();
        }
    }

    /// <summary>
    /// The data holder shared by series, error bars and trendlines: four references keyed by
    /// Source, a style and a point collection. The owner, set through SetOwner by ChartRecords,
    /// SeriesFormatting or ITrendlineLimits, decides names, allowed sources and the binary link
    /// record.
    /// </summary>
    internal class ChartRecord : SeriesStyle.ISeriesHost, ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource, ChartSeriesReference.ISeriesHost
    {
        /// <summary>
        /// Must be set before the record is used. Names, reference options and WriteLink all call
        /// it without a check.
        /// </summary>
        private IResourceLookup owner;
        private ChartAdapter chart;
        private DataPoint.DataPointCollection points;
        private ChartSeriesReference nameRef;
        private ChartSeriesReference valuesRef;
        private ChartSeriesReference categoriesRef;
        private ChartSeriesReference bubbleSizesRef;
        private SeriesStyle style;
        /// <summary>
        /// True from the style's creation until ApplyDefaultStyle has run once.
        /// </summary>
        private bool styleIsNew;

        SeriesStyle ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource.GetLegendItem(int index)
        {
            return GetStyle();
        }

        /// <summary>
        /// Legend names come from the owner, so error bars and trendlines answer differently than
        /// series.
        /// </summary>
        string ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource.GetEntryName(int index)
        {
            return owner.GetName(index);
        }

        /// <summary>
        /// Returns the series-level legend entry of the points, whatever index is asked.
        /// </summary>
        ChartLegend.LegendEntry ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource.GetEntryInfo(int index)
        {
            return GetPoints().GetErrorBarsOfPoints();
        }

        Month2 SeriesStyle.ISeriesHost.UseLegacyLayout()
        {
            return GetLayoutKind();
        }

        ChartAdapter SeriesStyle.ISeriesHost.IsLayoutLoaded()
        {
            return chart;
        }

        /// <summary>
        /// A series-level style reports no varying count.
        /// </summary>
        bool SeriesStyle.ISeriesHost.TryGetIndex(out int index)
        {
            index = 0;
            return false;
        }

        /// <summary>
        /// A change to the series style drops the points' temporary style so it is copied again
        /// from the new values.
        /// </summary>
        void SeriesStyle.ISeriesHost.ForwardChange(MarkerStyle2 style)
        {
            GetPoints().UpdateLabelsFlag();
        }

        ChartAdapter ChartSeriesReference.ISeriesHost.UseLegacyLayout()
        {
            return chart;
        }

        string ChartSeriesReference.ISeriesHost.IsLayoutLoaded()
        {
            return null;
        }

        void ChartSeriesReference.ISeriesHost.SetLinkedText(string name)
        {
        }

        /// <summary>
        /// Looks up the reference by Source through GetReference.
        /// </summary>
        ChartSeriesReference ChartSeriesReference.ISeriesHost.GetSeries(Source source)
        {
            return GetReference(source);
        }

        /// <summary>
        /// Reference options and allowed sources are decided by the owner.
        /// </summary>
        void ChartSeriesReference.ISeriesHost.GetPlotOptions(Source source, out Permissions permissions, out Density density)
        {
            owner.GetAxisOptions(source, out permissions, out density);
        }

        /// <summary>
        /// Reports the owner's IsSourceAllowed for the given source.
        /// </summary>
        bool ChartSeriesReference.ISeriesHost.UsesDefaultValues(Source source)
        {
            return owner.IsSourceAllowed(source);
        }

        bool ChartSeriesReference.ISeriesHost.HasLinkedText(Source source)
        {
            return false;
        }

        private Month2 GetLayoutKind()
        {
            return owner.GetLayoutKind();
        }

        internal ChartContext GetChartGroup()
        {
            return owner.GetChartGroup();
        }

        internal ChartAdapter GetChart()
        {
            return chart;
        }

        internal ChartSeriesReference BubbleSizesRef()
        {
            return bubbleSizesRef;
        }

        internal ChartSeriesReference CategoriesRef()
        {
            return categoriesRef;
        }

        internal SeriesStyle GetStyle()
        {
            return style;
        }

        internal ChartSeriesReference NameRef()
        {
            return nameRef;
        }

        /// <summary>
        /// Refreshes the cached name before handing it out; NameRef returns it without a refresh.
        /// </summary>
        internal ChartSeriesReference GetRefreshedNameRef()
        {
            nameRef.RefreshSeriesCache();
            return nameRef;
        }

        internal ChartSeriesReference ValuesRef()
        {
            return valuesRef;
        }

        /// <summary>
        /// Refreshes cached values first. Point counts and linked number formats read through this.
        /// </summary>
        internal ChartSeriesReference GetRefreshedValuesRef()
        {
            valuesRef.RefreshSeriesCache();
            return valuesRef;
        }

        internal IResourceLookup GetOwner()
        {
            return owner;
        }

        internal void SetOwner(IResourceLookup owner)
        {
            this.owner = owner;
        }

        internal DataPoint.DataPointCollection GetPoints()
        {
            return points;
        }

        internal bool IsStyleNew()
        {
            return styleIsNew;
        }

        internal void SetStyleNew(bool value)
        {
            styleIsNew = value;
        }

        /// <summary>
        /// Clears each reference's range state for the sheet and releases the points before nulling
        /// everything. Error bars and trendlines reach this through their own Detach.
        /// </summary>
        internal void Detach(Worksheet2 sheet)
        {
            nameRef.ClearRangeState(sheet);
            valuesRef.ClearRangeState(sheet);
            categoriesRef.ClearRangeState(sheet);
            bubbleSizesRef.ClearRangeState(sheet);
            points.ReleasePoints(sheet);
            nameRef = null;
            valuesRef = null;
            categoriesRef = null;
            bubbleSizesRef = null;
            style = null;
            points = null;
            chart = null;
        }

        /// <summary>
        /// Visits the name, values, category and bubble-size references, then the points.
        /// </summary>
        internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
        {
            nameRef.Render(visitor);
            valuesRef.Render(visitor);
            categoriesRef.Render(visitor);
            bubbleSizesRef.Render(visitor);
            points.ApplyStyleSheet(visitor);
        }

        /// <summary>
        /// Resets the point index on the references and the styles of points and labels.
        /// </summary>
        internal void ReleaseEventHandlers()
        {
            valuesRef.ResetPointIndex();
            bubbleSizesRef.ResetPointIndex();
            categoriesRef.ResetPointIndex();
            nameRef.ResetPointIndex();
            points.ResetStyles();
        }

        internal void ApplyFormat(CellFormat format)
        {
            points.ClearPointsColors(format);
        }

        internal void ClearFormats()
        {
            points.SetPointsDefault();
        }

        internal void ClearLegendFormats()
        {
            points.ResetPointsFlags();
        }

        /// <summary>
        /// Defaults are copied into the style only the first time after creation; with null
        /// defaults the flag is just cleared. Pending label state is applied on every call.
        /// </summary>
        internal void ApplyDefaultStyle(SeriesStyle defaults)
        {
            if (styleIsNew)
            {
                if (defaults != null)
                    style.CopyFrom(defaults);
                styleIsNew = false;
            }
            points.ApplyPendingLabels();
        }

        /// <summary>
        /// Creates the style as a copy of source only when none exists; an existing style is
        /// returned untouched.
        /// </summary>
        internal SeriesStyle GetOrCreateStyleFrom(int seriesIndex, SeriesStyle source)
        {
            if (style == null)
            {
                style = GetOrCreateStyle(seriesIndex, false);
                style.CopyFrom(source);
            }
            return style;
        }

        /// <summary>
        /// Creates the series-level style (point index 65535) once; later calls ignore both
        /// arguments. reset applies defaults, and styleIsNew marks the style for ApplyDefaultStyle.
        /// </summary>
        internal SeriesStyle GetOrCreateStyle(int seriesIndex, bool reset)
        {
            if (style == null)
            {
                style = new SeriesStyle(this, seriesIndex, 65535);
                if (reset)
                    style.ResetToDefaults();
                styleIsNew = true;
            }
            return style;
        }

        /// <summary>
        /// A point index of 65535 means the series style. Any other index creates the point if
        /// needed and gives it its own style.
        /// </summary>
        internal SeriesStyle GetOrCreatePointStyle(int seriesIndex, int pointIndex, bool reset)
        {
            if (pointIndex == 65535)
                return GetOrCreateStyle(seriesIndex, reset);
            return points.GetOrCreatePoint(pointIndex).GetOrCreateStyle(seriesIndex, pointIndex, reset);
        }

        /// <summary>
        /// A fixed mapping from Source to reference: User to name, File to values, Web to
        /// categories, Clipboard to bubble sizes. The constructor creates them with the same
        /// sources; other values give null.
        /// </summary>
        internal ChartSeriesReference GetReference(Source source)
        {
            switch (source)
            {
                case Source.User:
                    return nameRef;
                case Source.File:
                    return valuesRef;
                case Source.Web:
                    return categoriesRef;
                case Source.Clipboard:
                    return bubbleSizesRef;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Refreshes the cached data of all four references.
        /// </summary>
        internal void RefreshReferences()
        {
            valuesRef.RefreshSeriesCache();
            bubbleSizesRef.RefreshSeriesCache();
            categoriesRef.RefreshSeriesCache();
            nameRef.RefreshSeriesCache();
        }

        internal void ResetReferenceCounters()
        {
            bubbleSizesRef.ResetCounters();
            categoriesRef.ResetCounters();
            valuesRef.ResetCounters();
            nameRef.ResetCounters();
        }

        /// <summary>
        /// Copies the references, style and points from another record using args, and keeps the
        /// source's new-style flag.
        /// </summary>
        internal void CopyFrom(ChartRecord source, FormulaNodes.ChartEventArgs args)
        {
            bubbleSizesRef.CopyFrom(source.bubbleSizesRef, args);
            categoriesRef.CopyFrom(source.categoriesRef, args);
            nameRef.CopyFrom(source.nameRef, args);
            valuesRef.CopyFrom(source.valuesRef, args);
            // With a source style, this record gets a style of the same series index, which then
            // takes the source's values; without one, the style is cleared.
            SeriesStyle sourceStyle = source.style;
            if (sourceStyle != null)
                GetOrCreateStyle(sourceStyle.GetSeriesIndex(), false).CopyFrom(sourceStyle);
            else
                style = null;
            points.CopyFrom(source.points, args);
            styleIsNew = source.styleIsNew;
        }

        /// <summary>
        /// clearCategories additionally sets the categories to an empty literal after the reset.
        /// </summary>
        internal void ResetReferences(bool clearCategories)
        {
            nameRef.ResetAll();
            valuesRef.ResetAll();
            categoriesRef.ResetAll();
            bubbleSizesRef.ResetAll();
            if (clearCategories)
                categoriesRef.ClearToEmptyLiteral();
        }

        /// <summary>
        /// A type change only resets the reference counters; the type argument itself is not used
        /// here.
        /// </summary>
        internal void OnChartTypeChanged(ChartType type)
        {
            ResetReferenceCounters();
        }

        /// <summary>
        /// Reads six 16-bit fields in the order WriteRecords writes them: categories mode, values
        /// mode, categories count, values count, bubble-size mode and bubble-size count. The name
        /// reference takes no mode from this record.
        /// </summary>
        internal void ReadReferenceModes(BiffRecordWriter reader)
        {
            Anchor categoriesMode = (Anchor)reader.ReadUInt16();
            Anchor valuesMode = (Anchor)reader.ReadUInt16();
            int categoriesCount = reader.ReadUInt16();
            int valuesCount = reader.ReadUInt16();
            Anchor bubbleSizesMode = (Anchor)reader.ReadUInt16();
            int bubbleSizesCount = reader.ReadUInt16();
            categoriesRef.SetDataMode(categoriesMode, categoriesCount);
            valuesRef.SetDataMode(valuesMode, valuesCount);
            bubbleSizesRef.SetDataMode(bubbleSizesMode, bubbleSizesCount);
        }

        /// <summary>
        /// Emits one complete block for this record. seriesIndex is the running index supplied by
        /// the collection.
        /// </summary>
        internal void WriteRecords(BiffRecordWriter writer, int seriesIndex)
        {
            // References are refreshed first so the modes and rounded counts written next are
            // current.
            RefreshReferences();
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Series);
            writer.WriteUInt16((int)categoriesRef.DataMode());
            writer.WriteUInt16((int)valuesRef.DataMode());
            writer.WriteUInt16(categoriesRef.RoundedPointCount());
            writer.WriteUInt16(valuesRef.RoundedPointCount());
            writer.WriteUInt16((int)bubbleSizesRef.DataMode());
            writer.WriteUInt16(bubbleSizesRef.RoundedPointCount());
            writer.FinishRecord();
            // After the header come the four references in the order name, values, categories,
            // bubble sizes.
            writer.WriteWindow2();
            nameRef.WriteBinary(writer);
            valuesRef.WriteBinary(writer);
            categoriesRef.WriteBinary(writer);
            bubbleSizesRef.WriteBinary(writer);
            points.WritePointValues(writer, seriesIndex);
            // The owner's link record ties the block to a chart group or to a parent series.
            owner.WriteLink(writer);
            points.WriteSeriesLayouts(writer);
            writer.WriteEndOfBlock();
        }

        /// <summary>
        /// All four references and the point collection exist from construction; the style is
        /// created later.
        /// </summary>
        internal ChartRecord(ChartAdapter chart)
        {
            this.chart = chart;
            nameRef = new ChartSeriesReference(this, Source.User);
            valuesRef = new ChartSeriesReference(this, Source.File);
            categoriesRef = new ChartSeriesReference(this, Source.Web);
            bubbleSizesRef = new ChartSeriesReference(this, Source.Clipboard);
            points = new DataPoint.DataPointCollection(this);
        }

        /// <summary>
        /// Overrides for one point. style, dataLabel and legendEntry stay null until needed; a null
        /// style means the point draws with the series style or the shared temporary style.
        /// </summary>
        internal class DataPoint : SeriesStyle.ISeriesHost, IPoint, IDataLabel
        {
            private DataPointCollection owner;
            private SeriesStyle style;
            private PointDataLabel dataLabel;
            private ChartLegend.LegendEntry legendEntry;
            /// <summary>
            /// Membership in the second plot; it is reported only when the group's split type is
            /// Custom.
            /// </summary>
            private bool secondaryPlot;
            /// <summary>
            /// The point's position in the series and its slot in the owner's list; SetPointAtIndex
            /// keeps the two equal.
            /// </summary>
            private int index;

            /// <summary>
            /// Returns this point as its own IDataLabel while a label is shown, using the series
            /// label when the point has none.
            /// </summary>
            public IDataLabel DataLabel
            {
                get
                {
                    if (HasDataLabel)
                        return this;
                    return null;
                }
            }

            public double Explosion
            {
                get
                {
                    return GetStyle().GetExplosion().GetAmount();
                }
                set
                {
                    CheckWorksheet();
                    ChartPositionHelper.ValidateMinimumDoubleValue(value, 0d, "Explosion");
                    int explosion = (int)Math.Round(value);
                    // Compared first, so a set that changes nothing does not create a per-point
                    // style through EnsureStyle. The other point setters below follow the same
                    // pattern.
                    if (Explosion != explosion)
                    {
                        EnsureStyle().GetExplosion().SetAmount(explosion);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            /// <summary>
            /// Reading the format creates the point's own style, so later changes affect only this
            /// point.
            /// </summary>
            public IChartFormat Format
            {
                get
                {
                    return EnsureStyle().GetShapeFormat();
                }
            }

            public bool HasDataLabel
            {
                get
                {
                    CheckWorksheet();
                    // The point's own label wins. Without one, the point follows whether the
                    // series label is shown.
                    if (dataLabel != null)
                        return dataLabel.IsShown();
                    return owner.GetSeriesDataLabel() != null && owner.GetSeriesDataLabel().IsShown();
                }
                set
                {
                    CheckWorksheet();
                    // Any change creates an own label copied from the series label. Later
                    // series-wide changes reach it only through the collection's propagation
                    // loops.
                    if (HasDataLabel != value)
                    {
                        dataLabel = EnsureLabel();
                        dataLabel.SetDataLabelVisible(value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            public bool InvertIfNegative
            {
                get
                {
                    return GetStyle().GetShapeFormat().get_InvertIfNegative();
                }
                set
                {
                    CheckWorksheet();
                    // Only a real change creates the point style; setting the current value does
                    // nothing.
                    if (InvertIfNegative != value)
                    {
                        EnsureStyle().GetShapeFormat().set_InvertIfNegative(value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            public Color MarkerBackgroundColor
            {
                get
                {
                    return GetStyle().GetMarker().GetFillColor();
                }
                set
                {
                    CheckWorksheet();
                    if (MarkerBackgroundColor != value)
                    {
                        EnsureStyle().GetMarker().SetFillColor(value);
                        MarkDirty(CellEventKind.Marker, EffectFlags.NoneEffect);
                    }
                }
            }

            public Color MarkerForegroundColor
            {
                get
                {
                    return GetStyle().GetMarker().GetLineColor();
                }
                set
                {
                    CheckWorksheet();
                    if (MarkerForegroundColor != value)
                    {
                        EnsureStyle().GetMarker().SetLineColor(value);
                        MarkDirty(CellEventKind.Marker, EffectFlags.NoneEffect);
                    }
                }
            }

            public double MarkerSize
            {
                get
                {
                    return GetStyle().GetMarker().GetSize();
                }
                set
                {
                    CheckWorksheet();
                    ChartPositionHelper.ValidateDoubleRange(value, 2d, 72d, "MarkerSize");
                    int size = (int)Math.Round(value);
                    // The comparison is made after rounding, so 7.4 on a point of size 7 is a
                    // no-op.
                    if (MarkerSize != size)
                    {
                        EnsureStyle().GetMarker().SetSize(size);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            public MarkerStyle MarkerStyle
            {
                get
                {
                    return GetStyle().GetMarker().GetStyle();
                }
                set
                {
                    CheckWorksheet();
                    ChartPositionHelper.ValidateMarkerStyle(value);
                    if (MarkerStyle != value)
                    {
                        EnsureStyle().GetMarker().SetStyle(value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            /// <summary>
            /// A stored true is hidden unless the group uses the Custom split type.
            /// </summary>
            public bool SecondaryPlot
            {
                get
                {
                    return GetChartGroup().SplitType == ChartSplitType.Custom && secondaryPlot;
                }
                set
                {
                    CheckWorksheet();
                    // Outside the Custom split type, the set is ignored and no dirty mark is
                    // raised.
                    if (GetChartGroup().SplitType == ChartSplitType.Custom)
                    {
                        secondaryPlot = value;
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            /// <summary>
            /// AutoText reports IsDeleted of the effective label. Setting it creates an own label
            /// only when the value changes.
            /// </summary>
            bool IDataLabel.AutoText
            {
                get
                {
                    return GetLabel().IsDeleted();
                }
                set
                {
                    if (GetLabel().IsDeleted() != value)
                        EnsureLabel().SetAutoText(value);
                }
            }

            IFont IDataLabel.Font
            {
                get
                {
                    // Reading Font creates an own label, so font changes stay on this point.
                    return EnsureLabel().GetContext().GetFont();
                }
            }

            IChartFormat IDataLabel.Format
            {
                get
                {
                    // The label's format likewise forces an own label.
                    return EnsureLabel().GetChartGroup();
                }
            }

            /// <summary>
            /// The getter shows the label's own format or, when linked, the format of this point's
            /// value cell.
            /// </summary>
            string IDataLabel.NumberFormat
            {
                get
                {
                    CheckWorksheet();
                    return GetChart().GetFormulaValue(GetNumberFormat(), false).ToString();
                }
                set
                {
                    CheckWorksheet();
                    // The string is parsed into a number format and stored on an own label.
                    EnsureLabel().GetTextModel().SetNumberFormat(GetChart().ParseNumberFormat(value));
                    MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                }
            }

            bool IDataLabel.NumberFormatLinked
            {
                get
                {
                    CheckWorksheet();
                    return GetLabel().GetTextModel().GetNumberFormat() == null;
                }
                set
                {
                    CheckWorksheet();
                    // Linked means no own number format, so a change is due when having an own number format
                    // equals the new value. Linking clears the format; unlinking copies the format
                    // of the point's value cell.
                    if ((GetLabel().GetTextModel().GetNumberFormat() != null) == value)
                    {
                        DataLabelBase label = EnsureLabel();
                        if (value)
                            label.GetTextModel().SetNumberFormat(null);
                        else
                            label.GetTextModel().SetNumberFormat(GetChart().GetFormulaForAxis(GetLinkedNumberFormat()));
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            /// <summary>
            /// The format of the values range cell at this point's index, taken after a refresh.
            /// </summary>
            private NumberFormat2 GetLinkedNumberFormat()
            {
                return owner.GetSeriesOwner().GetRefreshedValuesRef().GetRangeAt(index);
            }

            /// <summary>
            /// The label's own format, falling back to the linked cell format when there is none.
            /// </summary>
            private NumberFormat2 GetNumberFormat()
            {
                NumberFormat2 format = GetLabel().GetTextModel().GetNumberFormat();
                if (format == null)
                    format = GetLinkedNumberFormat();
                return format;
            }

            int IDataLabel.Orientation
            {
                get
                {
                    return GetLabel().GetTextRotation();
                }
                set
                {
                    CheckWorksheet();
                    EnsureLabel().SetOrientation(value, true);
                    MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                }
            }

            DataLabelPosition IDataLabel.Position
            {
                get
                {
                    CheckWorksheet();
                    // The position is resolved through GetEffectivePosition, so Custom or the
                    // group default can be returned.
                    return GetLabel().GetEffectivePosition(true);
                }
                set
                {
                    CheckWorksheet();
                    // A position set on the point is validated against the group.
                    EnsureLabel().SetLabelPosition(value, true);
                    MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                }
            }

            bool IDataLabel.ShowBubbleSize
            {
                get
                {
                    return GetLabel().GetContext().IsBubbleSizeShown();
                }
                set
                {
                    CheckWorksheet();
                    if (GetLabel().GetContext().IsBubbleSizeShown() != value)
                    {
                        // SetShown throws when the group lacks the part; Tiny is the bubble size
                        // part.
                        EnsureLabel().SetShown(Size2.Tiny, value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            bool IDataLabel.ShowCategoryName
            {
                get
                {
                    return GetLabel().GetContext().IsCategoryNameShown();
                }
                set
                {
                    CheckWorksheet();
                    if (GetLabel().GetContext().IsCategoryNameShown() != value)
                    {
                        EnsureLabel().SetShown(Size2.Small, value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            bool IDataLabel.ShowLegendKey
            {
                get
                {
                    return GetLabel().GetContext().IsLegendKeyShown();
                }
                set
                {
                    CheckWorksheet();
                    if (GetLabel().GetContext().IsLegendKeyShown() != value)
                    {
                        // The legend key is set on the context directly, without a support check.
                        EnsureLabel().GetContext().SetLegendKeyShown(value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            bool IDataLabel.ShowPercentage
            {
                get
                {
                    return GetLabel().GetContext().IsPercentShown();
                }
                set
                {
                    CheckWorksheet();
                    if (GetLabel().GetContext().IsPercentShown() != value)
                    {
                        EnsureLabel().SetShown(Size2.Medium, value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            bool IDataLabel.ShowValue
            {
                get
                {
                    return GetLabel().GetContext().IsValueShown();
                }
                set
                {
                    CheckWorksheet();
                    if (GetLabel().GetContext().IsValueShown() != value)
                    {
                        EnsureLabel().SetShown(Size2.Huge, value);
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }
            }

            string IDataLabel.Text
            {
                get
                {
                    CheckWorksheet();
                    DataLabelBase label = GetLabel();
                    // A deleted (automatic) label builds its text from the shown parts through
                    // BuildPointLabelText; otherwise the stored text is resolved.
                    if (label.IsDeleted())
                        return BuildLabelText(label.GetContext());
                    return label.ResolveText(false);
                }
                set
                {
                    // Empty or null text hides the label instead of storing it.
                    if (value != null && value.Length > 0)
                    {
                        EnsureLabel().SetText(value);
                        return;
                    }
                    HasDataLabel = false;
                }
            }

            internal ChartContext GetChartGroup()
            {
                return owner.GetSeriesRef();
            }

            internal ChartAdapter GetChart()
            {
                return owner.GetChartBook();
            }

            /// <summary>
            /// The point's own style, or else the collection's shared temporary style, copied from
            /// the series and retargeted to this index. Another GetStyle call for a different point
            /// retargets the same object.
            /// </summary>
            internal SeriesStyle GetStyle()
            {
                if (style != null)
                    return style;
                return owner.ClearDataLabelsFlag(index);
            }

            /// <summary>
            /// The point's own label, or else the series label, which can be null.
            /// </summary>
            internal DataLabelBase GetLabel()
            {
                if (dataLabel != null)
                    return dataLabel;
                return owner.GetSeriesDataLabel();
            }

            internal DataLabelBase GetOwnLabel()
            {
                return dataLabel;
            }

            internal int GetIndex()
            {
                return index;
            }

            internal ChartLegend.LegendEntry GetLegendEntry()
            {
                return legendEntry;
            }

            internal Workbook2 GetWorkbook()
            {
                return GetChart().GetWorkbookSettings();
            }

            Month2 SeriesStyle.ISeriesHost.UseLegacyLayout()
            {
                return owner.GetSeriesOwner().GetLayoutKind();
            }

            ChartAdapter SeriesStyle.ISeriesHost.IsLayoutLoaded()
            {
                return GetChart();
            }

            /// <summary>
            /// Point styles report the value count only when the group varies colours by category,
            /// through TryGetVaryingCount.
            /// </summary>
            bool SeriesStyle.ISeriesHost.TryGetIndex(out int count)
            {
                return owner.TryGetVaryingCount(out count);
            }

            /// <summary>
            /// Point style changes are not forwarded anywhere.
            /// </summary>
            void SeriesStyle.ISeriesHost.ForwardChange(MarkerStyle2 markerStyle)
            {
            }

            /// <summary>
            /// Only parts that exist are formatted: the label takes two formats and the legend
            /// entry one.
            /// </summary>
            internal void ApplyFormat(CellFormat labelFormat, CellFormat labelRangeFormat, CellFormat entryFormat)
            {
                if (dataLabel != null)
                    dataLabel.SetFormatRange(labelFormat, labelRangeFormat);
                if (legendEntry != null)
                    legendEntry.ApplyFormat(entryFormat);
            }

            /// <summary>
            /// Disables label auto-update, then releases the legend entry format.
            /// </summary>
            internal void ClearFormats(Worksheet2 sheet)
            {
                DisableLabelAutoUpdate();
                ClearLegendFormat(sheet);
            }

            internal void DisableLabelAutoUpdate()
            {
                if (dataLabel != null)
                    dataLabel.DisableAutoUpdate();
            }

            internal void ClearLegendFormat(Worksheet2 sheet)
            {
                if (legendEntry != null)
                    legendEntry.Release(sheet);
            }

            /// <summary>
            /// Detaches the label and legend entry against the sheet, then drops the style and
            /// owner.
            /// </summary>
            internal void Detach(Worksheet2 sheet)
            {
                DetachLabel(sheet);
                DetachLegendEntry(sheet);
                style = null;
                owner = null;
            }

            /// <summary>
            /// Only existing labels and legend entries receive the visitor.
            /// </summary>
            internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
            {
                if (dataLabel != null)
                    dataLabel.AddHandler(visitor);
                if (legendEntry != null)
                    legendEntry.SetStyle(visitor);
            }

            internal void ResetStyles()
            {
                if (dataLabel != null)
                    dataLabel.ResetLayout();
                if (legendEntry != null)
                    legendEntry.ResetStyle();
            }

            /// <summary>
            /// Creates the point style once. Later calls ignore the indices and reset, and return
            /// the existing style.
            /// </summary>
            internal SeriesStyle GetOrCreateStyle(int seriesIndex, int pointIndex, bool reset)
            {
                if (style == null)
                {
                    style = new SeriesStyle(this, seriesIndex, pointIndex);
                    if (reset)
                        style.ResetToDefaults();
                }
                return style;
            }

            /// <summary>
            /// Uses the given context only when the label is created; an existing label is returned
            /// unchanged.
            /// </summary>
            internal PointDataLabel GetOrCreateLabel(DataLabel context)
            {
                if (dataLabel == null)
                    dataLabel = new PointDataLabel(this, context);
                return dataLabel;
            }

            /// <summary>
            /// clear applies only when the entry is first created.
            /// </summary>
            internal ChartLegend.LegendEntry GetOrCreateLegendEntry(bool clear)
            {
                if (legendEntry == null)
                {
                    legendEntry = new ChartLegend.LegendEntry(GetChart());
                    if (clear)
                        legendEntry.Clear();
                }
                return legendEntry;
            }

            /// <summary>
            /// Reads one dPt element into this point.
            /// </summary>
            internal void ReadXml(ElementReader reader, ErrorBarFlags flags, double scale)
            {
                // A dPt always gets its own style, copied from the series before anything is read.
                EnsureStyle();
                ChartFormat format = style.GetShapeFormat();
                // InvertIfNegative starts false, so an absent element means off rather than the
                // series value.
                format.set_InvertIfNegative(false);
                reader.ReadChildren(new ReaderCallback(() =>
                {
                    switch (reader.GetLocalName())
                    {
                        case "spPr":
                            format.ReadShapeProperties(reader, scale);
                            break;
                        case "explosion":
                            if ((flags & ErrorBarFlags.Explosion) != 0)
                                style.GetExplosion().ReadXml(reader);
                            else
                                reader.ReportError();
                            break;
                        case "bubble3D":
                            if ((flags & ErrorBarFlags.Bubble3D) != 0)
                                style.GetFlags3().ReadBubble3D(reader);
                            else
                                reader.ReportError();
                            break;
                        case "extLst":
                            reader.SkipElement();
                            break;
                        case "invertIfNegative":
                            if ((flags & ErrorBarFlags.InvertIfNegative) != 0)
                                format.ReadInvertIfNegative(reader);
                            else
                                reader.ReportError();
                            break;
                        case "idx":
                            {
                                // idx moves the point into that slot of the owner's list. Values
                                // outside 0 through 65534 are reported.
                                int pointIndex = reader.ReadIntVal();
                                if (IsRecordIndex(pointIndex))
                                    owner.SetPointAtIndex(this, pointIndex);
                                else
                                    reader.ReportError();
                                break;
                            }
                        case "pictureOptions":
                            if ((flags & ErrorBarFlags.PictureOptions) != 0)
                                format.ReadChildElements(reader);
                            else
                                reader.ReportError();
                            break;
                        case "marker":
                            if ((flags & ErrorBarFlags.Marker) != 0)
                                style.GetMarker().BindReader(reader);
                            else
                                reader.ReportError();
                            break;
                        default:
                            reader.SkipElement();
                            break;
                    }
                }));
            }

            /// <summary>
            /// Writes a dPt only when the point has its own style and it differs from the series in
            /// some allowed aspect: invert, marker, explosion, line, fill at the default scale, or
            /// a picture extension.
            /// </summary>
            internal void WriteXml(ElementWriter2 writer, ErrorBarFlags flags, SeriesStyle seriesStyle, bool defaultScale, double scale)
            {
                if (style != null)
                {
                    ChartFormat format = style.GetShapeFormat();
                    ChartFormat seriesFormat = seriesStyle.GetShapeFormat();
                    bool writeInvert = false;
                    bool writeMarker = false;
                    bool writeExplosion = false;
                    bool writeShape = false;
                    bool writeExtension = false;
                    if ((flags & ErrorBarFlags.InvertIfNegative) != 0)
                        writeInvert = !(format.get_InvertIfNegative() == seriesFormat.get_InvertIfNegative());
                    if ((flags & ErrorBarFlags.Marker) != 0)
                        writeMarker = !style.GetMarker().IsEqualTo(seriesStyle.GetMarker());
                    if ((flags & ErrorBarFlags.Explosion) != 0)
                        writeExplosion = !(style.GetExplosion().GetAmount() == seriesStyle.GetExplosion().GetAmount());
                    // The line is compared at every scale.
                    writeShape = !format.IsLineEqual(seriesFormat);
                    // Fill is compared only at the default 0.75 scale.
                    if (defaultScale && !writeShape)
                        writeShape = !format.IsFillEqual(seriesFormat);
                    if ((flags & ErrorBarFlags.PictureOptions) != 0)
                        writeExtension = format.ShouldWriteExtension();
                    // With no difference the point writes nothing, even though it has its own
                    // style.
                    if (writeInvert | writeMarker | writeExplosion | writeShape | writeExtension)
                    {
                        writer.WriteStartNsElement("c", "dPt");
                        writer.WriteNsIntValue3("c", "idx", index);
                        // Once the element is written, InvertIfNegative goes out whenever the flag
                        // allows it, even when equal to the series value.
                        if ((flags & ErrorBarFlags.InvertIfNegative) != 0)
                            format.WriteInvertIfNegative(writer);
                        if (writeMarker)
                            style.GetMarker().WriteMarker(writer, true);
                        if (writeExplosion)
                            style.GetExplosion().WriteXml(writer, true);
                        if (writeShape)
                            format.WriteShapeProperties(writer, defaultScale, true, scale);
                        if (writeExtension)
                            format.WriteNoOp(writer);
                        writer.CloseElement();
                    }
                }
            }

            /// <summary>
            /// Handles one child of a dLbl after its idx. Unknown children go to WriteLabelFormat
            /// together with the shared read state.
            /// </summary>
            internal void ReadLabelElement(ElementReader reader, ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.ReadState state)
            {
                EnsureLabel();
                switch (reader.GetLocalName())
                {
                    case "delete":
                        // delete hides the label and tells the read state that a line format was
                        // seen.
                        dataLabel.SetDataLabelVisible(false);
                        state.SetLineFormat(true);
                        break;
                    case "layout":
                        dataLabel.GetTextOptions().BindReader(reader);
                        break;
                    case "tx":
                        dataLabel.BindRichTextHandler(reader);
                        break;
                    case "extLst":
                        reader.SkipElement();
                        break;
                    default:
                        // Other children such as show flags and formats are read into the label
                        // through the shared state.
                        dataLabel.WriteLabelFormat(reader, state);
                        break;
                }
            }

            /// <summary>
            /// Needs an own label, because dataLabel is used without a check.
            /// </summary>
            internal void WriteLabel(ElementWriter2 writer, DataLabel seriesContext, bool writeFormat)
            {
                writer.WriteStartNsElement("c", "dLbl");
                writer.WriteNsIntValue3("c", "idx", index);
                // A shown label writes its layout, an optional text body and its settings.
                if (dataLabel.IsShown())
                {
                    dataLabel.GetTextOptions().WriteLayout(writer);
                    // When the label writes its own text body, WriteDataLabel receives no series
                    // context.
                    if (dataLabel.WriteTextBody(writer))
                        seriesContext = null;
                    dataLabel.WriteDataLabel(writer, seriesContext, writeFormat);
                }
                else
                {
                    // A hidden label is written only as delete set to true.
                    writer.WriteBoolValueElementNs("c", "delete", true);
                }
                writer.CloseElement();
            }

            private void CheckWorksheet()
            {
                GetChart().RequireWorksheet();
            }

            private void MarkDirty(CellEventKind kind, EffectFlags flags)
            {
                GetChart().MarkDirty(kind, flags);
            }

            private void DetachLabel(Worksheet2 sheet)
            {
                if (dataLabel != null)
                {
                    dataLabel.Detach(sheet);
                    dataLabel = null;
                }
            }

            private void DetachLegendEntry(Worksheet2 sheet)
            {
                if (legendEntry != null)
                {
                    legendEntry.Detach(sheet);
                    legendEntry = null;
                }
            }

            /// <summary>
            /// Copies index, second-plot flag, style, own label and legend entry. Parts the source
            /// lacks are detached here.
            /// </summary>
            private void CopyFrom(DataPoint source, FormulaNodes.ChartEventArgs args)
            {
                ChartAdapter chart = GetChart();
                Worksheet2 sheet = chart.GetWorksheet();
                index = source.index;
                secondaryPlot = source.secondaryPlot;
                SeriesStyle sourceStyle = source.style;
                if (sourceStyle != null)
                    GetOrCreateStyle(sourceStyle.GetSeriesIndex(), sourceStyle.GetPointIndex(), false).CopyFrom(sourceStyle);
                else
                    style = null;
                DataLabelBase sourceLabel = source.dataLabel;
                if (sourceLabel != null)
                {
                    // A copied label gets a fresh context on this chart before its values are
                    // copied.
                    DataLabel context = new DataLabel(chart);
                    dataLabel = new PointDataLabel(this, context);
                    dataLabel.CopyFrom(sourceLabel, args);
                }
                else
                {
                    // The source has no own label, so any label this point had is released.
                    DetachLabel(sheet);
                }
                ChartLegend.LegendEntry sourceEntry = source.legendEntry;
                if (sourceEntry != null)
                {
                    GetOrCreateLegendEntry(false).CopyFrom(sourceEntry, args);
                    return;
                }
                DetachLegendEntry(sheet);
            }

            /// <summary>
            /// Sets a fresh point to its slot with no overrides.
            /// </summary>
            private void Initialize(int pointIndex)
            {
                index = pointIndex;
                style = null;
                dataLabel = null;
                legendEntry = null;
                secondaryPlot = false;
            }

            /// <summary>
            /// Builds the automatic label text for this point.
            /// </summary>
            private string BuildLabelText(DataLabel context)
            {
                // References are refreshed first so the text uses current cell values.
                owner.GetSeriesOwner().RefreshReferences();
                Color color;
                return owner.BuildPointLabelText(context, index, out color);
            }

            /// <summary>
            /// The first per-point change copies the series style into the point.
            /// </summary>
            private SeriesStyle EnsureStyle()
            {
                if (style == null)
                {
                    SeriesStyle seriesStyle = owner.GetSeriesOwner().GetStyle();
                    style = new SeriesStyle(this, seriesStyle.GetSeriesIndex(), index);
                    style.CopyFrom(seriesStyle);
                    // The format id is reset, so the collection hands out a new id on the next
                    // request.
                    owner.ResetFormatId();
                }
                return style;
            }

            /// <summary>
            /// The first label change creates an own label.
            /// </summary>
            private PointDataLabel EnsureLabel()
            {
                if (dataLabel == null)
                {
                    DataLabel context = new DataLabel(GetChart());
                    dataLabel = new PointDataLabel(this, context);
                    DataLabelBase seriesLabel = owner.GetSeriesDataLabel();
                    // With a series label, the new label copies it; otherwise it gets defaults
                    // with leader lines on.
                    if (seriesLabel != null)
                    {
                        dataLabel.CopyFrom(seriesLabel, null);
                    }
                    else
                    {
                        // Without a series label, the new label uses defaults with leader lines
                        // on.
                        context.InitializeDefaults(false);
                        context.SetLeaderLines(true);
                    }
                    owner.ResetFormatId();
                }
                return dataLabel;
            }

            internal DataPoint(DataPointCollection owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Sparse list of points indexed by position, where null slots have no overrides. It
            /// also holds the series-level label and legend entry, a shared temporary style for
            /// points without their own, and a format id for ChartFillSettings.
            /// </summary>
            internal class DataPointCollection : ChartFormat.ChartFillSettings.IFormatItemSource, SeriesStyle.ISeriesHost, ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource, IPoints, IDataLabels
            {
                private ChartRecord record;
                /// <summary>
                /// May be shorter than the value count; code reading it limits loops to the smaller
                /// of the two.
                /// </summary>
                private List<DataPoint> pointList;
                /// <summary>
                /// The series-level label; null when the series has never had labels or they were
                /// removed.
                /// </summary>
                private SeriesDataLabel seriesLabel;
                private ChartLegend.LegendEntry legendEntry;
                /// <summary>
                /// Shared scratch style for points without their own. It is rebuilt from the series
                /// style after UpdateLabelsFlag clears it.
                /// </summary>
                private SeriesStyle tempStyle;
                /// <summary>
                /// formatId is the id currently handed out through IsLayoutLoaded, with 0 meaning
                /// none; nextFormatId counts the ids issued so far.
                /// </summary>
                private long formatId;
                private long nextFormatId;

                /// <summary>
                /// Both indexers check the worksheet and validate the index against the value
                /// count.
                /// </summary>
                IPoint IPoints.this[int index]
                {
                    get
                    {
                        CheckWorksheet();
                        return GetPointChecked(index);
                    }
                }

                int IPoints.Count
                {
                    get
                    {
                        CheckWorksheet();
                        return GetCount();
                    }
                }

                /// <summary>
                /// Returns the point's label, which is null when that point shows no label.
                /// </summary>
                IDataLabel IDataLabels.this[int index]
                {
                    get
                    {
                        CheckWorksheet();
                        return GetPointChecked(index).DataLabel;
                    }
                }

                int IDataLabels.Count
                {
                    get
                    {
                        CheckWorksheet();
                        return GetCount();
                    }
                }

                /// <summary>
                /// The index must be below the value count, not below the list length. A valid
                /// index past the list creates the point: with 5 values and 2 stored points, index
                /// 4 pads the list to 5 and creates point 4.
                /// </summary>
                private DataPoint GetPointChecked(int index)
                {
                    if (index < 0 || index >= GetCount())
                        ChartPositionHelper.ThrowIndexOutOfRange();
                    return GetOrCreatePoint(index);
                }

                /// <summary>
                /// Counts the points of the refreshed values reference, after ResetCalc(false) on
                /// the chart.
                /// </summary>
                private int GetCount()
                {
                    GetChartBook().ResetCalc(false);
                    return GetPointsCount();
                }

                bool IDataLabels.AutoText
                {
                    get
                    {
                        return GetSeriesDataLabel().IsDeleted();
                    }
                    set
                    {
                        // Only true is accepted. It resets the series label and every own point
                        // label to automatic text.
                        if (!value)
                            ChartPositionHelper.ThrowArgument("Value must be true.");
                        CheckWorksheet();
                        GetSeriesDataLabel().ResetAutoText();
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.ResetAutoText();
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                IFont IDataLabels.Font
                {
                    get
                    {
                        return GetSeriesDataLabel().GetContext().GetFont();
                    }
                }

                IChartFormat IDataLabels.Format
                {
                    get
                    {
                        // Scale.Zero makes the fill settings gather the series label format and
                        // every own point label format.
                        return GetFormat(Scale.Zero);
                    }
                }

                string IDataLabels.NumberFormat
                {
                    get
                    {
                        CheckWorksheet();
                        return GetChartBook().GetFormulaValue(GetNumberFormat(), false).ToString();
                    }
                    set
                    {
                        CheckWorksheet();
                        NumberFormat2 format = GetChartBook().ParseNumberFormat(value);
                        // The parsed format is stored on the series label, then on every own point
                        // label.
                        GetSeriesDataLabel().GetTextModel().SetNumberFormat(format);
                        // Copying the series format to each own point label keeps them consistent.
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetTextModel().SetNumberFormat(format);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                bool IDataLabels.NumberFormatLinked
                {
                    get
                    {
                        CheckWorksheet();
                        return GetSeriesDataLabel().GetTextModel().GetNumberFormat() == null;
                    }
                    set
                    {
                        CheckWorksheet();
                        int count = pointList.Count;
                        NumberFormat2 format;
                        // Linking clears the format on the series label and on every point label.
                        if (value)
                        {
                            format = null;
                        }
                        else
                        {
                            // Unlinking needs points and copies the format of the values range's
                            // primary cell.
                            ChartPositionHelper.ValidateDataPointCount(count);
                            format = GetChartBook().GetFormulaForAxis(GetLinkedNumberFormat());
                        }
                        GetSeriesDataLabel().GetTextModel().SetNumberFormat(format);
                        for (int i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetTextModel().SetNumberFormat(format);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                private NumberFormat2 GetLinkedNumberFormat()
                {
                    // Linked formats for the whole series come from the primary range cell of the
                    // refreshed values reference.
                    return GetSeriesOwner().GetRefreshedValuesRef().PrimaryRange();
                }

                private NumberFormat2 GetNumberFormat()
                {
                    NumberFormat2 format = GetSeriesDataLabel().GetTextModel().GetNumberFormat();
                    if (format == null)
                        format = GetLinkedNumberFormat();
                    return format;
                }

                int IDataLabels.Orientation
                {
                    get
                    {
                        return GetSeriesDataLabel().GetTextRotation();
                    }
                    set
                    {
                        CheckWorksheet();
                        GetSeriesDataLabel().SetOrientation(value, true);
                        // The series label is validated; point labels take the same value without
                        // validation.
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.SetOrientation(value, false);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                DataLabelPosition IDataLabels.Position
                {
                    get
                    {
                        CheckWorksheet();
                        return GetSeriesDataLabel().GetEffectivePosition(true);
                    }
                    set
                    {
                        CheckWorksheet();
                        GetSeriesDataLabel().SetLabelPosition(value, true);
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.SetLabelPosition(value, false);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                bool IDataLabels.ShowBubbleSize
                {
                    get
                    {
                        return GetSeriesDataLabel().GetContext().IsBubbleSizeShown();
                    }
                    set
                    {
                        CheckWorksheet();
                        // The series label is changed, and validated, only when it differs.
                        if (GetSeriesDataLabel().GetContext().IsBubbleSizeShown() != value)
                            GetSeriesDataLabel().SetShown(Size2.Tiny, value);
                        // Point labels are set on their context directly, whether or not the
                        // series value changed.
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetContext().SetBubbleSizeShown(value);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                bool IDataLabels.ShowCategoryName
                {
                    get
                    {
                        return GetSeriesDataLabel().GetContext().IsCategoryNameShown();
                    }
                    set
                    {
                        CheckWorksheet();
                        if (GetSeriesDataLabel().GetContext().IsCategoryNameShown() != value)
                            GetSeriesDataLabel().SetShown(Size2.Small, value);
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetContext().SetCategoryNameShown(value);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                bool IDataLabels.ShowLegendKey
                {
                    get
                    {
                        return GetSeriesDataLabel().GetContext().IsLegendKeyShown();
                    }
                    set
                    {
                        CheckWorksheet();
                        // Unlike the other parts, the legend key is set on the series label
                        // without a change check or a support check.
                        GetSeriesDataLabel().GetContext().SetLegendKeyShown(value);
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetContext().SetLegendKeyShown(value);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                bool IDataLabels.ShowPercentage
                {
                    get
                    {
                        return GetSeriesDataLabel().GetContext().IsPercentShown();
                    }
                    set
                    {
                        CheckWorksheet();
                        if (GetSeriesDataLabel().GetContext().IsPercentShown() != value)
                            GetSeriesDataLabel().SetShown(Size2.Medium, value);
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetContext().SetPercentShown(value);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                bool IDataLabels.ShowValue
                {
                    get
                    {
                        return GetSeriesDataLabel().GetContext().IsValueShown();
                    }
                    set
                    {
                        CheckWorksheet();
                        if (GetSeriesDataLabel().GetContext().IsValueShown() != value)
                            GetSeriesDataLabel().SetShown(Size2.Huge, value);
                        for (int count = pointList.Count, i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                    label.GetContext().SetValueShown(value);
                            }
                        }
                        MarkDirty(CellEventKind.Format, EffectFlags.NoneEffect);
                    }
                }

                /// <summary>
                /// Each of these setters updates only points that have their own style.
                /// </summary>
                internal void SetBarShape(BarShape shape)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetBarShape().SetShape(shape);
                    }
                    // The temporary style is dropped so it is copied again with the new series
                    // value.
                    UpdateLabelsFlag();
                }

                internal ChartContext GetSeriesRef()
                {
                    return record.GetChartGroup();
                }

                internal ChartAdapter GetChartBook()
                {
                    return record.GetChart();
                }

                /// <summary>
                /// The total point count of the refreshed values reference.
                /// </summary>
                internal int GetPointsCount()
                {
                    return record.GetRefreshedValuesRef().TotalPointCount();
                }

                /// <summary>
                /// The rounded point count of the refreshed values reference; binary records and
                /// their loops use this count.
                /// </summary>
                internal int GetCustomPointCount()
                {
                    return record.GetRefreshedValuesRef().RoundedPointCount();
                }

                internal ChartRecord GetSeriesOwner()
                {
                    return record;
                }

                /// <summary>
                /// Can be null; callers here that dereference it rely on a series label existing.
                /// </summary>
                internal DataLabelBase GetSeriesDataLabel()
                {
                    return seriesLabel;
                }

                internal DataLabelBase GetSeriesDataLabelOrientation()
                {
                    return seriesLabel;
                }

                /// <summary>
                /// Null when no series label exists.
                /// </summary>
                internal ChartFormat GetPointChartFormat()
                {
                    if (seriesLabel == null)
                        return null;
                    return seriesLabel.GetChartGroup();
                }

                /// <summary>
                /// Updates explosion only on points with their own style.
                /// </summary>
                internal void SetExplosion(int explosion)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetExplosion().SetAmount(explosion);
                    }
                    UpdateLabelsFlag();
                }

                internal void Set3DEffect(bool value)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetFlags3().SetBubble3D(value);
                    }
                    UpdateLabelsFlag();
                }

                /// <summary>
                /// True only when the series label exists and is shown.
                /// </summary>
                internal bool HasDataLabels()
                {
                    return seriesLabel != null && seriesLabel.IsShown();
                }

                /// <summary>
                /// On, the series label is created with Read-step defaults if missing, then shown.
                /// Off, it is detached.
                /// </summary>
                internal void SetHasDataLabels(bool value)
                {
                    Worksheet2 sheet = GetChartBook().GetWorksheet();
                    if (value)
                        GetOrCreateDataLabels(Step.Read).SetDataLabelVisible(true);
                    else
                        DetachDataLabels(sheet);
                    // In both cases every own point label is detached.
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.DetachLabel(sheet);
                    }
                }

                internal void SetInvertIfNegative(bool value)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetShapeFormat().set_InvertIfNegative(value);
                    }
                    UpdateLabelsFlag();
                }

                /// <summary>
                /// The list length, which may differ from the value count.
                /// </summary>
                internal int GetPointCountValue()
                {
                    return pointList.Count;
                }

                internal List<DataPoint> GetPointList()
                {
                    return pointList;
                }

                /// <summary>
                /// Returns the series-level legend entry.
                /// </summary>
                internal ChartLegend.LegendEntry GetErrorBarsOfPoints()
                {
                    return legendEntry;
                }

                internal void SetMarkerFillColor(Color color)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetMarker().SetFillColor(color);
                    }
                    UpdateLabelsFlag();
                }

                internal void SetMarkerLineColor(Color color)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetMarker().SetLineColor(color);
                    }
                    UpdateLabelsFlag();
                }

                /// <summary>
                /// Despite the name, this sets the marker size of every point that has its own
                /// style.
                /// </summary>
                internal void SetSeriesPointValues(int size)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetMarker().SetSize(size);
                    }
                    UpdateLabelsFlag();
                }

                internal void SetMarkerStyle(MarkerStyle markerStyle)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetMarker().SetStyle(markerStyle);
                    }
                    UpdateLabelsFlag();
                }

                internal void SetSmooth(bool value)
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.GetFlags3().SetSmooth(value);
                    }
                    UpdateLabelsFlag();
                }

                internal bool IsVaryingByCategory()
                {
                    return GetSeriesRef().IsVaryingByCategory();
                }

                /// <summary>
                /// count is the value count when colours vary, and 0 otherwise. With 6 values and
                /// varying colours, this returns true with 6.
                /// </summary>
                internal bool TryGetVaryingCount(out int count)
                {
                    bool varying = IsVaryingByCategory();
                    count = varying ? GetPointsCount() : 0;
                    return varying;
                }

                internal Workbook2 GetPointsChartFormat()
                {
                    return GetChartBook().GetWorkbookSettings();
                }

                /// <summary>
                /// Legend style of one point, falling back to the series style.
                /// </summary>
                SeriesStyle ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource.GetLegendItem(int index)
                {
                    // GetPointLine gives the point's own style, or a temporary style when varying
                    // overrides apply.
                    SeriesStyle style = GetPointLine(index, true, true, true);
                    if (style == null)
                        style = GetPointLabelPosition();
                    return style;
                }

                /// <summary>
                /// Legend text for a point entry: the category cell at the index, formatted with
                /// that cell's format. With no category data, the cell is null.
                /// </summary>
                string ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource.GetEntryName(int index)
                {
                    RangeArea.AreaCollection area = record.CategoriesRef().SeriesData();
                    FormulaNodes.ResultSink cell = null;
                    NumberFormat2 format = null;
                    if (area != null)
                    {
                        cell = area.GetCellByOffset(index);
                        if (cell != null)
                            format = area.GetCellAt(index);
                    }
                    return GetChartBook().GetRangeFormula(cell, format).ToString();
                }

                /// <summary>
                /// Returns null for points without an object, and otherwise the point's own legend
                /// entry, which may also be null.
                /// </summary>
                ChartLegend.LegendEntry ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource.GetEntryInfo(int index)
                {
                    DataPoint point = GetPointAt(index);
                    if (point == null)
                        return null;
                    return point.GetLegendEntry();
                }

                Month2 SeriesStyle.ISeriesHost.UseLegacyLayout()
                {
                    return GetSeriesOwner().GetLayoutKind();
                }

                ChartAdapter SeriesStyle.ISeriesHost.IsLayoutLoaded()
                {
                    return GetChartBook();
                }

                bool SeriesStyle.ISeriesHost.TryGetIndex(out int count)
                {
                    return TryGetVaryingCount(out count);
                }

                void SeriesStyle.ISeriesHost.ForwardChange(MarkerStyle2 markerStyle)
                {
                }

                ChartAdapter ChartFormat.ChartFillSettings.IFormatItemSource.UseLegacyLayout()
                {
                    return GetChartBook();
                }

                /// <summary>
                /// Returns the current id, issuing the next one when it is 0. The first call gives
                /// 1 and repeated calls keep giving 1; after ResetFormatId the next call gives 2.
                /// </summary>
                long ChartFormat.ChartFillSettings.IFormatItemSource.IsLayoutLoaded()
                {
                    if (formatId != 0L)
                        return formatId;
                    long id = nextFormatId + 1L;
                    nextFormatId = id;
                    formatId = id;
                    return id;
                }

                /// <summary>
                /// Large collects the series shape format and every own point shape format. Zero
                /// collects the series label format and every own point label format. Other scales
                /// add nothing.
                /// </summary>
                void ChartFormat.ChartFillSettings.IFormatItemSource.FillItems(List<ChartFormat> items, Scale scale)
                {
                    switch (scale)
                    {
                        case Scale.Large:
                            items.Add(GetSeriesOwner().GetStyle().GetShapeFormat());
                            for (int count = pointList.Count, i = 0; i < count; i++)
                            {
                                DataPoint point = pointList[i];
                                if (point != null && point.style != null)
                                    items.Add(point.style.GetShapeFormat());
                            }
                            return;
                        // Only labels that exist contribute a format.
                        case Scale.Zero:
                            if (seriesLabel != null)
                                items.Add(seriesLabel.GetChartGroup());
                            for (int count = pointList.Count, i = 0; i < count; i++)
                            {
                                DataPoint point = pointList[i];
                                if (point != null)
                                {
                                    DataLabelBase label = point.dataLabel;
                                    if (label != null)
                                        items.Add(label.GetChartGroup());
                                }
                            }
                            return;
                    }
                }

                /// <summary>
                /// Only changes at the Large scale drop the temporary style.
                /// </summary>
                void ChartFormat.ChartFillSettings.IFormatItemSource.ChangeState(MarkerStyle2 markerStyle, Scale scale)
                {
                    if (scale != Scale.Zero && scale == Scale.Large)
                        UpdateLabelsFlag();
                }

                /// <summary>
                /// The next id request issues a new id.
                /// </summary>
                internal void ResetFormatId()
                {
                    formatId = 0L;
                }

                /// <summary>
                /// Detaches the series label, the legend entry and every point, then drops the list
                /// and the record. The collection is unusable afterwards.
                /// </summary>
                internal void ReleasePoints(Worksheet2 sheet)
                {
                    DetachDataLabels(sheet);
                    DetachLegendEntry(sheet);
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.Detach(sheet);
                    }
                    pointList.Clear();
                    pointList = null;
                    record = null;
                    tempStyle = null;
                }

                /// <summary>
                /// Visits the series label, the legend entry, then each existing point.
                /// </summary>
                internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
                {
                    if (seriesLabel != null)
                        seriesLabel.AddHandler(visitor);
                    if (legendEntry != null)
                        legendEntry.SetStyle(visitor);
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.ApplyStyleSheet(visitor);
                    }
                }

                /// <summary>
                /// Resets layouts and styles on the same set of parts ApplyStyleSheet visits.
                /// </summary>
                internal void ResetStyles()
                {
                    if (seriesLabel != null)
                        seriesLabel.ResetLayout();
                    if (legendEntry != null)
                        legendEntry.ResetStyle();
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.ResetStyles();
                    }
                }

                /// <summary>
                /// Rebuilds the point list as copies of the source points.
                /// </summary>
                internal void CopyFrom(DataPointCollection source, FormulaNodes.ChartEventArgs args)
                {
                    pointList.Clear();
                    List<DataPoint> sourceList = source.pointList;
                    int count = sourceList.Count;
                    pointList.Capacity = count;
                    for (int i = 0; i < count; i++)
                    {
                        DataPoint sourcePoint = sourceList[i];
                        DataPoint point = null;
                        // Null source slots are copied as null so point positions stay the same.
                        if (sourcePoint != null)
                        {
                            point = CreatePoint();
                            point.CopyFrom(sourcePoint, args);
                        }
                        pointList.Add(point);
                    }
                    // The series label and legend entry are copied or released to match the
                    // source.
                    ChartAdapter chart = GetChartBook();
                    Worksheet2 sheet = chart.GetWorksheet();
                    DataLabelBase sourceLabel = source.seriesLabel;
                    if (sourceLabel != null)
                    {
                        DataLabel context = new DataLabel(chart);
                        seriesLabel = new SeriesDataLabel(this, context);
                        seriesLabel.CopyFrom(sourceLabel, args);
                    }
                    else
                    {
                        DetachDataLabels(sheet);
                    }
                    ChartLegend.LegendEntry sourceEntry = source.legendEntry;
                    if (sourceEntry != null)
                        GetOrCreateTextProperties(false).CopyFrom(sourceEntry, args);
                    else
                        DetachLegendEntry(sheet);
                    // The temporary style and format id are reset because the style objects
                    // changed.
                    UpdateLabelsFlag();
                    ResetFormatId();
                }

                /// <summary>
                /// Checks only slots below both the list length and the value count. Returns true
                /// when none of them has its own style.
                /// </summary>
                internal bool AreAllPointsEmpty()
                {
                    GetSeriesOwner().GetStyle();
                    // Points past the value count are ignored, even if they have styles.
                    for (int count = Math.Min(GetPointCountValue(), GetPointsCount()), i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            return false;
                    }
                    return true;
                }

                /// <summary>
                /// Applies a format to the label and legend text of the series and its points.
                /// </summary>
                internal void ClearPointsColors(CellFormat format)
                {
                    CellFormat labelFormat = format;
                    CellFormat labelRangeFormat = format;
                    CellFormat entryFormat = format;
                    // With a custom-text series label, points get either its text body as label
                    // format, when HasLabelFlags holds for the workbook settings, or no range
                    // format at all.
                    if (seriesLabel != null && seriesLabel.GetContext().HasCustomText())
                    {
                        if (ChartPositionHelper.HasLabelFlags(GetPointsChartFormat()))
                            labelFormat = seriesLabel.GetContext().GetTextBody();
                        else
                            labelRangeFormat = null;
                    }
                    if (legendEntry != null)
                        legendEntry.ApplyFormat(format);
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.ApplyFormat(labelFormat, labelRangeFormat, entryFormat);
                    }
                    // The series label takes the plain format last.
                    if (seriesLabel != null)
                        seriesLabel.SetFormat(format);
                }

                /// <summary>
                /// Disables auto-update on the series label and point labels, and releases every
                /// legend entry format.
                /// </summary>
                internal void SetPointsDefault()
                {
                    Worksheet2 sheet = GetChartBook().GetWorksheet();
                    if (seriesLabel != null)
                        seriesLabel.DisableAutoUpdate();
                    if (legendEntry != null)
                        legendEntry.Release(sheet);
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.ClearFormats(sheet);
                    }
                }

                /// <summary>
                /// Releases only legend entry formats, leaving labels untouched.
                /// </summary>
                internal void ResetPointsFlags()
                {
                    Worksheet2 sheet = GetChartBook().GetWorksheet();
                    if (legendEntry != null)
                        legendEntry.Release(sheet);
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.ClearLegendFormat(sheet);
                    }
                }

                /// <summary>
                /// Called by SeriesDataLabel.Refresh2 so point labels stop updating on their own.
                /// </summary>
                internal void DisableLabelAutoUpdate()
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.DisableLabelAutoUpdate();
                    }
                }

                /// <summary>
                /// Refreshes formatting on every point style.
                /// </summary>
                internal void EnsureDataLabels()
                {
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.style != null)
                            point.style.RefreshFormatting();
                    }
                }

                /// <summary>
                /// A new settings object on each call, reading current items through FillItems.
                /// </summary>
                internal ChartFormat.ChartFillSettings GetFormat(Scale scale)
                {
                    return new ChartFormat.ChartFillSettings(this, scale);
                }

                internal DataPoint CreatePoint()
                {
                    return new DataPoint(this);
                }

                /// <summary>
                /// Returns null past the list end or for empty slots; no point is created.
                /// </summary>
                internal DataPoint GetPointAt(int index)
                {
                    if (index >= pointList.Count)
                        return null;
                    return pointList[index];
                }

                /// <summary>
                /// Own style, or else the temporary style retargeted to this index.
                /// </summary>
                internal SeriesStyle GetPointLineSet(int index)
                {
                    DataPoint point = GetPointAt(index);
                    if (point != null && point.style != null)
                        return point.style;
                    return ClearDataLabelsFlag(index);
                }

                /// <summary>
                /// Style to draw or save for one point. It is the point's own style, or, when
                /// colours vary by category, the temporary style carrying overrides where the
                /// series has no fill, no line, or an automatic or empty marker. Otherwise it
                /// returns null.
                /// </summary>
                internal SeriesStyle GetPointLine(int index, bool fill, bool line, bool marker)
                {
                    DataPoint point = GetPointAt(index);
                    if (point != null && point.style != null)
                        return point.style;
                    SeriesStyle result = null;
                    // Without varying colours, points lacking their own style need no separate
                    // style.
                    if (IsVaryingByCategory())
                    {
                        SeriesStyle seriesStyle = GetSeriesOwner().GetStyle();
                        // Each override branch fetches the same shared temporary object, so
                        // overrides from several branches accumulate on it.
                        if (fill && seriesStyle.GetShapeFormat().get_FillNone())
                        {
                            result = ClearDataLabelsFlag(index);
                            result.GetShapeFormat().SetFillOverride(true);
                        }
                        if (line && seriesStyle.GetShapeFormat().get_LineNone())
                        {
                            result = ClearDataLabelsFlag(index);
                            result.GetShapeFormat().SetLineOverride(true);
                        }
                        // Automatic markers and markers with no fill or no line are carried over
                        // into the temporary marker.
                        if (marker)
                        {
                            SeriesStyle.MarkerSettings seriesMarker = seriesStyle.GetMarker();
                            ChartFormat markerFormat = seriesMarker.GetFormat();
                            bool automatic = seriesMarker.IsAutomatic();
                            bool fillNone = markerFormat.get_FillNone();
                            bool lineNone = markerFormat.get_LineNone();
                            if (automatic | fillNone | lineNone)
                            {
                                result = ClearDataLabelsFlag(index);
                                SeriesStyle.MarkerSettings resultMarker = result.GetMarker();
                                ChartFormat resultFormat = resultMarker.GetFormat();
                                if (automatic)
                                    resultMarker.SetAutomatic(true);
                                if (fillNone)
                                    resultFormat.SetFillOverride(true);
                                if (lineNone)
                                    resultFormat.SetLineOverride(true);
                            }
                        }
                    }
                    // null means the point can draw with the series style.
                    return result;
                }

                /// <summary>
                /// The shape format of GetPointLine's result, or null.
                /// </summary>
                internal ChartFormat GetPointWidth(int index, bool fill, bool line, bool marker)
                {
                    SeriesStyle style = GetPointLine(index, fill, line, marker);
                    if (style == null)
                        return null;
                    return style.GetShapeFormat();
                }

                /// <summary>
                /// The shared temporary style is built once from the series style; later calls
                /// change only its point index. Calls for points 1 and then 2 return the same
                /// object, now set to 2.
                /// </summary>
                internal SeriesStyle ClearDataLabelsFlag(int index)
                {
                    if (tempStyle == null)
                    {
                        SeriesStyle seriesStyle = GetSeriesOwner().GetStyle();
                        tempStyle = new SeriesStyle(this, seriesStyle.GetSeriesIndex(), index);
                        tempStyle.CopyFrom(seriesStyle);
                    }
                    // Retargeted on each call, so a caller must finish with one point before
                    // asking for another.
                    tempStyle.SetPointIndex(index);
                    return tempStyle;
                }

                /// <summary>
                /// Drops the temporary style so the next use copies current series values.
                /// </summary>
                internal void UpdateLabelsFlag()
                {
                    tempStyle = null;
                }

                /// <summary>
                /// The shape format of the series style.
                /// </summary>
                internal ChartFormat GetPointLabelSet()
                {
                    return GetPointLabelPosition().GetShapeFormat();
                }

                internal SeriesStyle GetPointLabelPosition()
                {
                    return GetSeriesOwner().GetStyle();
                }

                internal IChartFormat GetPointLabelFormat()
                {
                    return GetPointChartFormat();
                }

                /// <summary>
                /// The point's own label format; null when the point or its label is missing.
                /// </summary>
                internal IChartFormat GetPointLabelFormatAt(int index)
                {
                    DataPoint point = GetPointAt(index);
                    if (point != null)
                    {
                        DataLabelBase label = point.dataLabel;
                        if (label != null)
                            return label.GetChartGroup();
                    }
                    return null;
                }

                /// <summary>
                /// The point's own label, or else the series label.
                /// </summary>
                internal DataLabelBase GetPointLabelAt(int index)
                {
                    DataPoint point = GetPointAt(index);
                    if (point != null && point.dataLabel != null)
                        return point.dataLabel;
                    return seriesLabel;
                }

                /// <summary>
                /// Joins the shown parts with ", " in the order category, value, bubble size,
                /// percent. Example: values 2, -3 and 5 with value and percent shown, index 1 gives
                /// the text of -3, then ", ", then the ratio 3/10 = 0.3 formatted.
                /// </summary>
                internal string BuildPointLabelText(DataLabel context, int index, out Color color)
                {
                    ChartAdapter chart = GetChartBook();
                    CharBuffer buffer = chart.GetCalcContext().scratchBuffer;
                    // The scratch buffer is shared through the chart's calc context, so it is
                    // cleared before use.
                    buffer.SetLength(0);
                    NumberFormat2 format = context.GetFormatting().GetNumberFormat();
                    color = Colors.Empty;
                    string separator = ", ";
                    // Without a label number format, each part uses the format of its own cell.
                    bool useLinkedFormat = format == null;
                    bool showCategory = context.IsCategoryNameShown();
                    bool showValue = context.IsValueShown();
                    bool showBubbleSize = context.IsBubbleSizeShown();
                    bool showPercent = context.IsPercentShown();
                    bool hasText = false;
                    // The category part reads the category cell at this offset.
                    if (showCategory)
                    {
                        ChartSeriesReference categories = record.CategoriesRef();
                        RangeArea.AreaCollection area = categories.SeriesData();
                        FormulaNodes.ResultSink cell = area.GetCellByOffset(index);
                        bool isText = categories.ChartKind() == Density.High;
                        if (useLinkedFormat && cell != null)
                            format = area.GetCellAt(index);
                        chart.ReadRangeFormulaWithColor(cell, format, isText, ref buffer, ref color);
                        hasText = true;
                    }
                    // The value part reads the values cell at this offset.
                    if (showValue)
                    {
                        if (hasText)
                            buffer.Append(separator);
                        RangeArea.AreaCollection area = record.ValuesRef().SeriesData();
                        FormulaNodes.ResultSink cell = area.GetCellByOffset(index);
                        bool isText = true;
                        if (useLinkedFormat && cell != null)
                            format = area.GetCellAt(index);
                        chart.ReadRangeFormulaWithColor(cell, format, isText, ref buffer, ref color);
                        hasText = true;
                    }
                    if (showBubbleSize)
                    {
                        if (hasText)
                            buffer.Append(separator);
                        RangeArea.AreaCollection area = record.BubbleSizesRef().SeriesData();
                        FormulaNodes.ResultSink cell = area.GetCellByOffset(index);
                        if (useLinkedFormat && cell != null)
                            format = area.GetCellAt(index);
                        chart.ReadRangeFormula(cell, format, ref buffer);
                        hasText = true;
                    }
                    // The percent part is |value| divided by the sum of absolute values of the
                    // series.
                    if (showPercent)
                    {
                        if (hasText)
                            buffer.Append(separator);
                        RangeArea.AreaCollection area = record.ValuesRef().SeriesData();
                        // AbsSum adds absolute values, so negative values count toward the total.
                        double total = area.AbsSum();
                        // With a total of 0, nothing is appended for the percent, but hasText is
                        // still set.
                        if (total > 0d)
                        {
                            Alignment2 kind;
                            double ratio = Math.Abs(area.GetNumericValue(index, out kind)) / total;
                            // A linked percent uses the chart's GetCategoryFormula format instead
                            // of a cell format.
                            if (useLinkedFormat)
                                format = chart.GetCategoryFormula();
                            chart.SetSeriesValue(ratio, format, 10, ref buffer);
                        }
                        hasText = true;
                    }
                    return buffer.ToString();
                }

                /// <summary>
                /// Pads the list with nulls and creates the point in its slot when empty.
                /// </summary>
                internal DataPoint GetOrCreatePoint(int index)
                {
                    EnsureSize(index + 1);
                    DataPoint point = pointList[index];
                    if (point == null)
                    {
                        point = CreatePoint();
                        point.Initialize(index);
                        pointList[index] = point;
                    }
                    return point;
                }

                /// <summary>
                /// Creates the series label on first use, copying the group's label defaults for
                /// the given step with the custom flag off.
                /// </summary>
                internal SeriesDataLabel GetOrCreateDataLabels(Step step)
                {
                    if (seriesLabel == null)
                    {
                        DataLabel context = new DataLabel(GetChartBook());
                        seriesLabel = new SeriesDataLabel(this, context);
                        // step selects which group defaults are copied; ApplyPendingLabels passes
                        // Start when category names are shown.
                        DataLabel defaults = GetSeriesRef().GetDataLabelsFormat(step);
                        context.CopyFrom(defaults, null);
                        context.SetCustomLabel(false);
                    }
                    return seriesLabel;
                }

                /// <summary>
                /// Attaches the given context to the series label, creating the label when missing.
                /// </summary>
                internal SeriesDataLabel GetNumberFormatCache(DataLabel context)
                {
                    if (seriesLabel == null)
                        seriesLabel = new SeriesDataLabel(this, context);
                    else
                        seriesLabel.AttachContext(context);
                    return seriesLabel;
                }

                /// <summary>
                /// The trendline label path: defaults with leader lines and category names on.
                /// </summary>
                internal SeriesDataLabel GetOrCreateDataLabelFormat()
                {
                    if (seriesLabel == null)
                    {
                        DataLabel context = new DataLabel(GetChartBook());
                        seriesLabel = new SeriesDataLabel(this, context);
                        context.InitializeDefaults(false);
                        context.SetLeaderLines(true);
                        context.SetCategoryNameShown(true);
                    }
                    return seriesLabel;
                }

                /// <summary>
                /// Detaches the series label; used when XML marks labels deleted and when a
                /// trendline label is turned off.
                /// </summary>
                internal void MarkPointsChanged()
                {
                    DetachDataLabels(GetChartBook().GetWorksheet());
                }

                /// <summary>
                /// clear applies only when the entry is first created.
                /// </summary>
                internal ChartLegend.LegendEntry GetOrCreateTextProperties(bool clear)
                {
                    if (legendEntry == null)
                    {
                        legendEntry = new ChartLegend.LegendEntry(GetChartBook());
                        if (clear)
                            legendEntry.Clear();
                    }
                    return legendEntry;
                }

                /// <summary>
                /// Pushes a type change to the series label, each point style and each point label,
                /// then drops the temporary style.
                /// </summary>
                internal void SetChartTypeOnPoints(ChartType type, int axisIndex)
                {
                    if (seriesLabel != null)
                        seriesLabel.ApplyChartType(type);
                    for (int count = pointList.Count, i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                        {
                            SeriesStyle style = point.style;
                            if (style != null)
                                style.ApplyChartType(type, axisIndex);
                            DataLabelBase label = point.dataLabel;
                            if (label != null)
                                label.ApplyChartType(type);
                        }
                    }
                    UpdateLabelsFlag();
                }

                /// <summary>
                /// Moves a point into a slot and updates its index and its style's point index. The
                /// slot's previous occupant is replaced.
                /// </summary>
                internal void SetPointAtIndex(DataPoint point, int index)
                {
                    EnsureSize(index + 1);
                    pointList[index] = point;
                    point.index = index;
                    if (point.style != null)
                        point.style.SetPointIndex(index);
                }

                /// <summary>
                /// Reads the custom split element.
                /// </summary>
                internal void LoadPointsCustomizer(ElementReader reader)
                {
                    reader.ReadChildren(new ReaderCallback(() =>
                    {
                        // Each secondPiePt marks that point as being in the second plot, creating
                        // it if needed; indices outside 0 through 65534 are reported.
                        if (reader.GetLocalName() == "secondPiePt")
                        {
                            int index = reader.ReadIntVal();
                            if (IsRecordIndex(index))
                                GetOrCreatePoint(index).secondaryPlot = true;
                            else
                                reader.ReportError();
                            return;
                        }
                        reader.SkipElement();
                    }));
                }

                /// <summary>
                /// Writes custSplit with the index of each marked point.
                /// </summary>
                internal void WriteCustomSplitPoints(ElementWriter2 writer)
                {
                    writer.WriteStartNsElement("c", "custSplit");
                    // Only slots below both the list length and the value count are written.
                    for (int count = Math.Min(GetPointCountValue(), GetPointsCount()), i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.secondaryPlot)
                            writer.WriteNsIntValue3("c", "secondPiePt", point.GetIndex());
                    }
                    writer.CloseElement();
                }

                /// <summary>
                /// Reads a dLbls element.
                /// </summary>
                internal void LoadDataLabelsFromXml(ElementReader reader, ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.PointFormatter formatter, ChartContext group)
                {
                    ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.ReadState state = formatter.FormatState();
                    reader.ReadChildren(new ReaderCallback(() =>
                    {
                        switch (reader.GetLocalName())
                        {
                            case "dLbl":
                                LoadDataLabelsLoader(reader, formatter);
                                break;
                            // delete drops the series label; showLeaderLines and leaderLines go to
                            // the group.
                            case "delete":
                                MarkPointsChanged();
                                break;
                            case "showLeaderLines":
                            case "leaderLines":
                                group.ReadLeaderLines(reader);
                                break;
                            case "extLst":
                                reader.SkipElement();
                                break;
                            // Other children create the series label with Read-step defaults and
                            // are read into it through the shared state.
                            default:
                                GetOrCreateDataLabels(Step.Read).WriteLabelFormat(reader, state);
                                break;
                        }
                    }));
                }

                /// <summary>
                /// Writes dLbls when the series label or any point label in range is shown.
                /// </summary>
                internal void WriteDataLabelsXml(ElementWriter2 writer)
                {
                    // Slots past the value count are never written.
                    int count = Math.Min(GetPointCountValue(), GetPointsCount());
                    bool seriesShown = seriesLabel != null && seriesLabel.IsShown();
                    DataLabel seriesContext = seriesLabel != null ? seriesLabel.GetContext() : null;
                    // When the series label is hidden, the element is still written if any point
                    // label is shown.
                    bool write = seriesShown;
                    if (!write)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null && point.dataLabel != null && point.dataLabel.IsShown())
                            {
                                write = true;
                                break;
                            }
                        }
                    }
                    if (write)
                    {
                        writer.WriteStartNsElement("c", "dLbls");
                        for (int i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                DataLabelBase label = point.dataLabel;
                                if (label != null)
                                {
                                    DataLabel context = label.GetContext();
                                    // A point label is written only when it differs from the
                                    // series settings.
                                    if (seriesContext == null || !seriesContext.IsSameAs(context))
                                    {
                                        // writeFormat is true only when a series context exists
                                        // and the formatting differs.
                                        bool writeFormat = seriesContext != null && !seriesContext.AreFormattingsEqual(context);
                                        point.WriteLabel(writer, seriesContext, writeFormat);
                                    }
                                }
                            }
                        }
                        // A shown series label writes its settings and the group's leader lines;
                        // otherwise the series part is written as deleted.
                        if (seriesShown)
                        {
                            seriesLabel.WriteDataLabel(writer, null, false);
                            GetSeriesRef().WriteLeaderLines(writer);
                        }
                        else
                        {
                            // A hidden series with shown point labels marks the series part
                            // deleted.
                            writer.WriteBoolValueElementNs("c", "delete", true);
                        }
                        writer.CloseElement();
                    }
                }

                /// <summary>
                /// Reads one dLbl. idx must come first; children before it are ignored because no
                /// point is known yet.
                /// </summary>
                internal void LoadDataLabelsLoader(ElementReader reader, ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.PointFormatter formatter)
                {
                    DataPoint point = null;
                    ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.ReadState state = null;
                    reader.ReadChildren(new ReaderCallback(() =>
                    {
                        // idx picks or creates the point and registers it with the formatter.
                        if (reader.GetLocalName() == "idx")
                        {
                            // A second idx is reported but then still switches to the new point.
                            if (point != null)
                                reader.ReportError();
                            int index = reader.ReadIntVal();
                            if (!IsRecordIndex(index))
                            {
                                reader.ReportError();
                                return;
                            }
                            point = GetOrCreatePoint(index);
                            state = formatter.AddPoint(point).FormatState();
                            return;
                        }
                        // Later children are read into the point's own label.
                        if (point != null)
                            point.ReadLabelElement(reader, state);
                    }));
                    // A label that has not been customised is hidden once all children are read.
                    if (point != null)
                    {
                        PointDataLabel label = point.dataLabel;
                        if (label != null && !label.IsCustomized())
                            label.SetDataLabelVisible(false);
                    }
                    else
                    {
                        // A dLbl without idx is reported.
                        reader.ReportError();
                    }
                }

                /// <summary>
                /// Writes a dPt for each point in range whose style differs from the series.
                /// </summary>
                internal void WriteDataPointsXml(ElementWriter2 writer, ErrorBarFlags flags, bool defaultScale, double scale)
                {
                    SeriesStyle seriesStyle = GetSeriesOwner().GetStyle();
                    for (int count = Math.Min(GetPointCountValue(), GetPointsCount()), i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                            point.WriteXml(writer, flags, seriesStyle, defaultScale, scale);
                    }
                }

                /// <summary>
                /// Reads the second-plot bits. Bits are right-aligned in the byte array, so point i
                /// uses bit offset + i. Example: count 10 in 2 bytes gives offset (16 - 10) % 8 =
                /// 6, so point 0 is bit 6 of byte 0 and point 2 is bit 0 of byte 1.
                /// </summary>
                internal void ReadDataLabelBits(BiffRecordWriter reader)
                {
                    int count = reader.ReadUInt16();
                    byte[] bits = reader.ReadByteArray(reader.AvailableBytes());
                    // The offset skips unused leading bits of the first byte.
                    int offset = (bits.Length * 8 - count) % 8;
                    for (int i = 0; i < count; i++)
                    {
                        int bit = offset + i;
                        int byteIndex = bit / 8;
                        int shift = bit - byteIndex * 8;
                        // Bits are read from the high end: shifting left by shift and testing 128
                        // checks bit 7 - shift.
                        bool set = ((bits[byteIndex] << shift) & 128) != 0;
                        GetOrCreatePoint(i).secondaryPlot = set;
                    }
                }

                /// <summary>
                /// Writes the second-plot bits with the layout ReadDataLabelBits expects.
                /// </summary>
                internal void WriteDataLabelBits(BiffRecordWriter writer)
                {
                    writer.WriteRecordHeader(BiffRecordWriter.RecordType2.BopPopCustom);
                    // The count is limited to the rounded point count as well as the list.
                    int count = Math.Min(GetPointCountValue(), GetCustomPointCount());
                    writer.WriteUInt16(count);
                    // count / 8 + 1 bytes: 10 points take 2 bytes, and 8 points also take 2,
                    // leaving the second byte empty since the offset is then 0.
                    byte[] bits = new byte[count / 8 + 1];
                    // The same right-aligned offset as the reader, so a round trip keeps each flag
                    // at its point.
                    int offset = (bits.Length * 8 - count) % 8;
                    for (int i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null && point.secondaryPlot)
                        {
                            int bit = offset + i;
                            int byteIndex = bit / 8;
                            int shift = bit - byteIndex * 8;
                            // Sets bit 7 - shift in the byte.
                            bits[byteIndex] |= (byte)(128 >> shift);
                        }
                    }
                    writer.WriteByteArray(bits);
                    writer.FinishRecord();
                }

                /// <summary>
                /// Applies pending state once a style is in place.
                /// </summary>
                internal void ApplyPendingLabels()
                {
                    // For a series whose colours vary by category and whose series fill is
                    // overridden, each point up to the value count gets its own style, with one
                    // extra point when the group has pie settings.
                    if (record.owner.IsSeries() && IsVaryingByCategory())
                    {
                        SeriesStyle seriesStyle = GetSeriesOwner().GetStyle();
                        // An overridden series fill cannot be shared, so each point gets its own
                        // copy.
                        if (seriesStyle == null || seriesStyle.GetShapeFormat().get_FillIsOverridden())
                        {
                            // Pie settings add one more point to the count.
                            int count = GetSeriesOwner().ValuesRef().SeriesPointCount();
                            if (GetSeriesRef().HasPieSettings())
                                count++;
                            for (int i = 0; i < count; i++)
                                GetOrCreatePoint(i).EnsureStyle();
                        }
                    }
                    // Pending label state on the series style is turned into series label settings
                    // once.
                    SeriesStyle style = record.style;
                    SeriesState state = style.GetState();
                    if (state != SeriesState.None)
                    {
                        // ShowLabelAndPercent turns on both category names and percent.
                        bool labelAndPercent = (state & SeriesState.ShowLabelAndPercent) != 0;
                        bool showBubbleSize = (state & SeriesState.ShowBubbleSizes) != 0;
                        bool showCategory = labelAndPercent || (state & SeriesState.ShowLabel) != 0;
                        bool showPercent = labelAndPercent || (state & SeriesState.ShowPercent) != 0;
                        bool showValue = (state & SeriesState.ShowValue) != 0;
                        if (showBubbleSize | showPercent | showValue | showCategory)
                        {
                            // Category names select Start-step defaults; otherwise Read-step
                            // defaults are used.
                            Step step;
                            if (showCategory)
                                step = Step.Start;
                            else
                                step = Step.Read;
                            DataLabel context = GetOrCreateDataLabels(step).GetContext();
                            context.SetBubbleSizeShown(showBubbleSize);
                            context.SetCategoryNameShown(showCategory);
                            context.SetPercentShown(showPercent);
                            context.SetValueShown(showValue);
                        }
                        // The state is cleared so later calls do not apply it again.
                        style.SetState(SeriesState.None);
                    }
                }

                /// <summary>
                /// Writes the series style record, then point style records.
                /// </summary>
                internal void WritePointValues(BiffRecordWriter writer, int seriesIndex)
                {
                    ChartContext group = GetSeriesRef();
                    ChartKind kind = group.GetChartTypeKind();
                    // Pie and doughnut styles are written without the shape part.
                    bool writeShape = kind != ChartKind.Pie && kind != ChartKind.Doughnut;
                    SeriesStyle seriesStyle = GetSeriesOwner().GetStyle();
                    seriesStyle.WriteRecord(writer, seriesIndex, writeShape);
                    if (record.owner.IsSeries())
                    {
                        // Series in groups with HasDropLinesFlag write no point records.
                        if (group.GetChartTypeInfo().HasDropLinesFlag())
                            return;
                        // With colours varying by category, every index up to the rounded count
                        // writes GetPointLine's style if it has one, including temporary override
                        // styles.
                        if (IsVaryingByCategory())
                        {
                            for (int count = GetCustomPointCount(), i = 0; i < count; i++)
                            {
                                SeriesStyle style = GetPointLine(i, true, true, true);
                                if (style != null)
                                    style.WriteRecord(writer, seriesIndex, writeShape);
                            }
                            return;
                        }
                        // Otherwise only own point styles that differ from the series style are
                        // written.
                        for (int count = Math.Min(GetPointCountValue(), GetCustomPointCount()), i = 0; i < count; i++)
                        {
                            DataPoint point = pointList[i];
                            if (point != null)
                            {
                                SeriesStyle style = point.style;
                                if (style != null && !style.IsEqualTo(seriesStyle))
                                    style.WriteRecord(writer, seriesIndex, writeShape);
                            }
                        }
                    }
                }

                /// <summary>
                /// Writes label records: the series label when shown, at point index 65535, then
                /// point labels that differ from it.
                /// </summary>
                internal void WriteDataLabelsPointValues(BiffRecordWriter writer, int seriesIndex)
                {
                    DataLabel seriesContext = seriesLabel != null ? seriesLabel.GetContext() : null;
                    // A hidden series label writes nothing, but point labels are still compared
                    // with its context.
                    if (seriesContext != null && seriesLabel.IsShown())
                        seriesContext.WriteWithOptions(writer, Grade.E, seriesIndex, 65535);
                    for (int count = Math.Min(GetPointCountValue(), GetCustomPointCount()), i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                        {
                            DataLabel context = point.dataLabel != null ? point.dataLabel.GetContext() : null;
                            if (context != null)
                            {
                                // Point labels identical to the series label are skipped.
                                if (seriesContext == null || !seriesContext.IsSameAs(context))
                                    context.WriteWithOptions(writer, Grade.E, seriesIndex, point.index);
                            }
                        }
                    }
                }

                /// <summary>
                /// Writes point legend entries with their index, then the series entry at 65535.
                /// </summary>
                internal void WriteSeriesLayouts(BiffRecordWriter writer)
                {
                    int count = Math.Min(GetPointCountValue(), GetCustomPointCount());
                    // Groups with HasDropLinesFlag write only the series entry.
                    if (GetSeriesRef().GetChartTypeInfo().HasDropLinesFlag())
                        count = 0;
                    for (int i = 0; i < count; i++)
                    {
                        DataPoint point = pointList[i];
                        if (point != null)
                        {
                            ChartLegend.LegendEntry entry = point.legendEntry;
                            if (entry != null)
                                entry.WriteTo(writer, i);
                        }
                    }
                    // The series-level legend entry uses 65535 as its point index.
                    if (legendEntry != null)
                        legendEntry.WriteTo(writer, 65535);
                }

                /// <summary>
                /// Grows the list with null slots up to size.
                /// </summary>
                private void EnsureSize(int size)
                {
                    if (pointList.Count < size)
                    {
                        pointList.Capacity = size;
                        while (pointList.Count < size)
                            pointList.Add(null);
                    }
                }

                private void CheckWorksheet()
                {
                    GetChartBook().RequireWorksheet();
                }

                private void MarkDirty(CellEventKind kind, EffectFlags flags)
                {
                    GetChartBook().MarkDirty(kind, flags);
                }

                /// <summary>
                /// Releases the series label against the sheet and forgets it.
                /// </summary>
                private void DetachDataLabels(Worksheet2 sheet)
                {
                    if (seriesLabel != null)
                    {
                        seriesLabel.Detach(sheet);
                        seriesLabel = null;
                    }
                }

                private void DetachLegendEntry(Worksheet2 sheet)
                {
                    if (legendEntry != null)
                    {
                        legendEntry.Detach(sheet);
                        legendEntry = null;
                    }
                }

                /// <summary>
                /// Starts with no points, no series label, no legend entry and no temporary style.
                /// </summary>
                internal DataPointCollection(ChartRecord record)
                {
                    this.record = record;
                    pointList = new List<DataPoint>();
                    seriesLabel = null;
                    legendEntry = null;
                    tempStyle = null;
                }

                /// <summary>
                /// The series-level label. It never has custom text and uses the chart's default
                /// text format.
                /// </summary>
                internal class SeriesDataLabel : DataLabelBase
                {
                    private DataPointCollection points;

                    internal override ChartContext GetOwnerGroup()
                    {
                        return points.GetSeriesRef();
                    }

                    internal override CellFormat GetStyle(bool inherit)
                    {
                        return GetChart().GetDefaultTextFormat();
                    }

                    internal override string Text()
                    {
                        return null;
                    }

                    internal override bool HasCustomText()
                    {
                        return false;
                    }

                    internal override bool IsEnabled(bool value)
                    {
                        return false;
                    }

                    /// <summary>
                    /// On refresh, auto-update is disabled on all point labels before the label is
                    /// repositioned.
                    /// </summary>
                    internal override void Refresh2()
                    {
                        points.DisableLabelAutoUpdate();
                        SetPosition(CellEventKind.Format, EffectFlags.NoneEffect);
                    }

                    internal override void ApplyStyle(CellFormat format)
                    {
                    }

                    internal SeriesDataLabel(DataPointCollection points, DataLabel context) : base(context)
                    {
                        this.points = points;
                    }
                }
            }

            /// <summary>
            /// A label owned by one point; its text is built from that point's values.
            /// </summary>
            internal class PointDataLabel : DataLabelBase
            {
                private DataPoint point;

                internal override ChartContext GetOwnerGroup()
                {
                    return point.GetChartGroup();
                }

                /// <summary>
                /// When not inheriting and the series label is shown, the point label takes the
                /// series label's text body.
                /// </summary>
                internal override CellFormat GetStyle(bool inherit)
                {
                    if (!inherit)
                    {
                        DataLabelBase seriesLabel = point.owner.GetSeriesDataLabel();
                        if (seriesLabel != null && seriesLabel.IsShown())
                            return seriesLabel.GetContext().GetTextBody();
                    }
                    return GetChart().GetDefaultTextFormat();
                }

                /// <summary>
                /// Automatic text is built fresh from the point's cells.
                /// </summary>
                internal override string Text()
                {
                    return point.BuildLabelText(GetContext());
                }

                internal override bool HasCustomText()
                {
                    return true;
                }

                internal override bool IsEnabled(bool value)
                {
                    return false;
                }

                internal override void Refresh2()
                {
                    SetPosition(CellEventKind.Format, EffectFlags.NoneEffect);
                }

                internal override void ApplyStyle(CellFormat format)
                {
                }

                internal PointDataLabel(DataPoint point, DataLabel context) : base(context)
                {
                    this.point = point;
                }
            }
        }
    }

    /// <summary>
    /// Label rules shared by series, point and trendline labels. GetOwnerGroup tells which group's
    /// capabilities apply.
    /// </summary>
    internal abstract class DataLabelBase : ChartLabelBase
    {
        internal abstract ChartContext GetOwnerGroup();

        /// <summary>
        /// True when any of the four parts is on.
        /// </summary>
        internal bool HasAnyContent()
        {
            DataLabel context = GetContext();
            return context.IsValueShown() | context.IsCategoryNameShown() | context.IsPercentShown() | context.IsBubbleSizeShown();
        }

        /// <summary>
        /// Showing turns on the value only when no part is on, keeping an existing choice. Hiding
        /// turns off all four parts.
        /// </summary>
        internal void SetContentShown(bool show)
        {
            DataLabel context = GetContext();
            if (show)
            {
                if (!HasAnyContent())
                    context.SetValueShown(true);
            }
            else
            {
                context.SetBubbleSizeShown(false);
                context.SetPercentShown(false);
                context.SetCategoryNameShown(false);
                context.SetValueShown(false);
            }
        }

        /// <summary>
        /// A label is shown when any part is on or when it is not deleted.
        /// </summary>
        internal bool IsShown()
        {
            return HasAnyContent() || !IsDeleted();
        }

        /// <summary>
        /// Showing a deleted label turns on at least the value part. Hiding marks it deleted, turns
        /// all parts off and sets text formatted.
        /// </summary>
        internal void SetDataLabelVisible(bool visible)
        {
            if (visible)
            {
                if (IsDeleted())
                    SetContentShown(true);
                GetContext().SetTextFormatted(false);
                return;
            }
            // The label is marked deleted before its parts are cleared.
            SetDeleted2(true);
            SetContentShown(false);
            GetContext().SetTextFormatted(true);
        }

        /// <summary>
        /// After a type change, a position the group rejects falls back to Automatic, and
        /// bubble-size or percent parts are turned off where the group lacks them.
        /// </summary>
        internal void ApplyChartType(ChartType type)
        {
            ChartContext group = GetOwnerGroup();
            if (!group.IsDataLabelPositionValid(GetContext().GetPosition()))
                GetContext().SetPosition(DataLabelPosition.Automatic);
            if (!group.SupportsFeature(Size2.Tiny))
                GetContext().SetBubbleSizeShown(false);
            if (!group.SupportsFeature(Size2.Medium))
                GetContext().SetPercentShown(false);
        }

        /// <summary>
        /// A manually placed label reports Custom when allowCustom is set; Automatic resolves to
        /// the group's default position.
        /// </summary>
        internal DataLabelPosition GetEffectivePosition(bool allowCustom)
        {
            DataLabelPosition position = GetContext().GetPosition();
            if (allowCustom && !GetContext().GetTextProperties().IsAutoPosition())
                position = DataLabelPosition.Custom;
            else if (position == DataLabelPosition.Automatic)
                position = GetOwnerGroup().GetDataLabelPosition();
            return position;
        }

        /// <summary>
        /// Marks the label deleted and shows content, then commits and clears the stored content.
        /// </summary>
        internal void ResetAutoText()
        {
            SetDeleted2(true);
            SetContentShown(true);
            Commit();
            ClearContent();
        }

        /// <summary>
        /// Runs between BeginEdit and Refresh2. Turning automatic text on resets it; turning it off
        /// on a deleted label stores the current generated text as fixed text.
        /// </summary>
        internal void SetAutoText(bool autoText)
        {
            BeginEdit();
            if (autoText)
                ResetAutoText();
            else if (IsDeleted())
                ApplyText(Text());
            Refresh2();
        }

        /// <summary>
        /// validate false is used when a series change is copied to point labels.
        /// </summary>
        internal void SetOrientation(int orientation, bool validate)
        {
            if (validate)
                ChartPositionHelper.ValidateOrientation(orientation);
            GetContext().SetRotationDegrees(orientation);
        }

        /// <summary>
        /// With validate, the position must also be valid for the group, or the call throws.
        /// Setting a position always re-enables automatic placement.
        /// </summary>
        internal void SetLabelPosition(DataLabelPosition position, bool validate)
        {
            if (validate)
            {
                ChartPositionHelper.ValidateDataLabelPosition(position);
                if (!GetOwnerGroup().IsDataLabelPositionValid(position))
                    ChartPositionHelper.ThrowInvalidChartType();
            }
            GetContext().SetPosition(position);
            GetContext().GetTextProperties().SetAutoPosition(true);
        }

        /// <summary>
        /// Throws when the group lacks the part. Tiny is bubble size, Small category name, Medium
        /// percent and Huge value.
        /// </summary>
        internal void SetShown(Size2 part, bool value)
        {
            if (!GetOwnerGroup().SupportsFeature(part))
                ChartPositionHelper.ThrowInvalidChartType();
            switch (part)
            {
                case Size2.Tiny:
                    GetContext().SetBubbleSizeShown(value);
                    return;
                case Size2.Small:
                    GetContext().SetCategoryNameShown(value);
                    return;
                case Size2.Medium:
                    GetContext().SetPercentShown(value);
                    return;
                case Size2.Huge:
                    GetContext().SetValueShown(value);
                    return;
                // Big changes nothing.
                case Size2.Big:
                    return;
                default:
                    return;
            }
        }

        internal DataLabelBase(DataLabel context) : base(context)
        {
        }
    }

    /// <summary>
    /// One error-bar entry: its position, type, end cap and amount, plus its own ChartRecord, whose
    /// categories or values reference holds custom values.
    /// </summary>
    internal class SeriesFormatting : IResourceLookup
    {
        private FormatCache owner;
        private ChartRecord record;
        /// <summary>
        /// Before is X plus, At is X minus, After is Y plus and Beyond is Y minus, as FormatCache
        /// uses them.
        /// </summary>
        private Position3 position;
        private ErrorBarType errorBarType;
        private EndStyleCap endStyle;
        private double amount;

        internal ChartFormat GetFormat()
        {
            return GetStyle().GetShapeFormat();
        }

        internal SeriesStyle GetStyle()
        {
            return record.GetStyle();
        }

        /// <summary>
        /// X entries keep custom values in the categories reference and Y entries in the values
        /// reference; other positions give null.
        /// </summary>
        internal ChartSeriesReference GetValuesRef()
        {
            switch (position)
            {
                case Position3.Before:
                case Position3.At:
                    return record.CategoriesRef();
                case Position3.After:
                case Position3.Beyond:
                    return record.ValuesRef();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Refreshes cached values before returning the reference.
        /// </summary>
        internal ChartSeriesReference GetRefreshedValuesRef()
        {
            ChartSeriesReference values = GetValuesRef();
            values.RefreshSeriesCache();
            return values;
        }

        /// <summary>
        /// Releases the record against the sheet and drops the links to it and to the container.
        /// </summary>
        internal void Detach(Worksheet2 sheet)
        {
            record.Detach(sheet);
            record = null;
            owner = null;
        }

        internal EndStyleCap GetEndStyle()
        {
            return endStyle;
        }

        internal void SetEndStyle(EndStyleCap value)
        {
            endStyle = value;
        }

        internal Position3 GetPosition()
        {
            return position;
        }

        internal ErrorBarType GetErrorBarType()
        {
            return errorBarType;
        }

        internal void SetErrorBarType(ErrorBarType value)
        {
            errorBarType = value;
        }

        internal double GetAmount()
        {
            return amount;
        }

        internal void SetAmount(double value)
        {
            amount = value;
        }

        internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
        {
            record.ApplyStyleSheet(visitor);
        }

        internal void ReleaseEventHandlers()
        {
            record.ReleaseEventHandlers();
        }

        /// <summary>
        /// Reads the type and end cap, skips one byte, reads the amount if valid, then a count.
        /// </summary>
        internal void ReadErrorBarData(BiffRecordWriter reader)
        {
            errorBarType = (ErrorBarType)reader.ReadByte();
            endStyle = (EndStyleCap)reader.ReadByte();
            reader.SkipBytes(1);
            reader.ReadDoubleIfValid(ref amount);
            int count = reader.ReadUInt16();
            // Only custom bars apply the count, as the data mode of their values reference.
            if (errorBarType == ErrorBarType.Custom)
                GetValuesRef().SetDataMode(Anchor.Page, count);
        }

        /// <summary>
        /// Writes the parent link, then the error bar's own settings.
        /// </summary>
        void IResourceLookup.WriteLink(BiffRecordWriter writer)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SerParent);
            // The parent series is written as its list position plus one, so the first series is
            // 1.
            writer.WriteUInt16(owner.GetParentSeries().GetPositionIndex() + 1);
            writer.FinishRecord();
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SerAuxErrBar);
            writer.WriteByte((byte)position);
            writer.WriteByte((byte)errorBarType);
            writer.WriteByte((byte)endStyle);
            // A constant byte is written here, matching the byte ReadErrorBarData skips.
            writer.WriteByte(1);
            writer.WriteDouble(amount);
            // Custom bars write their rounded point count; other types write 1.
            if (errorBarType == ErrorBarType.Custom)
                writer.WriteUInt16(GetRefreshedValuesRef().RoundedPointCount());
            else
                writer.WriteUInt16(1);
            writer.FinishRecord();
        }

        string IResourceLookup.GetName(int index)
        {
            return null;
        }

        /// <summary>
        /// Error bar references always report View and Medium.
        /// </summary>
        void IResourceLookup.GetAxisOptions(Source source, out Permissions permissions, out Density density)
        {
            permissions = Permissions.View;
            density = Density.Medium;
        }

        bool IResourceLookup.IsSeries()
        {
            return false;
        }

        /// <summary>
        /// Only the categories (Web) and values (File) references are used by error bars.
        /// </summary>
        bool IResourceLookup.IsSourceAllowed(Source source)
        {
            if (source == Source.Clipboard)
                return false;
            return source == Source.Web || source == Source.File;
        }

        Month2 IResourceLookup.GetLayoutKind()
        {
            return Month2.February;
        }

        /// <summary>
        /// The group comes from the parent series.
        /// </summary>
        ChartContext IResourceLookup.GetChartGroup()
        {
            return owner.GetParentSeries().GetSeriesGroup();
        }

        /// <summary>
        /// Copies the record through args, then the settings.
        /// </summary>
        private void CopyFrom(SeriesFormatting source, FormulaNodes.ChartEventArgs args)
        {
            record.CopyFrom(source.record, args);
            endStyle = source.endStyle;
            position = source.position;
            errorBarType = source.errorBarType;
            amount = source.amount;
        }

        /// <summary>
        /// A new entry starts as fixed value with a cap and amount 0.
        /// </summary>
        private void Initialize(Position3 position)
        {
            this.position = position;
            errorBarType = ErrorBarType.FixedValue;
            endStyle = EndStyleCap.Cap;
            amount = 0d;
        }

        /// <summary>
        /// Custom bars store the formula in their reference; other types blank it.
        /// </summary>
        private void SetValues(double amount, string values)
        {
            this.amount = amount;
            if (errorBarType == ErrorBarType.Custom)
            {
                GetValuesRef().SetFormula(values, false);
                return;
            }
            GetValuesRef().ClearToBlank();
        }

        /// <summary>
        /// The entry registers as the record's owner so the record's name and link callbacks reach
        /// it.
        /// </summary>
        internal SeriesFormatting(FormatCache owner, ChartRecord record)
        {
            this.owner = owner;
            this.record = record;
            this.record.SetOwner(this);
        }

        /// <summary>
        /// Holds at most one entry per position slot, at index position minus one; empty slots are
        /// null. It is also the public IErrorBars and a fill-settings source.
        /// </summary>
        internal class FormatCache : ChartFormat.ChartFillSettings.IFormatItemSource, IErrorBars
        {
            private ChartRecords parentSeries;
            /// <summary>
            /// Slot order follows the position value, not the order entries were added.
            /// </summary>
            private List<SeriesFormatting> errorBarList;
            /// <summary>
            /// The same id scheme as DataPointCollection: 0 means none issued yet.
            /// </summary>
            private long formatId;
            private long nextFormatId;

            /// <summary>
            /// The end cap is read from the first entry; setting it changes all entries.
            /// </summary>
            EndStyleCap IErrorBars.EndStyle
            {
                get
                {
                    // Reads the first non-null entry.
                    return GetFirstErrorBar().GetEndStyle();
                }
                set
                {
                    // Requires a worksheet, then validates the value.
                    EnsureWorkbookErrorBars();
                    ChartPositionHelper.ValidateEndStyleCap(value);
                    for (int count = errorBarList.Count, i = 0; i < count; i++)
                    {
                        SeriesFormatting entry = errorBarList[i];
                        if (entry != null)
                            entry.SetEndStyle(value);
                    }
                    NotifyErrorBarChange(CellEventKind.ErrorBars, EffectFlags.NoneEffect);
                }
            }

            IChartFormat IErrorBars.Format
            {
                get
                {
                    // Tiny covers all entries.
                    return GetErrorBarFormat(Scale.Tiny);
                }
            }

            internal ChartAdapter GetErrorBarChartBook()
            {
                return parentSeries.GetChartData();
            }

            internal int GetErrorBarCount()
            {
                return errorBarList.Count;
            }

            /// <summary>
            /// The first non-null slot, or null when the container has no entries.
            /// </summary>
            internal SeriesFormatting GetFirstErrorBar()
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                        return entry;
                }
                return null;
            }

            internal List<SeriesFormatting> GetErrorBarList()
            {
                return errorBarList;
            }

            internal ChartRecords GetParentSeries()
            {
                return parentSeries;
            }

            ChartAdapter ChartFormat.ChartFillSettings.IFormatItemSource.UseLegacyLayout()
            {
                return GetErrorBarChartBook();
            }

            /// <summary>
            /// Issues a new id when the current one is 0.
            /// </summary>
            long ChartFormat.ChartFillSettings.IFormatItemSource.IsLayoutLoaded()
            {
                if (formatId != 0L)
                    return formatId;
                long id = nextFormatId + 1L;
                nextFormatId = id;
                formatId = id;
                return id;
            }

            /// <summary>
            /// Tiny includes all entries, Small only X and Normal only Y.
            /// </summary>
            void ChartFormat.ChartFillSettings.IFormatItemSource.FillItems(List<ChartFormat> items, Scale scale)
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                    {
                        bool include = false;
                        switch (entry.GetPosition())
                        {
                            case Position3.Before:
                            case Position3.At:
                                include = scale == Scale.Tiny || scale == Scale.Small;
                                break;
                            case Position3.After:
                            case Position3.Beyond:
                                include = scale == Scale.Tiny || scale == Scale.Normal;
                                break;
                        }
                        if (include)
                            items.Add(entry.GetFormat());
                    }
                }
            }

            void ChartFormat.ChartFillSettings.IFormatItemSource.ChangeState(MarkerStyle2 markerStyle, Scale scale)
            {
            }

            /// <summary>
            /// Null when there is no entry for that scale.
            /// </summary>
            internal ChartFormat.ChartFillSettings GetErrorBarFormat(Scale scale)
            {
                if (HasErrorBarsInDirection(scale))
                    return new ChartFormat.ChartFillSettings(this, scale);
                return null;
            }

            /// <summary>
            /// Forces a new id on the next request after the entries change.
            /// </summary>
            private void ResetDirtyFlag()
            {
                formatId = 0L;
            }

            [System.Diagnostics.Conditional("DEBUG")]
            internal void DebugValidate()
            {
            }

            /// <summary>
            /// Detaches every entry against the sheet and drops the list and parent; the container
            /// is unusable afterwards.
            /// </summary>
            internal void ReleaseErrorBars(Worksheet2 sheet)
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                        entry.Detach(sheet);
                }
                errorBarList.Clear();
                errorBarList = null;
                parentSeries = null;
            }

            /// <summary>
            /// Removes one slot's entry if it exists.
            /// </summary>
            internal void RemoveErrorBarEntry(Position3 position)
            {
                // The slot index is the position value minus one; slots beyond the list are
                // ignored.
                int index = (int)position - 1;
                if (index < GetErrorBarCount())
                {
                    SeriesFormatting entry = errorBarList[index];
                    if (entry != null)
                    {
                        entry.Detach(GetErrorBarChartBook().GetWorksheet());
                        errorBarList[index] = null;
                        ResetDirtyFlag();
                    }
                }
            }

            /// <summary>
            /// Removes both entries of a direction.
            /// </summary>
            internal void RemoveErrorBarsForDirection(ErrorBarDirection direction)
            {
                switch (direction)
                {
                    case ErrorBarDirection.Y:
                        RemoveErrorBarEntry(Position3.Beyond);
                        RemoveErrorBarEntry(Position3.After);
                        return;
                    case ErrorBarDirection.X:
                        RemoveErrorBarEntry(Position3.At);
                        RemoveErrorBarEntry(Position3.Before);
                        return;
                }
            }

            internal void WriteErrorBarValues(FormulaNodes.NodeVisitor visitor)
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                        entry.ApplyStyleSheet(visitor);
                }
            }

            internal void ResetErrorBarValues()
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                        entry.ReleaseEventHandlers();
                }
            }

            /// <summary>
            /// Rebuilds the slot list as copies, keeping null slots in place.
            /// </summary>
            internal void CopyErrorBarsFrom(FormatCache source, FormulaNodes.ChartEventArgs args)
            {
                errorBarList.Clear();
                List<SeriesFormatting> sourceList = source.errorBarList;
                int count = sourceList.Count;
                errorBarList.Capacity = count;
                for (int i = 0; i < count; i++)
                {
                    SeriesFormatting sourceEntry = sourceList[i];
                    SeriesFormatting entry = null;
                    if (sourceEntry != null)
                    {
                        entry = CreateErrorBarSeries();
                        entry.CopyFrom(sourceEntry, args);
                    }
                    errorBarList.Add(entry);
                }
                ResetDirtyFlag();
            }

            /// <summary>
            /// Clears each entry record's new-style flag and applies its pending labels.
            /// </summary>
            internal void WriteErrorBarsToXml()
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                        entry.record.ApplyDefaultStyle(null);
                }
            }

            /// <summary>
            /// Refreshes each entry's used reference.
            /// </summary>
            internal void RefreshReferences()
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                        entry.GetValuesRef().RefreshSeriesCache();
                }
            }

            /// <summary>
            /// Finds the plus and minus entries of a direction and reports what they hold. Example:
            /// with only a Beyond entry and direction Y, include is MinusValues and type, end cap
            /// and amount come from that entry.
            /// </summary>
            internal void GetErrorBarParameters(ErrorBarDirection direction, ref ErrorBarInclude include, ref ErrorBarType type, ref EndStyleCap endStyle, ref double amount, ref string plusValues, ref string minusValues)
            {
                SeriesFormatting plus = null;
                SeriesFormatting minus = null;
                int count = errorBarList.Count;
                for (int i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry == null)
                        continue;
                    switch (entry.GetPosition())
                    {
                        case Position3.Before:
                            if (direction == ErrorBarDirection.X)
                                plus = entry;
                            break;
                        case Position3.At:
                            if (direction == ErrorBarDirection.X)
                                minus = entry;
                            break;
                        case Position3.After:
                            if (direction == ErrorBarDirection.Y)
                                plus = entry;
                            break;
                        case Position3.Beyond:
                            if (direction == ErrorBarDirection.Y)
                                minus = entry;
                            break;
                    }
                }
                bool hasPlus = plus != null;
                bool hasMinus = minus != null;
                // Nothing is changed when the direction has no entries.
                if (hasPlus | hasMinus)
                {
                    // The plus entry supplies type and end cap when both exist.
                    SeriesFormatting first = hasPlus ? plus : minus;
                    if (hasPlus & hasMinus)
                        include = ErrorBarInclude.Both;
                    else if (hasPlus)
                        include = ErrorBarInclude.PlusValues;
                    else
                        include = ErrorBarInclude.MinusValues;
                    type = first.GetErrorBarType();
                    endStyle = first.GetEndStyle();
                    // Amount is reported for percent, fixed value and standard deviation; custom
                    // bars report their ranges instead.
                    switch (type)
                    {
                        case ErrorBarType.Percent:
                        case ErrorBarType.FixedValue:
                        case ErrorBarType.StDev:
                            amount = first.GetAmount();
                            break;
                        case ErrorBarType.Custom:
                            if (hasPlus)
                                plusValues = plus.GetValuesRef().GetFormulaText();
                            if (hasMinus)
                                minusValues = minus.GetValuesRef().GetFormulaText();
                            break;
                    }
                }
            }

            /// <summary>
            /// True when any slot holds an entry.
            /// </summary>
            internal bool HasErrorBarEntries()
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    if (errorBarList[i] != null)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Tiny means any entry, Small X only and Normal Y only.
            /// </summary>
            internal bool HasErrorBarsInDirection(Scale scale)
            {
                switch (scale)
                {
                    case Scale.Tiny:
                        return HasErrorBarEntries();
                    case Scale.Small:
                        return HasErrorBarsForDirection(ErrorBarDirection.X);
                    case Scale.Normal:
                        return HasErrorBarsForDirection(ErrorBarDirection.Y);
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Before and At count as X; After and Beyond count as Y.
            /// </summary>
            internal bool HasErrorBarsForDirection(ErrorBarDirection direction)
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                    {
                        switch (entry.GetPosition())
                        {
                            case Position3.Before:
                            case Position3.At:
                                if (direction == ErrorBarDirection.X)
                                    return true;
                                break;
                            case Position3.After:
                            case Position3.Beyond:
                                if (direction == ErrorBarDirection.Y)
                                    return true;
                                break;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Pads the list to cover the slot. A new entry is created only when the slot is empty.
            /// </summary>
            internal SeriesFormatting GetOrCreateEntry(Position3 position, ChartRecord entryRecord)
            {
                int index = (int)position - 1;
                ResizeErrorBars(index + 1);
                SeriesFormatting entry = errorBarList[index];
                // An occupied slot keeps its entry, and the supplied record is not used.
                if (entry == null)
                {
                    entry = new SeriesFormatting(this, entryRecord);
                    entry.Initialize(position);
                    errorBarList[index] = entry;
                    ResetDirtyFlag();
                }
                return entry;
            }

            /// <summary>
            /// Creates or removes the plus and minus entries for one direction and returns those
            /// created or updated. assignValues false skips amounts and ranges, as in loading.
            /// </summary>
            internal List<SeriesFormatting> BuildErrorBarEntries(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, double amount, string plusValues, string minusValues, bool assignValues)
            {
                List<SeriesFormatting> entries = new List<SeriesFormatting>();
                // None removes both entries of the direction.
                if (include == ErrorBarInclude.None)
                {
                    RemoveErrorBarsForDirection(direction);
                }
                else
                {
                    // Y uses Beyond for minus and After for plus; X uses At for minus and Before
                    // for plus.
                    switch (direction)
                    {
                        case ErrorBarDirection.Y:
                            {
                                bool minus = true;
                                bool plus = true;
                                switch (include)
                                {
                                    case ErrorBarInclude.PlusValues:
                                        minus = false;
                                        break;
                                    case ErrorBarInclude.MinusValues:
                                        plus = false;
                                        break;
                                }
                                // An excluded sign removes its entry, so switching from Both to
                                // PlusValues drops the minus bar.
                                if (minus)
                                {
                                    SeriesFormatting entry = CreateErrorBarEntry(Position3.Beyond, type);
                                    if (assignValues)
                                        entry.SetValues(amount, minusValues);
                                    entries.Add(entry);
                                }
                                else
                                {
                                    RemoveErrorBarEntry(Position3.Beyond);
                                }
                                if (plus)
                                {
                                    SeriesFormatting entry = CreateErrorBarEntry(Position3.After, type);
                                    if (assignValues)
                                        entry.SetValues(amount, plusValues);
                                    entries.Add(entry);
                                }
                                else
                                {
                                    RemoveErrorBarEntry(Position3.After);
                                }
                                break;
                            }
                        case ErrorBarDirection.X:
                            {
                                bool minus = true;
                                bool plus = true;
                                switch (include)
                                {
                                    case ErrorBarInclude.PlusValues:
                                        minus = false;
                                        break;
                                    case ErrorBarInclude.MinusValues:
                                        plus = false;
                                        break;
                                }
                                if (minus)
                                {
                                    SeriesFormatting entry = CreateErrorBarEntry(Position3.At, type);
                                    if (assignValues)
                                        entry.SetValues(amount, minusValues);
                                    entries.Add(entry);
                                }
                                else
                                {
                                    RemoveErrorBarEntry(Position3.At);
                                }
                                if (plus)
                                {
                                    SeriesFormatting entry = CreateErrorBarEntry(Position3.Before, type);
                                    if (assignValues)
                                        entry.SetValues(amount, plusValues);
                                    entries.Add(entry);
                                }
                                else
                                {
                                    RemoveErrorBarEntry(Position3.Before);
                                }
                                break;
                            }
                    }
                }
                return entries;
            }

            /// <summary>
            /// Reads one errBars element. Entries are built when errValType arrives, using the
            /// direction and sign read so far; spPr, val, plus, minus and noEndCap apply only to
            /// those entries.
            /// </summary>
            internal void LoadErrorBarXml(ElementReader reader, ChartContext group, SeriesChartGroup chartGroupType)
            {
                bool horizontal = group.IsHorizontalBar();
                bool allowX;
                // X is allowed for bubble, scatter and horizontal bars.
                if (chartGroupType == SeriesChartGroup.Bubble || chartGroupType == SeriesChartGroup.Scatter)
                    allowX = true;
                else
                    allowX = horizontal;
                // Stays null until errValType is read; it is reported if still null at the end.
                List<SeriesFormatting> entries = null;
                ErrorBarDirection direction = ErrorBarDirection.Y;
                ErrorBarInclude include = ErrorBarInclude.Both;
                ErrorBarType type = ErrorBarType.FixedValue;
                reader.ReadChildren(new ReaderCallback(() =>
                {
                    switch (reader.GetLocalName())
                    {
                        case "errBarType":
                            switch (reader.ReadStringVal("both"))
                            {
                                case "both":
                                    include = ErrorBarInclude.Both;
                                    break;
                                case "minus":
                                    include = ErrorBarInclude.MinusValues;
                                    break;
                                case "plus":
                                    include = ErrorBarInclude.PlusValues;
                                    break;
                                default:
                                    reader.ReportError();
                                    break;
                            }
                            break;
                        // Shape properties are read into the first entry, and the other entries
                        // copy them.
                        case "spPr":
                            if (entries != null)
                            {
                                ChartFormat first = null;
                                for (int i = 0; i < entries.Count; i++)
                                {
                                    SeriesFormatting entry = entries[i];
                                    if (first == null)
                                    {
                                        first = entry.GetFormat();
                                        first.ReadShapeDefaults(reader);
                                    }
                                    else
                                    {
                                        entry.GetFormat().CopyFrom(first);
                                    }
                                }
                            }
                            break;
                        // Builds the entries using the current direction and sign.
                        case "errValType":
                            switch (reader.ReadStringVal("fixedVal"))
                            {
                                case "cust":
                                    type = ErrorBarType.Custom;
                                    break;
                                case "fixedVal":
                                    type = ErrorBarType.FixedValue;
                                    break;
                                case "percentage":
                                    type = ErrorBarType.Percent;
                                    break;
                                case "stdDev":
                                    type = ErrorBarType.StDev;
                                    break;
                                case "stdErr":
                                    type = ErrorBarType.StError;
                                    break;
                                default:
                                    reader.ReportError();
                                    break;
                            }
                            // Amounts and ranges are filled by later children.
                            entries = BuildErrorBarEntries(direction, include, type, 0d, null, null, false);
                            break;
                        case "extLst":
                            reader.SkipElement();
                            break;
                        // An x direction is reported where X is not allowed.
                        case "errDir":
                            switch (reader.ReadValue())
                            {
                                case "x":
                                    if (allowX)
                                        direction = ErrorBarDirection.X;
                                    else
                                        reader.ReportError();
                                    break;
                                case "y":
                                    direction = ErrorBarDirection.Y;
                                    break;
                                default:
                                    reader.ReportError();
                                    break;
                            }
                            // Horizontal bars store their bars as Y; WriteErrorBarXml writes them
                            // back as x.
                            if (horizontal)
                                direction = ErrorBarDirection.Y;
                            break;
                        // val sets the amount on percent, fixed and standard-deviation entries. It
                        // is reported when none of the entries takes an amount.
                        case "val":
                            if (entries != null)
                            {
                                bool assigned = false;
                                double value = reader.ReadDoubleVal();
                                for (int i = 0; i < entries.Count; i++)
                                {
                                    SeriesFormatting entry = entries[i];
                                    switch (entry.GetErrorBarType())
                                    {
                                        case ErrorBarType.Percent:
                                        case ErrorBarType.FixedValue:
                                        case ErrorBarType.StDev:
                                            entry.SetAmount(value);
                                            assigned = true;
                                            break;
                                    }
                                }
                                // Custom and standard-error bars have no amount, so val is
                                // reported for them.
                                if (!assigned)
                                    reader.ReportError();
                            }
                            break;
                        // minus feeds custom X minus or Y minus entries, and is skipped when none
                        // exists.
                        case "minus":
                            if (entries != null)
                            {
                                int read = 0;
                                for (int i = 0; i < entries.Count; i++)
                                {
                                    SeriesFormatting entry = entries[i];
                                    if (entry.GetErrorBarType() == ErrorBarType.Custom)
                                    {
                                        Position3 position = entry.GetPosition();
                                        if (position == Position3.At || position == Position3.Beyond)
                                        {
                                            entry.GetValuesRef().ReadNumericData(reader, Lock.Locked);
                                            read++;
                                        }
                                    }
                                }
                                // Skipped when there is no custom entry to take the values.
                                if (read == 0)
                                    reader.SkipElement();
                            }
                            break;
                        // A true toggle removes the cap on every built entry.
                        case "noEndCap":
                            if (entries != null && reader.ReadToggleElement())
                            {
                                for (int i = 0; i < entries.Count; i++)
                                    entries[i].SetEndStyle(EndStyleCap.NoCap);
                            }
                            break;
                        case "plus":
                            if (entries != null)
                            {
                                int read = 0;
                                for (int i = 0; i < entries.Count; i++)
                                {
                                    SeriesFormatting entry = entries[i];
                                    if (entry.GetErrorBarType() == ErrorBarType.Custom)
                                    {
                                        Position3 position = entry.GetPosition();
                                        if (position == Position3.Before || position == Position3.After)
                                        {
                                            entry.GetValuesRef().ReadNumericData(reader, Lock.Locked);
                                            read++;
                                        }
                                    }
                                }
                                if (read == 0)
                                    reader.SkipElement();
                            }
                            break;
                        default:
                            reader.SkipElement();
                            break;
                    }
                }));
                // An errBars element without errValType builds no entries and is reported.
                if (entries == null)
                    reader.ReportError();
            }

            /// <summary>
            /// Groups entries by direction and writes one errBars element for each direction that
            /// has entries.
            /// </summary>
            internal void WriteErrorBarsXml(ElementWriter2 writer, ChartContext group)
            {
                SeriesFormatting xEntry = null;
                SeriesFormatting xPlus = null;
                SeriesFormatting xMinus = null;
                SeriesFormatting yEntry = null;
                SeriesFormatting yPlus = null;
                SeriesFormatting yMinus = null;
                ErrorBarInclude xInclude = ErrorBarInclude.None;
                ErrorBarInclude yInclude = ErrorBarInclude.None;
                // The last non-null entry of a direction in slot order supplies its type, end cap,
                // amount and format.
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry == null)
                        continue;
                    switch (entry.GetPosition())
                    {
                        case Position3.Before:
                            xEntry = xPlus = entry;
                            xInclude = xInclude == ErrorBarInclude.None ? ErrorBarInclude.PlusValues : ErrorBarInclude.Both;
                            break;
                        case Position3.At:
                            xEntry = xMinus = entry;
                            xInclude = xInclude == ErrorBarInclude.None ? ErrorBarInclude.MinusValues : ErrorBarInclude.Both;
                            break;
                        case Position3.After:
                            yEntry = yPlus = entry;
                            yInclude = yInclude == ErrorBarInclude.None ? ErrorBarInclude.PlusValues : ErrorBarInclude.Both;
                            break;
                        case Position3.Beyond:
                            yEntry = yMinus = entry;
                            yInclude = yInclude == ErrorBarInclude.None ? ErrorBarInclude.MinusValues : ErrorBarInclude.Both;
                            break;
                    }
                }
                // X is written before Y.
                WriteErrorBarXml(writer, group, ErrorBarDirection.X, xInclude, xEntry, xPlus, xMinus);
                WriteErrorBarXml(writer, group, ErrorBarDirection.Y, yInclude, yEntry, yPlus, yMinus);
            }

            /// <summary>
            /// Writes one errBars element when include is not None.
            /// </summary>
            private void WriteErrorBarXml(ElementWriter2 writer, ChartContext group, ErrorBarDirection direction, ErrorBarInclude include, SeriesFormatting entry, SeriesFormatting plusEntry, SeriesFormatting minusEntry)
            {
                if (include != ErrorBarInclude.None)
                {
                    writer.WriteStartNsElement("c", "errBars");
                    // Horizontal bars always write the direction as x.
                    if (group.IsHorizontalBar())
                        direction = ErrorBarDirection.X;
                    string directionName;
                    switch (direction)
                    {
                        case ErrorBarDirection.Y:
                            directionName = "y";
                            break;
                        default:
                            directionName = "x";
                            break;
                    }
                    writer.WriteNsValueElement("c", "errDir", directionName);
                    bool hasPlus = false;
                    bool hasMinus = false;
                    string includeName;
                    switch (include)
                    {
                        case ErrorBarInclude.MinusValues:
                            includeName = "minus";
                            hasMinus = true;
                            break;
                        case ErrorBarInclude.PlusValues:
                            includeName = "plus";
                            hasPlus = true;
                            break;
                        default:
                            includeName = "both";
                            hasMinus = true;
                            hasPlus = true;
                            break;
                    }
                    writer.WriteNsValueElement("c", "errBarType", includeName);
                    bool writeValue = false;
                    bool writePlus = false;
                    bool writeMinus = false;
                    string typeName;
                    // Type names match those LoadErrorBarXml reads.
                    switch (entry.GetErrorBarType())
                    {
                        case ErrorBarType.Percent:
                            typeName = "percentage";
                            writeValue = true;
                            break;
                        case ErrorBarType.FixedValue:
                            typeName = "fixedVal";
                            writeValue = true;
                            break;
                        case ErrorBarType.StDev:
                            typeName = "stdDev";
                            writeValue = true;
                            break;
                        // Standard error writes neither an amount nor ranges.
                        case ErrorBarType.StError:
                            typeName = "stdErr";
                            break;
                        // Custom bars write ranges for the signs present.
                        default:
                            typeName = "cust";
                            writePlus = hasPlus;
                            writeMinus = hasMinus;
                            break;
                    }
                    writer.WriteNsValueElement("c", "errValType", typeName);
                    // noEndCap is always written, true only for NoCap.
                    writer.WriteBoolValueElementNs("c", "noEndCap", entry.GetEndStyle() == EndStyleCap.NoCap);
                    if (writePlus)
                        plusEntry.GetRefreshedValuesRef().WriteData(writer, Lock.Locked, "plus");
                    if (writeMinus)
                        minusEntry.GetRefreshedValuesRef().WriteData(writer, Lock.Locked, "minus");
                    if (writeValue)
                        writer.WriteNsDoubleValue("c", "val", entry.GetAmount());
                    // The shape format is written last.
                    entry.GetFormat().WriteShapeDefaults(writer);
                    writer.CloseElement();
                }
            }

            /// <summary>
            /// Continues the running record index across entries, as in
            /// SeriesCollection.WriteSeriesValues.
            /// </summary>
            internal int WriteErrorBarIndices(BiffRecordWriter writer, int index)
            {
                for (int count = errorBarList.Count, i = 0; i < count; i++)
                {
                    SeriesFormatting entry = errorBarList[i];
                    if (entry != null)
                    {
                        entry.record.WriteRecords(writer, index);
                        index++;
                    }
                }
                return index;
            }

            /// <summary>
            /// Grows the slot list with nulls up to size.
            /// </summary>
            private void ResizeErrorBars(int size)
            {
                if (errorBarList.Count < size)
                {
                    errorBarList.Capacity = size;
                    while (errorBarList.Count < size)
                        errorBarList.Add(null);
                }
            }

            private void EnsureWorkbookErrorBars()
            {
                GetErrorBarChartBook().RequireWorksheet();
            }

            /// <summary>
            /// Builds an entry with an empty record on this chart for copying.
            /// </summary>
            private SeriesFormatting CreateErrorBarSeries()
            {
                ChartRecord entryRecord = new ChartRecord(GetErrorBarChartBook());
                return new SeriesFormatting(this, entryRecord);
            }

            private void NotifyErrorBarChange(CellEventKind kind, EffectFlags flags)
            {
                GetErrorBarChartBook().MarkDirty(kind, flags);
            }

            /// <summary>
            /// Builds a record styled with the parent's series index and reset references. It then
            /// takes the slot's entry, which may be an existing one, and sets its type.
            /// </summary>
            private SeriesFormatting CreateErrorBarEntry(Position3 position, ErrorBarType type)
            {
                ChartRecord entryRecord = new ChartRecord(GetErrorBarChartBook());
                // The entry style uses the parent series index.
                entryRecord.GetOrCreateStyle(parentSeries.GetSeriesData().GetSeriesIndex(), true);
                entryRecord.ResetReferences(false);
                // An occupied slot keeps its existing entry and the new record is not used.
                SeriesFormatting entry = GetOrCreateEntry(position, entryRecord);
                entry.SetErrorBarType(type);
                return entry;
            }

            /// <summary>
            /// Starts with no entries.
            /// </summary>
            internal FormatCache(ChartRecords parentSeries)
            {
                this.parentSeries = parentSeries;
                errorBarList = new List<SeriesFormatting>();
            }
        }
    }

    /// <summary>
    /// One trendline. type and orderOrPeriod are stored raw: Linear is kept as Polynomial with
    /// order 1, and orderOrPeriod holds either the polynomial order or the moving-average period.
    /// The record's name reference gives a custom name, and the series label of its points serves
    /// as the equation and R² label.
    /// </summary>
    internal class ITrendlineLimits : IResourceLookup, IDataLabel, ITrendline
    {
        private TrendlineCollection collection;
        private ChartRecord record;
        /// <summary>
        /// The raw type; the Type property maps Polynomial order 1 to Linear.
        /// </summary>
        private TrendlineType type;
        /// <summary>
        /// Order for polynomials, period for moving averages, and 1 for Linear.
        /// </summary>
        private byte orderOrPeriod;
        /// <summary>
        /// Position in the trendline collection, set when the trendline is created.
        /// </summary>
        private int index;
        private double forward;
        private double backward;
        private double intercept;
        /// <summary>
        /// While true, the intercept reads as 0 and is not written to XML.
        /// </summary>
        private bool interceptIsAuto;
        private bool displayEquation;
        private bool displayRSquared;

        /// <summary>
        /// Backward must be from 0 to the category scale's maximum.
        /// </summary>
        public double Backward
        {
            get
            {
                return backward;
            }
            set
            {
                CheckWorksheet();
                // The upper limit comes from the category axis scale.
                ChartPositionHelper.ValidateDoubleRange(value, 0d, GetMaxBackward(), "Backward");
                backward = value;
                MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel);
            }
        }

        /// <summary>
        /// Returns this trendline as its own label while the equation or R² is shown and a label
        /// exists.
        /// </summary>
        public IDataLabel DataLabel
        {
            get
            {
                if (HasLabel())
                    return this;
                return null;
            }
        }

        public bool DisplayEquation
        {
            get
            {
                return displayEquation;
            }
            set
            {
                CheckWorksheet();
                // SetDisplayEquation also creates or removes the label.
                SetDisplayEquation(value);
                MarkDirty(CellEventKind.Trendline, EffectFlags.NoneEffect);
            }
        }

        public bool DisplayRSquared
        {
            get
            {
                return displayRSquared;
            }
            set
            {
                CheckWorksheet();
                SetDisplayRSquared(value);
                MarkDirty(CellEventKind.Trendline, EffectFlags.Bevel);
            }
        }

        public IChartFormat Format
        {
            get
            {
                return GetFormat();
            }
        }

        public double Forward
        {
            get
            {
                return forward;
            }
            set
            {
                CheckWorksheet();
                // Forward has only a lower bound of 0.
                ChartPositionHelper.ValidateMinimumDoubleValue(value, 0d, "Forward");
                forward = value;
                MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel);
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
        }

        public double Intercept
        {
            get
            {
                // An automatic intercept reads as 0.
                if (interceptIsAuto)
                    return 0d;
                return intercept;
            }
            set
            {
                CheckWorksheet();
                TrendlineType current = Type;
                // Logarithmic and power trendlines ignore an intercept set.
                if (current != TrendlineType.Logarithmic && current != TrendlineType.Power)
                {
                    intercept = value;
                    interceptIsAuto = false;
                    MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel);
                }
            }
        }

        public bool InterceptIsAuto
        {
            get
            {
                return interceptIsAuto;
            }
            set
            {
                CheckWorksheet();
                TrendlineType current = Type;
                // The same rule applies; turning the intercept automatic also zeroes it.
                if (current != TrendlineType.Logarithmic && current != TrendlineType.Power)
                {
                    interceptIsAuto = value;
                    if (value)
                        intercept = 0d;
                    MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel);
                }
            }
        }

        public string Name
        {
            get
            {
                CheckWorksheet();
                // A custom name is the literal text.
                if (!NameIsAuto)
                    return GetNameText();
                string name;
                switch (Type)
                {
                    case TrendlineType.Polynomial:
                        name = "Poly.";
                        break;
                    case TrendlineType.Exponential:
                        name = "Expon.";
                        break;
                    case TrendlineType.Logarithmic:
                        name = "Log.";
                        break;
                    case TrendlineType.Power:
                        name = "Power";
                        break;
                    case TrendlineType.MovingAvg:
                        // The moving-average default name includes the period: with period 3 on
                        // series "Series1" this gives "3 per. Mov. Avg. (Series1)".
                        name = Period + " per. Mov. Avg.";
                        break;
                    default:
                        name = "Linear";
                        break;
                }
                // The series name is appended in parentheses.
                name = name + " (" + collection.GetSeries().Name + ")";
                return name;
            }
            set
            {
                CheckWorksheet();
                // The name is set as literal text, which turns NameIsAuto false.
                NameRef().SetLiteralText(value);
                MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur | EffectFlags.Emboss);
            }
        }

        public bool NameIsAuto
        {
            get
            {
                // Automatic means the name reference has no literal text.
                return !NameRef().HasLiteralText();
            }
            set
            {
                CheckWorksheet();
                if (NameIsAuto != value)
                {
                    // Turning automatic on blanks the reference; off stores a literal.
                    if (value)
                        NameRef().ClearToBlank();
                    else
                        NameRef().SetLiteralText(null);
                }
                MarkDirty(CellEventKind.SeriesData, EffectFlags.Blur | EffectFlags.Emboss);
            }
        }

        public int Order
        {
            get
            {
                // Non-polynomials, including Linear (Polynomial of order 1), report 2.
                if (Type == TrendlineType.Polynomial)
                    return orderOrPeriod;
                return 2;
            }
            set
            {
                CheckWorksheet();
                // Polynomials accept 2 through 6. Linear, exponential, logarithmic and power
                // ignore the set; moving averages throw.
                switch (Type)
                {
                    case TrendlineType.Polynomial:
                        ChartPositionHelper.ValidateIntRange(value, 2, 6, "Order");
                        orderOrPeriod = (byte)value;
                        MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel);
                        return;
                    case TrendlineType.Linear:
                    case TrendlineType.Exponential:
                    case TrendlineType.Logarithmic:
                    case TrendlineType.Power:
                        // These types ignore the value without raising a dirty mark.
                        return;
                    default:
                        ChartPositionHelper.ThrowInvalidTrendlineType();
                        return;
                }
            }
        }

        public int Period
        {
            get
            {
                if (Type == TrendlineType.MovingAvg)
                    return orderOrPeriod;
                return 2;
            }
            set
            {
                CheckWorksheet();
                if (Type == TrendlineType.MovingAvg)
                {
                    // The period runs from 2 up to GetMaxPeriod.
                    ChartPositionHelper.ValidateIntRange(value, 2, GetMaxPeriod(), "Period");
                    orderOrPeriod = (byte)value;
                    MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel);
                    return;
                }
                // Only moving averages have a period; other types throw.
                ChartPositionHelper.ThrowInvalidTrendlineType();
            }
        }

        public TrendlineType Type
        {
            get
            {
                // Linear is stored as Polynomial with order 1.
                if (type == TrendlineType.Polynomial && orderOrPeriod == 1)
                    return TrendlineType.Linear;
                return type;
            }
            set
            {
                // Setting the type resets the intercept, display flags and forward and backward
                // values.
                SetTrendlineType(value, true);
            }
        }

        public void Delete()
        {
            // The chart is captured first because RemoveTrendline detaches this trendline and
            // nulls collection.
            ChartAdapter chart = GetChart();
            chart.RequireWorksheet();
            collection.RemoveTrendline(this);
            chart.MarkDirty(CellEventKind.Series, EffectFlags.Blur | EffectFlags.Bevel | EffectFlags.Emboss);
        }

        /// <summary>
        /// AutoText reports IsDeleted of the label and changes it only when it differs.
        /// </summary>
        bool IDataLabel.AutoText
        {
            get
            {
                return GetLabel().IsDeleted();
            }
            set
            {
                if (GetLabel().IsDeleted() != value)
                    GetLabel().SetAutoText(value);
            }
        }

        IFont IDataLabel.Font
        {
            get
            {
                return GetLabel().GetContext().GetFont();
            }
        }

        IChartFormat IDataLabel.Format
        {
            get
            {
                return GetLabel().GetChartGroup();
            }
        }

        string IDataLabel.NumberFormat
        {
            get
            {
                CheckWorksheet();
                return GetChart().GetFormulaValue(GetNumberFormat(), false).ToString();
            }
            set
            {
                CheckWorksheet();
                // The parsed format is stored on the label.
                GetLabel().GetTextModel().SetNumberFormat(GetChart().ParseNumberFormat(value));
                MarkDirty(CellEventKind.Trendline, EffectFlags.NoneEffect);
            }
        }

        bool IDataLabel.NumberFormatLinked
        {
            get
            {
                CheckWorksheet();
                return GetLabel().GetTextModel().GetNumberFormat() == null;
            }
            set
            {
                CheckWorksheet();
                // Linking clears the format; unlinking copies the chart's axis format.
                if ((GetLabel().GetTextModel().GetNumberFormat() != null) == value)
                {
                    if (value)
                        GetLabel().GetTextModel().SetNumberFormat(null);
                    else
                        GetLabel().GetTextModel().SetNumberFormat(GetChart().GetFormulaForAxis(GetLinkedNumberFormat()));
                    MarkDirty(CellEventKind.Trendline, EffectFlags.NoneEffect);
                }
            }
        }

        /// <summary>
        /// Trendline labels link to the chart's axis format rather than to a cell.
        /// </summary>
        private NumberFormat2 GetLinkedNumberFormat()
        {
            return GetChart().GetAxisFormula();
        }

        private NumberFormat2 GetNumberFormat()
        {
            NumberFormat2 format = GetLabel().GetTextModel().GetNumberFormat();
            if (format == null)
                format = GetLinkedNumberFormat();
            return format;
        }

        int IDataLabel.Orientation
        {
            get
            {
                return GetLabel().GetTextRotation();
            }
            set
            {
                CheckWorksheet();
                GetLabel().SetOrientation(value, true);
                MarkDirty(CellEventKind.Trendline, EffectFlags.NoneEffect);
            }
        }

        /// <summary>
        /// Position and the show flags throw for trendline labels, since their content is the
        /// equation and R².
        /// </summary>
        DataLabelPosition IDataLabel.Position
        {
            get
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
                return DataLabelPosition.Automatic;
            }
            set
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
            }
        }

        bool IDataLabel.ShowBubbleSize
        {
            get
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
                return false;
            }
            set
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
            }
        }

        bool IDataLabel.ShowCategoryName
        {
            get
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
                return false;
            }
            set
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
            }
        }

        bool IDataLabel.ShowLegendKey
        {
            get
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
                return false;
            }
            set
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
            }
        }

        bool IDataLabel.ShowPercentage
        {
            get
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
                return false;
            }
            set
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
            }
        }

        bool IDataLabel.ShowValue
        {
            get
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
                return false;
            }
            set
            {
                ChartPositionHelper.ThrowInvalidTrendlineLabel();
            }
        }

        string IDataLabel.Text
        {
            get
            {
                CheckWorksheet();
                DataLabelBase label = GetLabel();
                // A deleted (automatic) label builds its text from the layout.
                if (label.IsDeleted())
                {
                    // Moving averages have no equation text.
                    if (Type == TrendlineType.MovingAvg)
                        return "";
                    // The text comes from the trendline's layout item; without a layout it is
                    // empty.
                    ChartLayout.SeriesItemLayout.TrendlineLayout layout = GetLayout(true);
                    if (layout != null)
                    {
                        Color color;
                        return layout.BuildLabelText(label.GetContext(), out color);
                    }
                    return "";
                }
                return label.ResolveText(false);
            }
            set
            {
                // Empty or null text turns off the equation and R², which removes the label.
                if (value != null && value.Length > 0)
                {
                    GetLabel().SetText(value);
                    return;
                }
                SetHasLabel(false);
            }
        }

        internal ChartFormat GetFormat()
        {
            return GetStyle().GetShapeFormat();
        }

        internal ChartContext GetChartGroup()
        {
            return collection.GetChartGroup();
        }

        internal ChartAdapter GetChart()
        {
            return collection.GetChart();
        }

        /// <summary>
        /// Looks up this trendline's layout item through the series layout; either step can give
        /// null.
        /// </summary>
        internal ChartLayout.SeriesItemLayout.TrendlineLayout GetLayout(bool refresh)
        {
            ChartLayout.SeriesItemLayout item = GetSeries().GetChartFormat(refresh);
            if (item != null)
                return item.GetTrendlines().FindItem(this);
            return null;
        }

        internal SeriesStyle GetStyle()
        {
            return record.GetStyle();
        }

        /// <summary>
        /// The label lives as the series-level label of the trendline record's points.
        /// </summary>
        internal DataLabelBase GetLabel()
        {
            return GetPoints().GetSeriesDataLabelOrientation();
        }

        internal ChartSeriesReference NameRef()
        {
            return record.NameRef();
        }

        internal ChartSeriesReference GetRefreshedNameRef()
        {
            return record.GetRefreshedNameRef();
        }

        /// <summary>
        /// Needs the equation or R² on and a label object.
        /// </summary>
        internal bool HasLabel()
        {
            if (!DisplayEquation && !DisplayRSquared)
                return false;
            return GetLabel() != null;
        }

        /// <summary>
        /// On, the label is created with defaults when missing. Off, both display flags are cleared
        /// and the label is detached.
        /// </summary>
        internal void SetHasLabel(bool value)
        {
            if (value)
            {
                GetPoints().GetOrCreateDataLabelFormat();
                return;
            }
            // Both flags are cleared so HasLabel turns false.
            displayRSquared = false;
            displayEquation = false;
            GetPoints().MarkPointsChanged();
        }

        /// <summary>
        /// The limit comes from the category axis scale of the series.
        /// </summary>
        internal double GetMaxBackward()
        {
            return GetSeries().GetAxis(AxisType.Category).GetScale().GetMaxBackward();
        }

        /// <summary>
        /// The period cannot exceed 255 or the point count minus one: 12 points give 11, and 300
        /// points give 255.
        /// </summary>
        internal int GetMaxPeriod()
        {
            return Math.Min(255, collection.GetSeries().GetPoints().GetPointsCount() - 1);
        }

        internal ChartRecord.DataPoint.DataPointCollection GetPoints()
        {
            return record.GetPoints();
        }

        internal ChartRecords GetSeries()
        {
            return collection.GetSeries();
        }

        /// <summary>
        /// Releases the record against the sheet and drops the links.
        /// </summary>
        internal void Detach(Worksheet2 sheet)
        {
            record.Detach(sheet);
            record = null;
            collection = null;
        }

        internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
        {
            record.ApplyStyleSheet(visitor);
        }

        internal void ReleaseEventHandlers()
        {
            record.ReleaseEventHandlers();
        }

        /// <summary>
        /// Validates, applies the type with a reset of the other settings, and marks the chart
        /// dirty.
        /// </summary>
        internal void SetTrendlineType(TrendlineType value, bool reset)
        {
            CheckWorksheet();
            ChartPositionHelper.ValidateTrendlineType(value);
            ApplyType(value, reset);
            MarkDirty(CellEventKind.Trendline, EffectFlags.Blur | EffectFlags.Bevel | EffectFlags.Emboss);
        }

        /// <summary>
        /// Reads one trendline element.
        /// </summary>
        internal void LoadTrendlineSpPr(ElementReader reader)
        {
            reader.ReadChildren(new ReaderCallback(() =>
            {
                switch (reader.GetLocalName())
                {
                    case "trendlineType":
                        {
                            TrendlineType readType = TrendlineType.Linear;
                            switch (reader.ReadStringVal("linear"))
                            {
                                case "exp":
                                    readType = TrendlineType.Exponential;
                                    break;
                                case "linear":
                                    readType = TrendlineType.Linear;
                                    break;
                                case "log":
                                    readType = TrendlineType.Logarithmic;
                                    break;
                                case "movingAvg":
                                    readType = TrendlineType.MovingAvg;
                                    break;
                                case "poly":
                                    readType = TrendlineType.Polynomial;
                                    break;
                                case "power":
                                    readType = TrendlineType.Power;
                                    break;
                                default:
                                    reader.ReportError();
                                    break;
                            }
                            // A trendlineType element resets orderOrPeriod, the intercept, the
                            // display flags, forward and backward, so values read before it are
                            // lost.
                            ApplyType(readType, true);
                            break;
                        }
                    case "extLst":
                        reader.SkipElement();
                        break;
                    case "spPr":
                        GetFormat().ReadShapeDefaults(reader);
                        break;
                    case "order":
                        // order and period share the field, with bounds passed to
                        // ReadBoundedIntVal.
                        orderOrPeriod = (byte)reader.ReadBoundedIntVal(2, 6, 2);
                        break;
                    case "backward":
                        // Negative values are clamped to 0.
                        backward = Math.Max(0d, reader.ReadDoubleVal());
                        break;
                    case "name":
                        // The name is stored as literal text.
                        NameRef().SetLiteralText(reader.ReadElementText());
                        break;
                    case "trendlineLbl":
                        // The label is created with category names shown, then read.
                        GetPoints().GetOrCreateDataLabelFormat().BindTrendlineHandler(reader);
                        break;
                    case "forward":
                        forward = Math.Max(0d, reader.ReadDoubleVal());
                        break;
                    case "period":
                        orderOrPeriod = (byte)reader.ReadBoundedIntVal(2, 255, 2);
                        break;
                    case "dispEq":
                        SetDisplayEquation(reader.ReadToggleElement());
                        break;
                    case "dispRSqr":
                        SetDisplayRSquared(reader.ReadToggleElement());
                        break;
                    // An intercept element makes the intercept manual.
                    case "intercept":
                        interceptIsAuto = false;
                        intercept = reader.ReadDoubleVal();
                        break;
                    default:
                        reader.SkipElement();
                        break;
                }
            }));
        }

        /// <summary>
        /// Writes one trendline element.
        /// </summary>
        internal void WriteTrendlineXml(ElementWriter2 writer)
        {
            writer.WriteStartNsElement("c", "trendline");
            // Only a custom name is written.
            if (!NameIsAuto)
                writer.WriteNsTextElement("c", "name", GetNameText());
            GetFormat().WriteShapeDefaults(writer);
            string typeName;
            // Type names match those LoadTrendlineSpPr reads.
            TrendlineType current = Type;
            switch (current)
            {
                case TrendlineType.Linear:
                    typeName = "linear";
                    break;
                case TrendlineType.Polynomial:
                    typeName = "poly";
                    break;
                case TrendlineType.Logarithmic:
                    typeName = "log";
                    break;
                case TrendlineType.Power:
                    typeName = "power";
                    break;
                case TrendlineType.MovingAvg:
                    typeName = "movingAvg";
                    break;
                default:
                    typeName = "exp";
                    break;
            }
            writer.WriteNsValueElement("c", "trendlineType", typeName);
            // order and period are written only for the type that uses them.
            if (current == TrendlineType.Polynomial)
                writer.WriteNsIntValue4("c", "order", orderOrPeriod);
            if (current == TrendlineType.MovingAvg)
                writer.WriteNsIntValue4("c", "period", orderOrPeriod);
            // Forward and backward are written only when nonzero.
            if (forward != 0d)
                writer.WriteNsDoubleValue("c", "forward", forward);
            if (backward != 0d)
                writer.WriteNsDoubleValue("c", "backward", backward);
            // The intercept is written only when manual.
            if (!InterceptIsAuto)
                writer.WriteNsDoubleValue("c", "intercept", intercept);
            writer.WriteBoolValueElementNs("c", "dispRSqr", displayRSquared);
            writer.WriteBoolValueElementNs("c", "dispEq", displayEquation);
            // The label is written only when HasLabel holds.
            if (HasLabel())
                GetLabel().WriteTrendlineLabel(writer);
            writer.CloseElement();
        }

        /// <summary>
        /// Reads the raw type and orderOrPeriod, so a polynomial with 1 reads back as Linear
        /// through Type. When TryReadFiniteDouble fails, the intercept is treated as auto.
        /// </summary>
        internal void ReadTrendlineData(BiffRecordWriter reader)
        {
            type = (TrendlineType)reader.ReadByte();
            orderOrPeriod = reader.ReadByte();
            if (reader.TryReadFiniteDouble())
            {
                intercept = reader.LastDouble;
                interceptIsAuto = false;
            }
            else
            {
                intercept = 0d;
                interceptIsAuto = true;
            }
            displayEquation = reader.ReadByte() == 1;
            displayRSquared = reader.ReadByte() == 1;
            reader.ReadDoubleIfValid(ref forward);
            reader.ReadDoubleIfValid(ref backward);
        }

        /// <summary>
        /// Writes the parent link, then the trendline settings.
        /// </summary>
        void IResourceLookup.WriteLink(BiffRecordWriter writer)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SerParent);
            // The parent series is written as its list position plus one.
            writer.WriteUInt16(GetSeries().GetPositionIndex() + 1);
            writer.FinishRecord();
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SerAuxTrend);
            writer.WriteByte((byte)type);
            writer.WriteByte(orderOrPeriod);
            // An automatic intercept writes a fixed 8-byte pattern in place of a double.
            if (interceptIsAuto)
            {
                writer.WriteUInt32(uint.MaxValue);
                writer.WriteUInt32(4294902016u);
            }
            else
            {
                writer.WriteDouble(intercept);
            }
            writer.WriteByte((byte)(displayEquation ? 1 : 0));
            writer.WriteByte((byte)(displayRSquared ? 1 : 0));
            writer.WriteDouble(forward);
            writer.WriteDouble(backward);
            writer.FinishRecord();
        }

        string IResourceLookup.GetName(int nameIndex)
        {
            return Name;
        }

        /// <summary>
        /// Trendline references report View and Dense.
        /// </summary>
        void IResourceLookup.GetAxisOptions(Source source, out Permissions permissions, out Density density)
        {
            permissions = Permissions.View;
            density = Density.Dense;
        }

        bool IResourceLookup.IsSeries()
        {
            return false;
        }

        /// <summary>
        /// Only the name reference (User) is used by trendlines.
        /// </summary>
        bool IResourceLookup.IsSourceAllowed(Source source)
        {
            if (source == Source.Clipboard)
                return false;
            return source == Source.User;
        }

        Month2 IResourceLookup.GetLayoutKind()
        {
            return Month2.June;
        }

        ChartContext IResourceLookup.GetChartGroup()
        {
            return GetChartGroup();
        }

        /// <summary>
        /// Sets the flag, then creates or removes the label.
        /// </summary>
        private void SetDisplayEquation(bool value)
        {
            displayEquation = value;
            UpdateLabel();
        }

        private void SetDisplayRSquared(bool value)
        {
            displayRSquared = value;
            UpdateLabel();
        }

        private string GetNameText()
        {
            return GetRefreshedNameRef().BuildPointsText();
        }

        /// <summary>
        /// The label exists while either the equation or R² is shown.
        /// </summary>
        private void UpdateLabel()
        {
            SetHasLabel(displayEquation || displayRSquared);
        }

        private void CheckWorksheet()
        {
            GetChart().RequireWorksheet();
        }

        private void MarkDirty(CellEventKind kind, EffectFlags flags)
        {
            GetChart().MarkDirty(kind, flags);
        }

        /// <summary>
        /// Copies the record through args and every setting.
        /// </summary>
        private void CopyFrom(ITrendlineLimits source, FormulaNodes.ChartEventArgs args)
        {
            record.CopyFrom(source.record, args);
            backward = source.backward;
            displayEquation = source.displayEquation;
            displayRSquared = source.displayRSquared;
            forward = source.forward;
            index = source.index;
            intercept = source.intercept;
            interceptIsAuto = source.interceptIsAuto;
            orderOrPeriod = source.orderOrPeriod;
            type = source.type;
        }

        /// <summary>
        /// Stores the index, and the type when applyType is set.
        /// </summary>
        private void Initialize(int index, TrendlineType trendlineType, bool applyType)
        {
            this.index = index;
            if (applyType)
                ApplyType(trendlineType, true);
        }

        /// <summary>
        /// Linear becomes Polynomial with order 1; other types start at 2. reset clears the
        /// intercept, display flags, forward and backward.
        /// </summary>
        private void ApplyType(TrendlineType value, bool reset)
        {
            type = value;
            if (value == TrendlineType.Linear)
            {
                type = TrendlineType.Polynomial;
                orderOrPeriod = 1;
            }
            else
            {
                orderOrPeriod = 2;
            }
            // Loading and the Type setter pass true; a false reset keeps the other settings.
            if (reset)
            {
                intercept = 0d;
                interceptIsAuto = true;
                displayEquation = false;
                displayRSquared = false;
                forward = 0d;
                backward = 0d;
            }
        }

        /// <summary>
        /// The trendline registers as the record's owner.
        /// </summary>
        internal ITrendlineLimits(TrendlineCollection collection, ChartRecord record)
        {
            this.collection = collection;
            this.record = record;
            this.record.SetOwner(this);
        }

        /// <summary>
        /// The trendlines of one series, in the order they were added.
        /// </summary>
        internal class TrendlineCollection : ITrendlines
        {
            private ChartRecords series;
            /// <summary>
            /// Nulled by ReleaseTrendlines, after which the collection cannot be used.
            /// </summary>
            private List<ITrendlineLimits> trendlineList;

            public int Count
            {
                get
                {
                    return trendlineList.Count;
                }
            }

            ITrendline ITrendlines.this[int index]
            {
                get
                {
                    return trendlineList[index];
                }
            }

            /// <summary>
            /// Adds a trendline after checks on the group, type and count.
            /// </summary>
            ITrendline ITrendlines.Add(TrendlineType type)
            {
                CheckWorksheet();
                // The group check runs before the type is validated.
                GetChartGroup().RequireErrorBars();
                ChartPositionHelper.ValidateTrendlineType(type);
                ChartPositionHelper.ValidateTrendlineCount(Count);
                // New trendlines take the next index.
                ITrendlineLimits trendline = AddTrendlineInternal(null, type, true);
                MarkDirty(CellEventKind.Series, EffectFlags.Blur | EffectFlags.Bevel | EffectFlags.Emboss);
                return trendline;
            }

            internal ChartContext GetChartGroup()
            {
                return GetSeries().GetSeriesGroup();
            }

            internal ChartAdapter GetChart()
            {
                return series.GetChartData();
            }

            internal List<ITrendlineLimits> GetList()
            {
                return trendlineList;
            }

            internal ChartRecords GetSeries()
            {
                return series;
            }

            /// <summary>
            /// Detaches the trendline, then removes it from the list.
            /// </summary>
            internal void RemoveTrendline(ITrendlineLimits trendline)
            {
                trendline.Detach(GetChart().GetWorksheet());
                trendlineList.Remove(trendline);
            }

            /// <summary>
            /// Detaches each trendline, then empties the list.
            /// </summary>
            internal void ClearTrendlines(Worksheet2 sheet)
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                    trendlineList[i].Detach(sheet);
                trendlineList.Clear();
            }

            /// <summary>
            /// Clears, then drops the list and series.
            /// </summary>
            internal void ReleaseTrendlines(Worksheet2 sheet)
            {
                ClearTrendlines(sheet);
                trendlineList = null;
                series = null;
            }

            internal void ApplyStyleSheet(FormulaNodes.NodeVisitor visitor)
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                    trendlineList[i].ApplyStyleSheet(visitor);
            }

            internal void ReleaseEventHandlers()
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                    trendlineList[i].ReleaseEventHandlers();
            }

            /// <summary>
            /// Rebuilds the list as copies of the source trendlines.
            /// </summary>
            internal void CopyTrendlines(TrendlineCollection source, FormulaNodes.ChartEventArgs args)
            {
                trendlineList.Clear();
                List<ITrendlineLimits> sourceList = source.trendlineList;
                int count = sourceList.Count;
                trendlineList.Capacity = count;
                for (int i = 0; i < count; i++)
                {
                    ITrendlineLimits sourceTrendline = sourceList[i];
                    ITrendlineLimits trendline = CreateTrendline();
                    trendline.CopyFrom(sourceTrendline, args);
                    trendlineList.Add(trendline);
                }
            }

            /// <summary>
            /// Clears each trendline record's new-style flag and applies its pending labels.
            /// </summary>
            internal void ApplyDefaultStyles()
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                    trendlineList[i].record.ApplyDefaultStyle(null);
            }

            /// <summary>
            /// Adds a trendline for an existing record, or builds a new one when none is given.
            /// </summary>
            internal ITrendlineLimits AddTrendlineInternal(ChartRecord trendlineRecord, TrendlineType type, bool applyType)
            {
                if (trendlineRecord == null)
                {
                    trendlineRecord = new ChartRecord(GetChart());
                    // The style index and the trendline index both equal the count before adding:
                    // a third trendline gets 2.
                    trendlineRecord.GetOrCreateStyle(Count, true);
                    trendlineRecord.ResetReferences(false);
                }
                ITrendlineLimits trendline = new ITrendlineLimits(this, trendlineRecord);
                // The index is the count before this trendline is added.
                trendline.Initialize(Count, type, applyType);
                trendlineList.Add(trendline);
                return trendline;
            }

            /// <summary>
            /// A linear trendline added with its type applied, for loading.
            /// </summary>
            internal ITrendlineLimits AddDefaultTrendline()
            {
                return AddTrendlineInternal(null, TrendlineType.Linear, true);
            }

            internal void WriteTrendlinesXml(ElementWriter2 writer)
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                    trendlineList[i].WriteTrendlineXml(writer);
            }

            /// <summary>
            /// Continues the running record index across trendlines.
            /// </summary>
            internal int WriteTrendlineIndices(BiffRecordWriter writer, int index)
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                {
                    trendlineList[i].record.WriteRecords(writer, index);
                    index++;
                }
                return index;
            }

            /// <summary>
            /// Continues the running label index across trendlines.
            /// </summary>
            internal int WriteTrendlineLayout(BiffRecordWriter writer, int index)
            {
                for (int count = trendlineList.Count, i = 0; i < count; i++)
                {
                    trendlineList[i].GetPoints().WriteDataLabelsPointValues(writer, index);
                    index++;
                }
                return index;
            }

            private void CheckWorksheet()
            {
                GetChart().RequireWorksheet();
            }

            /// <summary>
            /// Builds a trendline with an empty record for copying.
            /// </summary>
            private ITrendlineLimits CreateTrendline()
            {
                ChartRecord trendlineRecord = new ChartRecord(GetChart());
                return new ITrendlineLimits(this, trendlineRecord);
            }

            private void MarkDirty(CellEventKind kind, EffectFlags flags)
            {
                GetChart().MarkDirty(kind, flags);
            }

            /// <summary>
            /// Starts with no trendlines.
            /// </summary>
            internal TrendlineCollection(ChartRecords series)
            {
                this.series = series;
                trendlineList = new List<ITrendlineLimits>();
            }
        }
    }
}
