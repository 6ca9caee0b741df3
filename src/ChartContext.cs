using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Charts;

/// <summary>
/// Public setters check for a worksheet through EnsureWorksheet and report changes through
/// NotifyChanged; the ShadowFlags passed there decide whether the cached type info or the cached
/// series lists are dropped.
/// </summary>
internal class ChartContext : IComparable, DataLabel.IDataLabelSource, IChartGroup, SeriesStyle.ISeriesHost
{
    /// <summary>
    /// Owning collection; the chart model is reached only through it, so it must stay set until
    /// ReleaseResources clears it.
    /// </summary>
    private ChartGroupCollection groups;
    /// <summary>
    /// Lazily filtered view of the chart's series whose index equals this group's index; it is
    /// rebuilt after ApplyChangeFlags with ShadowFlags.Outer.
    /// </summary>
    private SeriesCollection2 seriesCollection;
    /// <summary>
    /// Group-level series formatting; ResolveChartType reads bar shape and smoothing from it, and
    /// SaveChartGroup writes it as one shared record.
    /// </summary>
    private SeriesStyle seriesStyle;
    /// <summary>
    /// Returned by GetDataLabelsFormat for Step.Start; reset, styled, copied and detached together
    /// with dataLabels.
    /// </summary>
    private DataLabel defaultDataLabel;
    /// <summary>
    /// Returned by GetDataLabelsFormat for Step.Read, which is where ReadDataLabels stores
    /// group-level label settings parsed from XML.
    /// </summary>
    private DataLabel dataLabels;
    /// <summary>
    /// Chart family; together with the 3D flag and the fields below it decides the chart kind, the
    /// XML element name and the binary record written.
    /// </summary>
    private ChartFamily family;
    /// <summary>
    /// Cached type info; null means GetChartTypeInfo rebuilds it on next use. ApplyChangeFlags with
    /// ShadowFlags.Inner sets it back to null.
    /// </summary>
    private ChartTypeInfo typeInfo;
    /// <summary>
    /// Axis group number; the collection code treats 0 as the primary axis group and 1 as the
    /// secondary one.
    /// </summary>
    private int axisGroup;
    /// <summary>
    /// Each optional line or bar object is null when absent, and the matching Has property tests
    /// exactly that.
    /// </summary>
    private ChartLinesFormat dropLines;
    private ChartLinesFormat hiLoLines;
    private ChartLinesFormat seriesLines;
    private ChartLinesFormat leaderLines;
    private UpDownBar.UpDownBarPair upDownBars;
    /// <summary>
    /// Present only for pie-of-pie and bar-of-pie groups; ConfigureChartType creates or removes it
    /// with the chart type.
    /// </summary>
    private PieSettings pieSettings;
    /// <summary>
    /// Position of this group in the collection list; RefreshGroups reassigns it and pushes it to
    /// every series, which is how series are linked to their group.
    /// </summary>
    private int index;
    private bool varyByCategories;
    /// <summary>
    /// ConfigureChartType and XML reading always set stacked together with stacked100, while binary
    /// loading reads the two bits independently.
    /// </summary>
    private bool stacked;
    private bool stacked100;
    /// <summary>
    /// Kept only for the binary format: loaded from and saved to the family-specific flag words.
    /// </summary>
    private bool hasShadow;
    private bool horizontal;
    private bool filled;
    private bool has3DShading;
    /// <summary>
    /// Percentage in the range -100 to 100; stacked bar and column types start at 100 and others at
    /// 0.
    /// </summary>
    private short overlap;
    /// <summary>
    /// Shared by the bar gap width, the of-pie binary record and the up/down bars, so all three
    /// read and write the same value; the default is 150.
    /// </summary>
    private ushort gapWidth;
    private ushort firstSliceAngle;
    /// <summary>
    /// Zero means no hole; any nonzero value makes a Pie family group a doughnut in HasHoleSize,
    /// GetChartKindFromModel and ChartTypeInfo.
    /// </summary>
    private ushort holeSize;
    /// <summary>
    /// Loaded from the radar record and written back unchanged by SaveChartGroup; Initialize sets
    /// it to 18.
    /// </summary>
    private ushort radarReserved;
    /// <summary>
    /// Percentage in the range 0 to 300; Initialize sets 100.
    /// </summary>
    private ushort bubbleScale;
    private SpreadsheetGear.Charts.SizeRepresents sizeRepresents;
    /// <summary>
    /// Separates bubble charts from plain scatter charts inside the Scatter family.
    /// </summary>
    private bool isBubble;
    private bool showNegativeBubbles;

    public SpreadsheetGear.Charts.AxisGroup AxisGroup
    {
        get
        {
            // The stored number is cast straight to the enum, so 0 and 1 map to the enum members
            // with those values.
            return (SpreadsheetGear.Charts.AxisGroup)axisGroup;
        }
    }

    public double BubbleScale
    {
        get
        {
            return bubbleScale;
        }
        set
        {
            // The worksheet check comes first, so a chart without a worksheet fails before the
            // value is looked at.
            EnsureWorksheet();
            // Values outside 0 to 300 are rejected; the cast below then truncates, so 150.7 is
            // stored as 150.
            ChartPositionHelper.ValidateDoubleRange(value, 0d, 300d, "BubbleScale");
            bubbleScale = (ushort)value;
            // Only ShadowFlags.NoneShadow is passed, so neither the type-info cache nor the series
            // lists are dropped.
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.Blur | EffectFlags.Bevel, ShadowFlags.NoneShadow);
        }
    }

    public IChart Chart
    {
        get
        {
            // Returns the chart model that owns the collection of this group.
            return GetChartModel();
        }
    }

    public double DoughnutHoleSize
    {
        get
        {
            return holeSize;
        }
        set
        {
            EnsureWorksheet();
            // The minimum of 10 means this setter can never clear the hole and turn a doughnut
            // back into a pie; a hole size of 0 only comes from ConfigureChartType, Initialize or
            // loaded data.
            ChartPositionHelper.ValidateDoubleRange(value, 10d, 90d, "DoughnutHoleSize");
            // Truncates, so 49.9 is stored as 49.
            holeSize = (ushort)value;
            // ShadowFlags.Inner drops the cached type info, because the hole size feeds the
            // Doughnut/Pie choice in ChartTypeInfo.
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.Reflect, ShadowFlags.Inner);
        }
    }

    public IDownBars DownBars
    {
        get
        {
            // Null when the group has no up/down bars.
            if (!HasUpDownBars)
            {
                return null;
            }
            // GetUpBar returns the pair's downBar field, so this property yields the down bar.
            return upDownBars.GetUpBar();
        }
    }

    public IDropLines DropLines
    {
        get
        {
            // Null when the group has no drop lines.
            return dropLines;
        }
    }

    public double FirstSliceAngle
    {
        get
        {
            // Reads the stored whole-degree angle.
            return GetFirstSliceAngle();
        }
        set
        {
            EnsureWorksheet();
            // Accepts 0 to 360 inclusive.
            ChartPositionHelper.ValidateDoubleRange(value, 0d, 360d, "FirstSliceAngle");
            // Math.Round rounds halves to even by default, so 45.5 becomes 46 and 44.5 becomes 44.
            int angle = (int)Math.Round(value);
            SetFirstSliceAngle(angle);
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
        }
    }

    public double GapWidth
    {
        get
        {
            return gapWidth;
        }
        set
        {
            EnsureWorksheet();
            // Accepts 0 to 500; the cast truncates, so 120.9 is stored as 120.
            ChartPositionHelper.ValidateDoubleRange(value, 0d, 500d, "GapWidth");
            gapWidth = (ushort)value;
            // This value is also the up/down bar gap width and the gap width in the of-pie record.
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
        }
    }

    public bool Has3DShading
    {
        get
        {
            return has3DShading;
        }
        set
        {
            EnsureWorksheet();
            // Only a real change marks the chart dirty.
            if (has3DShading != value)
            {
                has3DShading = value;
                NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
            }
        }
    }

    public bool HasDropLines
    {
        get
        {
            return dropLines != null;
        }
        set
        {
            EnsureWorksheet();
            // Nothing happens, not even a notification, when the requested state equals the
            // current one.
            if (HasDropLines != value)
            {
                if (value)
                {
                    // Passing true applies the default line format to the newly created lines.
                    GetOrCreateDropLines(true);
                }
                else
                {
                    // Resets the line format and drops the reference, so HasDropLines reads false
                    // afterwards.
                    RemoveDropLines();
                }
                NotifyChanged(CellEventKind.ChartLines, EffectFlags.Bevel, ShadowFlags.NoneShadow);
            }
        }
    }

    public bool HasHiLoLines
    {
        get
        {
            return hiLoLines != null;
        }
        set
        {
            EnsureWorksheet();
            if (HasHiLoLines != value)
            {
                if (value)
                {
                    GetOrCreateHiLoLines(true);
                }
                else
                {
                    RemoveHiLoLines();
                }
                NotifyChanged(CellEventKind.ChartLines, EffectFlags.Reflect | EffectFlags.Bevel, ShadowFlags.Inner);
            }
        }
    }

    /// <summary>
    /// Leader lines are exposed through methods rather than a property; presence is again a null
    /// test.
    /// </summary>
    public bool HasLeaderLines()
    {
        return leaderLines != null;
    }

    public void SetHasLeaderLines(bool A_0)
    {
        EnsureWorksheet();
        // Toggles only on a real change, creating with default format or removing as for the other
        // line kinds.
        if (HasLeaderLines() != A_0)
        {
            if (A_0)
            {
                GetOrCreateLeaderLines(true);
            }
            else
            {
                RemoveLeaderLines();
            }
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
        }
    }

    public bool HasRadarAxisLabels
    {
        get
        {
            // Even reading requires a worksheet, because the flag lives on the category axis
            // rather than in this group.
            EnsureWorksheet();
            return GetHasRadarAxisLabels();
        }
        set
        {
            EnsureWorksheet();
            // Stored on the category axis of this group's axis group, not in a field here.
            SetHasRadarAxisLabels(value);
            NotifyChanged(CellEventKind.ChartLines, EffectFlags.Blur, ShadowFlags.NoneShadow);
        }
    }

    public bool HasSeriesLines
    {
        get
        {
            return seriesLines != null;
        }
        set
        {
            EnsureWorksheet();
            // Creates the series lines with default format when turned on and removes them when
            // turned off.
            if (HasSeriesLines != value)
            {
                if (value)
                {
                    GetOrCreateSeriesLines(true);
                }
                else
                {
                    RemoveSeriesLines();
                }
                NotifyChanged(CellEventKind.ChartLines, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
            }
        }
    }

    public bool HasUpDownBars
    {
        get
        {
            return upDownBars != null;
        }
        set
        {
            EnsureWorksheet();
            // The up and down bars are created and removed together as one pair.
            if (HasUpDownBars != value)
            {
                if (value)
                {
                    // Passing true clears format overrides on both bars of the new pair.
                    GetOrCreateUpDownBars(true);
                }
                else
                {
                    RemoveUpDownBars();
                }
                // Signals the same effect and shadow flags as the HasHiLoLines setter, which also
                // drops the cached type info.
                NotifyChanged(CellEventKind.ChartLines, EffectFlags.Reflect | EffectFlags.Bevel, ShadowFlags.Inner);
            }
        }
    }

    public IHiLoLines HiLoLines
    {
        get
        {
            return hiLoLines;
        }
    }

    public int Index
    {
        get
        {
            // Equals the list position after RefreshGroups, and each series of the group stores
            // the same number.
            return index;
        }
    }

    public ILeaderLines LeaderLines()
    {
        // Null when the group has no leader lines.
        return leaderLines;
    }

    public double Overlap
    {
        get
        {
            return overlap;
        }
        set
        {
            EnsureWorksheet();
            // Accepts -100 to 100; the short cast truncates toward zero, so -50.9 is stored as
            // -50.
            ChartPositionHelper.ValidateDoubleRange(value, -100d, 100d, "Overlap");
            overlap = (short)value;
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
        }
    }

    public ITickLabels RadarAxisLabels
    {
        get
        {
            // The tick labels belong to the category axis of this group's axis group, so radar
            // labels share its formatting.
            if (HasRadarAxisLabels)
            {
                return GetCategoryAxis().TickLabels;
            }
            return null;
        }
    }

    public double SecondPlotSize
    {
        get
        {
            if (HasPieSettings())
            {
                return pieSettings.GetSecondPieSize();
            }
            // Without pie settings the getter reports 75, which matches the secondPieSize set by
            // PieSettings.ResetDefaults.
            return 75d;
        }
        set
        {
            EnsureWorksheet();
            // The range 5 to 200 is checked even when the group has no pie settings.
            ChartPositionHelper.ValidateDoubleRange(value, 5d, 200d, "SecondPlotSize");
            // Without pie settings the value is dropped silently and no change is reported.
            if (HasPieSettings())
            {
                // Rounded to a whole percentage, with halves going to even.
                int size = (int)Math.Round(value);
                pieSettings.SetSecondPieSize(size);
                NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
            }
        }
    }

    public ISeriesCollection SeriesCollection
    {
        get
        {
            return GetSeriesCollection();
        }
    }

    public ISeriesLines SeriesLines
    {
        get
        {
            return seriesLines;
        }
    }

    public bool ShowNegativeBubbles
    {
        get
        {
            return showNegativeBubbles;
        }
        set
        {
            EnsureWorksheet();
            // No equality check, so even an unchanged value marks the chart dirty.
            showNegativeBubbles = value;
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
        }
    }

    public SpreadsheetGear.Charts.SizeRepresents SizeRepresents
    {
        get
        {
            return sizeRepresents;
        }
        set
        {
            EnsureWorksheet();
            // The allowed values are decided by ChartPositionHelper.ValidateSizeRepresents.
            ChartPositionHelper.ValidateSizeRepresents(value);
            sizeRepresents = value;
            NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
        }
    }

    public ChartSplitType SplitType
    {
        get
        {
            if (HasPieSettings())
            {
                return pieSettings.GetSplitType();
            }
            // Without pie settings the getter reports Position, the split type set by
            // PieSettings.ResetDefaults.
            return ChartSplitType.Position;
        }
        set
        {
            EnsureWorksheet();
            // Validation runs first, so an invalid value throws even when there are no pie
            // settings to store it in.
            ChartPositionHelper.ValidateChartSplitType(value);
            if (HasPieSettings())
            {
                // Also clears the use-default-split flag, so WriteSplitType will then write the
                // split explicitly.
                pieSettings.SetSplitType(value);
                NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
            }
        }
    }

    public double SplitValue
    {
        get
        {
            if (HasPieSettings())
            {
                return pieSettings.GetSplitValue();
            }
            // Without pie settings the getter reports 2, the splitValue set by
            // PieSettings.ResetDefaults.
            return 2d;
        }
        set
        {
            EnsureWorksheet();
            // No range check here; PieSettings.SetSplitValue validates and clamps according to the
            // current split type.
            if (HasPieSettings())
            {
                pieSettings.SetSplitValue(value);
                NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
            }
        }
    }

    public IUpBars UpBars
    {
        get
        {
            if (!HasUpDownBars)
            {
                return null;
            }
            // GetDownBar returns the pair's upBar field, so this property yields the up bar.
            return upDownBars.GetDownBar();
        }
    }

    public bool VaryByCategories
    {
        get
        {
            return varyByCategories;
        }
        set
        {
            // The equality check comes before EnsureWorksheet, so assigning the current value does
            // nothing even without a worksheet.
            if (varyByCategories != value)
            {
                EnsureWorksheet();
                varyByCategories = value;
                // Reported as a ChartColors change, with ShadowFlags.Inner so the cached type info
                // is rebuilt.
                NotifyChanged(CellEventKind.ChartColors, EffectFlags.Blur | EffectFlags.Bevel | EffectFlags.Emboss, ShadowFlags.Inner);
            }
        }
    }

    /// <summary>
    /// Orders groups for List.Sort in RefreshGroups: first by the family rank from GetSortOrder,
    /// then by axis group, then by index. A pie group (rank 0) sorts before an area group (10), and
    /// a column group (30) before a horizontal bar group (40).
    /// </summary>
    int IComparable.CompareTo(object A_0)
    {
        // A non-ChartContext argument throws InvalidCastException; null passes the cast and fails
        // at the GetSortOrder call.
        ChartContext other = (ChartContext)A_0;
        int mine = GetSortOrder();
        int theirs = other.GetSortOrder();
        if (mine < theirs)
        {
            return -1;
        }
        if (mine > theirs)
        {
            return 1;
        }
        // Second key: primary axis group 0 sorts before secondary 1 within the same family rank.
        mine = axisGroup;
        theirs = other.GetAxisGroupIndex();
        if (mine < theirs)
        {
            return -1;
        }
        if (mine > theirs)
        {
            return 1;
        }
        // List.Sort is not stable, so this last key, the distinct current index, keeps
        // equal-ranked groups in their previous relative order.
        mine = index;
        theirs = other.index;
        if (mine < theirs)
        {
            return -1;
        }
        if (mine > theirs)
        {
            return 1;
        }
        return 0;
    }

    internal Month2 GetSubtype()
    {
        // Taken from the cached type info, which assigns it per family.
        return GetChartTypeInfo().GetChartSubtype();
    }

    /// <summary>
    /// Default label position per family: stacked bars get Center and unstacked bars OutsideEnd,
    /// doughnuts (a hole size above 0) Center and plain pies BestFit. Families not listed fall to
    /// Center.
    /// </summary>
    internal DataLabelPosition GetDataLabelPosition()
    {
        switch (family)
        {
            default:
                return DataLabelPosition.Center;
            case ChartFamily.Bar:
                if (IsStackedAny())
                {
                    return DataLabelPosition.Center;
                }
                return DataLabelPosition.OutsideEnd;
            case ChartFamily.OfPie:
                return DataLabelPosition.BestFit;
            case ChartFamily.Pie:
                if (HasHoleSize())
                {
                    return DataLabelPosition.Center;
                }
                return DataLabelPosition.BestFit;
            case ChartFamily.Radar:
                return DataLabelPosition.OutsideEnd;
            case ChartFamily.Line:
            case ChartFamily.Scatter:
                return DataLabelPosition.Right;
            case ChartFamily.Area:
            case ChartFamily.Surface:
                return DataLabelPosition.Center;
        }
    }

    internal bool IsDataLabelPositionValid(DataLabelPosition A_0)
    {
        // The enum's default value is accepted for every family.
        if (A_0 == default(DataLabelPosition))
        {
            return true;
        }
        switch (family)
        {
            default:
                return false;
            case ChartFamily.Bar:
                // IsCategorySeries is true when the chart is 3D, so 3D bar groups accept no
                // explicit position at all.
                if (!IsCategorySeries())
                {
                    switch (A_0)
                    {
                        case DataLabelPosition.OutsideEnd:
                            // OutsideEnd is rejected for stacked bars; for example a stacked
                            // column group accepts InsideEnd but not OutsideEnd.
                            return !IsStackedAny();
                        case DataLabelPosition.InsideEnd:
                        case DataLabelPosition.Center:
                        case DataLabelPosition.InsideBase:
                            return true;
                    }
                }
                return false;
            case ChartFamily.OfPie:
            case ChartFamily.Pie:
                switch (A_0)
                {
                    case DataLabelPosition.OutsideEnd:
                    case DataLabelPosition.InsideEnd:
                    case DataLabelPosition.Center:
                    case DataLabelPosition.BestFit:
                        // Each of these four positions is accepted only without a hole, so a
                        // doughnut accepts only the default value.
                        return !HasHoleSize();
                    default:
                        return false;
                }
            case ChartFamily.Line:
            case ChartFamily.Scatter:
                // Like bars, line and scatter groups accept explicit positions only when the chart
                // is 2D.
                if (!IsCategorySeries())
                {
                    switch (A_0)
                    {
                        case DataLabelPosition.Center:
                        case DataLabelPosition.Above:
                        case DataLabelPosition.Below:
                        case DataLabelPosition.Left:
                        case DataLabelPosition.Right:
                            return true;
                    }
                }
                return false;
            case ChartFamily.Area:
            case ChartFamily.Radar:
            case ChartFamily.Surface:
                // Area, radar and surface groups accept only the default value checked above.
                return false;
        }
    }

    internal bool SupportsFeature(Size2 A_0)
    {
        // Size2.Tiny is supported only by bubble groups and Size2.Medium only by pie and of-pie
        // groups; Small, Big and Huge by every group; any other value by none.
        switch (A_0)
        {
            default:
                return false;
            case Size2.Tiny:
                return IsBubble();
            case Size2.Medium:
                return family == ChartFamily.Pie || family == ChartFamily.OfPie;
            case Size2.Small:
            case Size2.Big:
            case Size2.Huge:
                return true;
        }
    }

    internal Axes.AxesImpl GetChartFormat()
    {
        // The axes object belongs to the chart model and is shared by all groups; GetAxis picks
        // this group's axis group from it.
        return GetChartModel().GetAxesImpl();
    }

    internal int GetAxisGroupIndex()
    {
        return axisGroup;
    }

    internal ChartAdapter GetChartModel()
    {
        // Goes through the owning collection, so it stops working once ReleaseResources has
        // cleared that reference.
        return groups.GetChartModel();
    }

    internal ChartFamily GetSeriesKind()
    {
        // Despite the name this returns the chart family, which FindGroup compares against.
        return family;
    }

    internal ChartType GetChartType()
    {
        return GetChartTypeInfo().GetChartType();
    }

    internal ChartKind GetChartTypeKind()
    {
        return GetChartTypeInfo().GetChartTypeKind();
    }

    internal ChartTypeInfo GetChartTypeInfo()
    {
        // Built on first use and kept until ApplyChangeFlags with ShadowFlags.Inner clears it;
        // building it also clears the layout of each series.
        if (typeInfo == null)
        {
            typeInfo = new ChartTypeInfo(this);
        }
        return typeInfo;
    }

    internal ChartLayout.SeriesLayout GetDataSource(bool A_0)
    {
        // Looks up the chart model's series layout by this group's index.
        return GetChartModel().GetSeriesLayout(index, A_0);
    }

    /// <summary>
    /// Starts from the chart-wide setting and adjusts it to what the family can draw. For example a
    /// stacked area or stacked line group turns any setting into Zero, and a bar or pie group turns
    /// Interpolated into NotPlotted.
    /// </summary>
    internal DisplayBlanksAs GetDisplayBlanksAs()
    {
        DisplayBlanksAs displayBlanksAs = GetChartModel().DisplayBlanksAs;
        switch (family)
        {
            case ChartFamily.Area:
                if (IsStackedAny())
                {
                    // Stacked area always draws blanks as zero, whatever the chart setting.
                    displayBlanksAs = DisplayBlanksAs.Zero;
                }
                else if (displayBlanksAs == DisplayBlanksAs.Interpolated)
                {
                    // Unstacked area cannot interpolate, so Interpolated becomes NotPlotted.
                    displayBlanksAs = DisplayBlanksAs.NotPlotted;
                }
                break;
            case ChartFamily.Bar:
            case ChartFamily.Pie:
                if (displayBlanksAs == DisplayBlanksAs.Interpolated)
                {
                    displayBlanksAs = DisplayBlanksAs.NotPlotted;
                }
                break;
            case ChartFamily.Radar:
                // Only filled radar groups change, and only when the chart setting is the enum's
                // default value.
                if (IsFilled() && displayBlanksAs == default(DisplayBlanksAs))
                {
                    displayBlanksAs = DisplayBlanksAs.Zero;
                }
                break;
            case ChartFamily.Line:
            case ChartFamily.Scatter:
                if (IsStackedAny())
                {
                    displayBlanksAs = DisplayBlanksAs.Zero;
                }
                break;
            case ChartFamily.Surface:
                break;
        }
        return displayBlanksAs;
    }

    internal SeriesStyle GetSeriesStyle()
    {
        return seriesStyle;
    }

    internal int GetFirstSliceAngle()
    {
        return firstSliceAngle;
    }

    internal void SetFirstSliceAngle(int A_0)
    {
        // Stores the value without validation; the FirstSliceAngle setter validates and rounds
        // before calling this.
        firstSliceAngle = (ushort)A_0;
    }

    internal bool IsCategorySeries()
    {
        // Returns whether the chart is 3D; ChartTypeInfo and several label checks use it as their
        // 3D test.
        return GetChartModel().Is3D();
    }

    internal bool ShowsBlanksAsGaps()
    {
        // Both the 3D view must be unclustered and the group unstacked.
        return !GetChartModel().GetView3DImpl().IsClustered() && !IsStacked();
    }

    internal bool HasPieSettings()
    {
        return pieSettings != null;
    }

    internal bool IsBarOfPie()
    {
        // Justification.Right is how the pie settings encode bar-of-pie; Centre encodes
        // pie-of-pie.
        return HasPieSettings() && pieSettings.GetOfPieKind() == Justification.Right;
    }

    internal bool IsBubble()
    {
        return isBubble;
    }

    internal bool IsCategoryAxisDate()
    {
        // True when the category axis scale reports itself as a value scale.
        return GetCategoryAxis().GetScale().IsValueScale();
    }

    internal bool DisplaysBlanksAsZero()
    {
        // Compares against the family-adjusted setting from GetDisplayBlanksAs, not the raw chart
        // setting.
        return GetDisplayBlanksAs() == DisplayBlanksAs.Zero;
    }

    internal bool HasHoleSize()
    {
        return holeSize > 0;
    }

    internal bool IsFilled()
    {
        return filled;
    }

    /// <summary>
    /// Outside-end labels are allowed only on 2D charts: every 2D area, bar, line, radar and
    /// scatter group, and pie groups without a hole. Surface and of-pie groups fall through to
    /// false.
    /// </summary>
    internal bool AllowsOutsideEndLabels()
    {
        if (!IsCategorySeries())
        {
            switch (GetSeriesKind())
            {
                case ChartFamily.Surface:
                    break;
                case ChartFamily.Pie:
                    return !HasHoleSize();
                case ChartFamily.Area:
                case ChartFamily.Bar:
                case ChartFamily.Line:
                case ChartFamily.Radar:
                case ChartFamily.Scatter:
                    return true;
            }
        }
        return false;
    }

    internal bool IsBubbleSeries()
    {
        // True for the whole Scatter family, bubble or not.
        return family == ChartFamily.Scatter;
    }

    internal bool IsStacked()
    {
        return stacked;
    }

    internal bool IsStacked100()
    {
        return stacked100;
    }

    internal bool IsStackedAny()
    {
        // Either flag counts; stacked100 alone is possible after binary loading.
        return IsStacked() || IsStacked100();
    }

    internal bool IsHighLowStock()
    {
        // Needs exactly three series: a 2D-or-3D Line family group with high-low lines, unstacked
        // and with 3 series counts as high-low-close stock.
        return family == ChartFamily.Line && HasHiLoLines && !IsStackedAny() && GetSeriesCollection().Count == 3;
    }

    internal bool IsOpenHighLowCloseStock()
    {
        // Four unstacked Line family series plus up/down bars count as open-high-low-close;
        // high-low lines are not required here.
        return family == ChartFamily.Line && HasUpDownBars && !IsStackedAny() && GetSeriesCollection().Count == 4;
    }

    internal bool IsHorizontalBar()
    {
        return horizontal;
    }

    internal Density GetPlotOrder()
    {
        // Scatter-family groups get Density.High and all others Density.Low.
        if (!IsBubbleSeries())
        {
            return Density.Low;
        }
        return Density.High;
    }

    internal SeriesCollection2 GetSeriesCollection()
    {
        return seriesCollection;
    }

    internal bool IsVaryingByCategory()
    {
        // Needs both the stored flag and a single-series type; for example a pie always qualifies
        // when varyByCategories is set, while a line group qualifies only with exactly one series.
        return varyByCategories && IsSingleSeries();
    }

    internal bool IsSingleSeries()
    {
        return GetChartTypeInfo().IsSingleSeriesFlag();
    }

    /// <summary>
    /// Group-level series style host; the index lookup reports no index and forwarded changes are
    /// ignored.
    /// </summary>
    Month2 SeriesStyle.ISeriesHost.UseLegacyLayout()
    {
        return Month2.January;
    }

    ChartAdapter SeriesStyle.ISeriesHost.IsLayoutLoaded()
    {
        return GetChartModel();
    }

    bool SeriesStyle.ISeriesHost.TryGetIndex(out int A_0)
    {
        A_0 = 0;
        return false;
    }

    void SeriesStyle.ISeriesHost.ForwardChange(MarkerStyle2 A_0)
    {
    }

    /// <summary>
    /// Group-level data label source: no own text, no linked data and never shown by itself; text
    /// formatting comes from the chart's default text format.
    /// </summary>
    bool DataLabel.IDataLabelSource.UseLegacyLayout()
    {
        return false;
    }

    void DataLabel.IDataLabelSource.SetDeleted(bool A_0)
    {
    }

    int DataLabel.IDataLabelSource.Refresh()
    {
        return 0;
    }

    CellFormat DataLabel.IDataLabelSource.GetTextBody(bool A_0)
    {
        return GetChartModel().GetDefaultTextFormat();
    }

    string DataLabel.IDataLabelSource.GetText()
    {
        return null;
    }

    bool DataLabel.IDataLabelSource.ValidateText(bool A_0)
    {
        return false;
    }

    bool DataLabel.IDataLabelSource.HasLinkedData()
    {
        return false;
    }

    bool DataLabel.IDataLabelSource.IsShown()
    {
        return false;
    }

    void DataLabel.IDataLabelSource.ClearText()
    {
        // The only member here with an effect: it marks the chart dirty without dropping any
        // cache.
        NotifyChanged(CellEventKind.ChartGroup, EffectFlags.NoneEffect, ShadowFlags.NoneShadow);
    }

    void DataLabel.IDataLabelSource.SetTextBody(CellFormat A_0)
    {
    }

    /// <summary>
    /// Tears the group down in order: series first, then both label objects detached from the
    /// worksheet, then every optional child, and only then the references themselves. The group
    /// cannot be used afterwards because the chart model is no longer reachable.
    /// </summary>
    internal void ReleaseResources(Worksheet2 sheet)
    {
        // Clears this group's cached series list and detaches the collection from this group.
        seriesCollection.ReleaseSeries();
        defaultDataLabel.Detach(sheet);
        dataLabels.Detach(sheet);
        RemovePieSettings();
        RemoveDropLines();
        RemoveHiLoLines();
        RemoveLeaderLines();
        RemoveSeriesLines();
        RemoveUpDownBars();
        // Cleared last, because the Remove calls above may still need the chart model while
        // resetting formats.
        groups = null;
        typeInfo = null;
        seriesCollection = null;
        seriesStyle = null;
        defaultDataLabel = null;
        dataLabels = null;
    }

    /// <summary>
    /// Applies the style set to both the default and the read-time data label objects.
    /// </summary>
    internal void ApplyStyleSheet(FormulaNodes.NodeVisitor A_0)
    {
        defaultDataLabel.ApplyStyleSet(A_0);
        dataLabels.ApplyStyleSet(A_0);
    }

    internal void ResetStyle()
    {
        // Clears formatting on both data label objects; nothing else in the group is reset.
        defaultDataLabel.ClearFormatting();
        dataLabels.ClearFormatting();
    }

    internal void RequireBubbleChart()
    {
        if (!IsBubble())
        {
            // ThrowInvalidOperation is expected to throw, so nothing follows for non-bubble
            // groups.
            ChartPositionHelper.ThrowInvalidOperation("This operation is only valid on Bubble charts.");
        }
    }

    internal void RequireErrorBarDirection(ErrorBarDirection A_0)
    {
        // Per ChartTypeInfo, Y error bars are supported by 2D area, bar and line groups and by
        // scatter groups, and X error bars only by scatter groups.
        if (!GetChartTypeInfo().SupportsErrorBarDirection(A_0))
        {
            ChartPositionHelper.ThrowInvalidChartType();
        }
    }

    internal void RequireErrorBars()
    {
        // The check reads the type info's leader-lines flag, which ChartTypeInfo sets for
        // unstacked 2D area, bar and line groups and for scatter groups.
        if (!GetChartTypeInfo().HasLeaderLinesFlag())
        {
            ChartPositionHelper.ThrowInvalidChartType();
        }
    }

    internal void AddSeriesStyle(SeriesStyle A_0)
    {
        // Copies the style into each series of this group through CopyAxisData.
        GetSeriesCollection().ApplySeriesStyle(A_0);
    }

    internal AxisAdapter GetAxis(AxisType A_0)
    {
        // Axes are looked up in the chart model's axes object by type and by this group's axis
        // group.
        return GetChartFormat().GetAxis(A_0, GetAxisGroupIndex());
    }

    internal AxisAdapter GetCategoryAxis()
    {
        return GetAxis(AxisType.Category);
    }

    internal AxisAdapter GetValueAxis()
    {
        return GetAxis(AxisType.Value);
    }

    /// <summary>
    /// Derives the concrete ChartType from a kind plus style flags. Values start from the
    /// group-level style. If the group has series, the first series' get_LineDrawn value, marker
    /// visibility, explosion and bubble 3D flag replace them. With no series, lines and markers
    /// count as true and bubble 3D as false.
    /// </summary>
    internal ChartType ResolveChartType(ChartKind A_0)
    {
        ChartRecords firstSeries = GetSeriesCollection().HasSeries() ? GetSeriesCollection().GetFirstSeries() : null;
        SeriesStyle firstStyle = firstSeries != null ? firstSeries.GetSeriesData() : null;
        BarShape barShape = seriesStyle.GetBarShape().GetShape();
        bool smooth = seriesStyle.GetFlags3().GetSmooth();
        bool exploded = seriesStyle.GetExplosion().HasExplosion();
        bool lines = true;
        bool markers = true;
        bool bubble3D = false;
        if (firstStyle != null)
        {
            lines = firstStyle.GetShapeFormat().get_LineDrawn();
            markers = firstStyle.GetMarker().IsVisible();
            exploded = firstStyle.GetExplosion().HasExplosion();
            bubble3D = firstStyle.GetFlags3().GetBubble3D();
        }
        // Worked example: a non-bubble scatter group with no series and no smoothing keeps lines
        // and markers at true and resolves to XYScatterLines.
        return ResolveChartTypeFromFlags(A_0, barShape, lines, markers, exploded, bubble3D, smooth);
    }

    internal ChartType ResolveChartTypeFromSeries(ChartRecords A_0)
    {
        // The series' own style supplies shape, smoothing, lines, markers and bubble 3D.
        SeriesStyle style = A_0.GetSeriesData();
        BarShape barShape = style.GetBarShape().GetShape();
        bool smooth = style.GetFlags3().GetSmooth();
        // Explosion comes from the group's first series even when another series is passed in.
        bool exploded = GetSeriesCollection().GetFirstSeries().GetSeriesData().GetExplosion().HasExplosion();
        bool lines = style.GetShapeFormat().get_LineDrawn();
        bool markers = style.GetMarker().IsVisible();
        bool bubble3D = style.GetFlags3().GetBubble3D();
        // The kind is taken from the cached type info, so the result only differs from
        // GetChartType in the per-series flags.
        return ResolveChartTypeFromFlags(GetChartTypeKind(), barShape, lines, markers, exploded, bubble3D, smooth);
    }

    /// <summary>
    /// Maps a chart kind plus flags to a concrete ChartType. As callers pass them, A_1 is the bar
    /// shape, A_2 line drawn, A_3 marker visible, A_4 exploded, A_5 bubble 3D and A_6 smooth;
    /// stacking, filling and bubble state come from this group's fields. Unknown kinds resolve to
    /// Area.
    /// </summary>
    internal ChartType ResolveChartTypeFromFlags(ChartKind A_0, BarShape A_1, bool A_2, bool A_3, bool A_4, bool A_5, bool A_6)
    {
        switch (A_0)
        {
            default:
                return ChartType.Area;
            case ChartKind.Area:
                // stacked100 is tested before stacked in every branch, because percent-stacked
                // groups also have stacked set.
                if (stacked100)
                {
                    return ChartType.AreaStacked100;
                }
                if (stacked)
                {
                    return ChartType.AreaStacked;
                }
                return ChartType.Area;
            case ChartKind.Area3D:
                if (stacked100)
                {
                    return ChartType.AreaStacked1003D;
                }
                if (stacked)
                {
                    return ChartType.AreaStacked3D;
                }
                return ChartType.Area3D;
            case ChartKind.Bar:
                if (stacked100)
                {
                    return ChartType.BarStacked100;
                }
                if (stacked)
                {
                    return ChartType.BarStacked;
                }
                return ChartType.BarClustered;
            case ChartKind.Bar3D:
                // Cone, cylinder and pyramid shapes choose their own families of types; any other
                // shape falls through to the box-shaped 3D bar types below.
                switch (A_1)
                {
                    case BarShape.ConeToMax:
                    case BarShape.ConeToPoint:
                        if (stacked100)
                        {
                            return ChartType.ConeBarStacked100;
                        }
                        if (stacked)
                        {
                            return ChartType.ConeBarStacked;
                        }
                        return ChartType.ConeBarClustered;
                    case BarShape.Cylinder:
                        if (stacked100)
                        {
                            return ChartType.CylinderBarStacked100;
                        }
                        if (stacked)
                        {
                            return ChartType.CylinderBarStacked;
                        }
                        return ChartType.CylinderBarClustered;
                    case BarShape.PyramidToMax:
                    case BarShape.PyramidToPoint:
                        if (stacked100)
                        {
                            return ChartType.PyramidBarStacked100;
                        }
                        if (stacked)
                        {
                            return ChartType.PyramidBarStacked;
                        }
                        return ChartType.PyramidBarClustered;
                }
                if (stacked100)
                {
                    return ChartType.BarStacked1003D;
                }
                if (stacked)
                {
                    return ChartType.BarStacked3D;
                }
                return ChartType.BarClustered3D;
            case ChartKind.Column:
                if (stacked100)
                {
                    return ChartType.ColumnStacked100;
                }
                if (stacked)
                {
                    return ChartType.ColumnStacked;
                }
                return ChartType.ColumnClustered;
            case ChartKind.Column3D:
                // Only Column3D depends on clustering: an unstacked, unclustered 3D column
                // resolves to the plain 3D types such as Column3D or ConeCol.
                bool clustered = GetChartModel().GetView3DImpl().IsClustered();
                switch (A_1)
                {
                    case BarShape.ConeToMax:
                    case BarShape.ConeToPoint:
                        if (stacked100)
                        {
                            return ChartType.ConeColStacked100;
                        }
                        if (stacked)
                        {
                            return ChartType.ConeColStacked;
                        }
                        if (clustered)
                        {
                            return ChartType.ConeColClustered;
                        }
                        return ChartType.ConeCol;
                    case BarShape.Cylinder:
                        if (stacked100)
                        {
                            return ChartType.CylinderColStacked100;
                        }
                        if (stacked)
                        {
                            return ChartType.CylinderColStacked;
                        }
                        if (clustered)
                        {
                            return ChartType.CylinderColClustered;
                        }
                        return ChartType.CylinderCol;
                    case BarShape.PyramidToMax:
                    case BarShape.PyramidToPoint:
                        if (stacked100)
                        {
                            return ChartType.PyramidColStacked100;
                        }
                        if (stacked)
                        {
                            return ChartType.PyramidColStacked;
                        }
                        if (clustered)
                        {
                            return ChartType.PyramidColClustered;
                        }
                        return ChartType.PyramidCol;
                }
                if (stacked100)
                {
                    return ChartType.ColumnStacked1003D;
                }
                if (stacked)
                {
                    return ChartType.ColumnStacked3D;
                }
                if (clustered)
                {
                    return ChartType.ColumnClustered3D;
                }
                return ChartType.Column3D;
            case ChartKind.Doughnut:
                // Exploded comes from A_4, which callers fill from the first series' explosion
                // when series exist.
                if (A_4)
                {
                    return ChartType.DoughnutExploded;
                }
                return ChartType.Doughnut;
            case ChartKind.Line:
                // The stock checks come before the marker check, so a Line group with high-low
                // lines and 3 unstacked series is StockHLC regardless of markers; with 4 series
                // and up/down bars it is StockOHLC.
                if (IsHighLowStock())
                {
                    return ChartType.StockHLC;
                }
                if (IsOpenHighLowCloseStock())
                {
                    return ChartType.StockOHLC;
                }
                // Markers pick the marker variants; stacking then chooses among them as for the
                // other kinds.
                if (A_3)
                {
                    if (stacked100)
                    {
                        return ChartType.LineMarkersStacked100;
                    }
                    if (stacked)
                    {
                        return ChartType.LineMarkersStacked;
                    }
                    return ChartType.LineMarkers;
                }
                if (stacked100)
                {
                    return ChartType.LineStacked100;
                }
                if (stacked)
                {
                    return ChartType.LineStacked;
                }
                return ChartType.Line;
            case ChartKind.Line3D:
                // Line3D has one type only, so stacking and markers are ignored.
                return ChartType.Line3D;
            case ChartKind.Pie:
                // Any pie settings make this an of-pie type; only Justification.Right gives
                // BarOfPie, anything else PieOfPie.
                if (HasPieSettings())
                {
                    if (pieSettings.GetOfPieKind() == Justification.Right)
                    {
                        return ChartType.BarOfPie;
                    }
                    return ChartType.PieOfPie;
                }
                if (A_4)
                {
                    return ChartType.PieExploded;
                }
                return ChartType.Pie;
            case ChartKind.Pie3D:
                if (A_4)
                {
                    return ChartType.PieExploded3D;
                }
                return ChartType.Pie3D;
            case ChartKind.Radar:
                if (IsFilled())
                {
                    return ChartType.RadarFilled;
                }
                if (A_3)
                {
                    return ChartType.RadarMarkers;
                }
                return ChartType.Radar;
            case ChartKind.Scatter:
                // Bubble groups choose only between 2D and 3D-effect bubbles; line, marker and
                // smooth flags do not apply.
                if (IsBubble())
                {
                    if (A_5)
                    {
                        return ChartType.Bubble3DEffect;
                    }
                    return ChartType.Bubble;
                }
                // With markers, smoothing wins over lines: smooth gives XYScatterSmooth, else
                // lines give XYScatterLines, else plain XYScatter.
                if (A_3)
                {
                    if (A_6)
                    {
                        return ChartType.XYScatterSmooth;
                    }
                    if (A_2)
                    {
                        return ChartType.XYScatterLines;
                    }
                    return ChartType.XYScatter;
                }
                // Without markers the lines flag is not consulted: smooth gives
                // XYScatterSmoothNoMarkers and anything else XYScatterLinesNoMarkers.
                if (A_6)
                {
                    return ChartType.XYScatterSmoothNoMarkers;
                }
                return ChartType.XYScatterLinesNoMarkers;
            case ChartKind.Surface:
                // Top-down viewing is a property of the chart's 3D view, while filled belongs to
                // this group.
                bool topView = GetChartModel().GetView3DImpl().IsTopDown();
                if (IsFilled())
                {
                    if (topView)
                    {
                        return ChartType.SurfaceTopView;
                    }
                    return ChartType.Surface;
                }
                if (topView)
                {
                    return ChartType.SurfaceTopViewWireframe;
                }
                return ChartType.SurfaceWireframe;
        }
    }

    internal DataLabel GetDataLabelsFormat(Step A_0)
    {
        // Step.Read selects the label object filled while reading XML, Step.Start the default one;
        // any other step gives null.
        switch (A_0)
        {
            case Step.Read:
                return dataLabels;
            case Step.Start:
                return defaultDataLabel;
        }
        return null;
    }

    /// <summary>
    /// Builds option flags by source. For Source.File: View when blanks show as zero, Admin when
    /// the group has pie settings, Edit when the value axis is logarithmic. For Source.Web: View as
    /// before, Edit when the category axis is a logarithmic value scale, and the density from
    /// GetPlotOrder. Any other source gives NonePerm and Sparse.
    /// </summary>
    internal void GetAxisOptions(Source A_0, out Permissions A_1, out Density A_2)
    {
        A_1 = Permissions.NonePerm;
        A_2 = Density.Sparse;
        if (A_0 == Source.File)
        {
            if (DisplaysBlanksAsZero())
            {
                A_1 = A_1 | Permissions.View;
            }
            if (HasPieSettings())
            {
                A_1 = A_1 | Permissions.Admin;
            }
            if (GetValueAxis().GetScale().GetScaleType() == ScaleType.Logarithmic)
            {
                A_1 = A_1 | Permissions.Edit;
            }
        }
        else if (A_0 == Source.Web)
        {
            if (DisplaysBlanksAsZero())
            {
                A_1 = A_1 | Permissions.View;
            }
            AxisAdapter.AxisScale scale = GetCategoryAxis().GetScale();
            if (scale.IsValueScale() && scale.GetScaleType() == ScaleType.Logarithmic)
            {
                A_1 = A_1 | Permissions.Edit;
            }
            A_2 = GetPlotOrder();
        }
    }

    /// <summary>
    /// Used when a series joins an existing group: it moves the group to another axis group and
    /// drops the cached type info without touching the chart-type settings.
    /// </summary>
    internal void ConfigureSharedAxis(int A_0)
    {
        SetAxisGroupIndex(A_0);
        ApplyChangeFlags(ShadowFlags.Inner);
    }

    /// <summary>
    /// Resets this group to chart type A_0 on axis group A_1. It first restores the type-related
    /// defaults, then sets family and flags per type, applies 3D and of-pie settings, creates any
    /// lines the type needs, and finally lets the series style, every series and the axes adapt to
    /// the new type.
    /// </summary>
    internal void ConfigureChartType(ChartType A_0, int A_1)
    {
        bool is3D = false;
        bool clustered = false;
        bool topView = false;
        bool hiLo = false;
        bool withSeriesLines = false;
        bool withUpDownBars = false;
        Justification ofPieKind = Justification.Left;
        // These fields are reset on every call; bubbleScale, firstSliceAngle, sizeRepresents,
        // showNegativeBubbles, hasShadow and has3DShading keep their previous values.
        isBubble = false;
        filled = false;
        horizontal = false;
        stacked = false;
        stacked100 = false;
        varyByCategories = false;
        holeSize = 0;
        gapWidth = 150;
        overlap = 0;
        // Types not listed here leave family as it was while the flags above are still reset.
        switch (A_0)
        {
            case ChartType.Area:
                family = ChartFamily.Area;
                break;
            case ChartType.Area3D:
                family = ChartFamily.Area;
                is3D = true;
                break;
            case ChartType.AreaStacked:
                family = ChartFamily.Area;
                stacked = true;
                break;
            case ChartType.AreaStacked100:
                family = ChartFamily.Area;
                stacked100 = true;
                stacked = true;
                break;
            case ChartType.AreaStacked1003D:
                family = ChartFamily.Area;
                is3D = true;
                stacked100 = true;
                stacked = true;
                break;
            case ChartType.AreaStacked3D:
                family = ChartFamily.Area;
                is3D = true;
                stacked = true;
                break;
            case ChartType.BarClustered:
                family = ChartFamily.Bar;
                horizontal = true;
                break;
            case ChartType.BarStacked:
                family = ChartFamily.Bar;
                stacked = true;
                horizontal = true;
                // Stacked bar and column types start with full overlap so stacked segments sit on
                // one another.
                overlap = 100;
                break;
            case ChartType.BarStacked100:
                family = ChartFamily.Bar;
                stacked100 = true;
                stacked = true;
                horizontal = true;
                overlap = 100;
                break;
            // Justification.Right is the bar-of-pie marker, read back by IsBarOfPie and
            // ResolveChartTypeFromFlags.
            case ChartType.BarOfPie:
                family = ChartFamily.OfPie;
                ofPieKind = Justification.Right;
                withSeriesLines = true;
                varyByCategories = true;
                break;
            case ChartType.Bubble:
            case ChartType.Bubble3DEffect:
                family = ChartFamily.Scatter;
                isBubble = true;
                break;
            case ChartType.ColumnClustered:
                family = ChartFamily.Bar;
                break;
            case ChartType.ColumnStacked:
                family = ChartFamily.Bar;
                stacked = true;
                overlap = 100;
                break;
            case ChartType.ColumnStacked100:
                family = ChartFamily.Bar;
                stacked100 = true;
                stacked = true;
                overlap = 100;
                break;
            case ChartType.Doughnut:
            case ChartType.DoughnutExploded:
                family = ChartFamily.Pie;
                // A doughnut is a Pie family group with a nonzero hole size; 50 is the starting
                // size.
                holeSize = 50;
                varyByCategories = true;
                break;
            case ChartType.Line3D:
                family = ChartFamily.Line;
                is3D = true;
                break;
            case ChartType.Line:
            case ChartType.LineMarkers:
                family = ChartFamily.Line;
                break;
            case ChartType.LineMarkersStacked:
            case ChartType.LineStacked:
                family = ChartFamily.Line;
                stacked = true;
                break;
            case ChartType.LineMarkersStacked100:
            case ChartType.LineStacked100:
                family = ChartFamily.Line;
                stacked100 = true;
                stacked = true;
                break;
            case ChartType.Pie:
            case ChartType.PieExploded:
                family = ChartFamily.Pie;
                varyByCategories = true;
                break;
            case ChartType.Pie3D:
            case ChartType.PieExploded3D:
                family = ChartFamily.Pie;
                is3D = true;
                varyByCategories = true;
                break;
            case ChartType.PieOfPie:
                family = ChartFamily.OfPie;
                ofPieKind = Justification.Centre;
                withSeriesLines = true;
                varyByCategories = true;
                break;
            case ChartType.BarClustered3D:
            case ChartType.ConeBarClustered:
            case ChartType.CylinderBarClustered:
            case ChartType.PyramidBarClustered:
                family = ChartFamily.Bar;
                clustered = true;
                is3D = true;
                horizontal = true;
                break;
            case ChartType.BarStacked3D:
            case ChartType.ConeBarStacked:
            case ChartType.CylinderBarStacked:
            case ChartType.PyramidBarStacked:
                family = ChartFamily.Bar;
                is3D = true;
                stacked = true;
                horizontal = true;
                overlap = 100;
                break;
            case ChartType.BarStacked1003D:
            case ChartType.ConeBarStacked100:
            case ChartType.CylinderBarStacked100:
            case ChartType.PyramidBarStacked100:
                family = ChartFamily.Bar;
                is3D = true;
                stacked100 = true;
                stacked = true;
                horizontal = true;
                overlap = 100;
                break;
            case ChartType.Column3D:
            case ChartType.ConeCol:
            case ChartType.CylinderCol:
            case ChartType.PyramidCol:
                family = ChartFamily.Bar;
                is3D = true;
                break;
            case ChartType.ColumnClustered3D:
            case ChartType.ConeColClustered:
            case ChartType.CylinderColClustered:
            case ChartType.PyramidColClustered:
                family = ChartFamily.Bar;
                clustered = true;
                is3D = true;
                break;
            case ChartType.ColumnStacked3D:
            case ChartType.ConeColStacked:
            case ChartType.CylinderColStacked:
            case ChartType.PyramidColStacked:
                family = ChartFamily.Bar;
                is3D = true;
                stacked = true;
                overlap = 100;
                break;
            case ChartType.ColumnStacked1003D:
            case ChartType.ConeColStacked100:
            case ChartType.CylinderColStacked100:
            case ChartType.PyramidColStacked100:
                family = ChartFamily.Bar;
                is3D = true;
                stacked100 = true;
                stacked = true;
                overlap = 100;
                break;
            case ChartType.RadarFilled:
                family = ChartFamily.Radar;
                filled = true;
                break;
            case ChartType.Radar:
            case ChartType.RadarMarkers:
                family = ChartFamily.Radar;
                break;
            case ChartType.StockHLC:
                family = ChartFamily.Line;
                // Stock types are Line groups whose stock nature is later inferred from high-low
                // lines, up/down bars and the series count.
                hiLo = true;
                break;
            case ChartType.StockOHLC:
                family = ChartFamily.Line;
                hiLo = true;
                withUpDownBars = true;
                break;
            case ChartType.Surface:
                family = ChartFamily.Surface;
                is3D = true;
                filled = true;
                break;
            case ChartType.SurfaceTopView:
                family = ChartFamily.Surface;
                topView = true;
                is3D = true;
                filled = true;
                break;
            case ChartType.SurfaceTopViewWireframe:
                family = ChartFamily.Surface;
                topView = true;
                is3D = true;
                break;
            case ChartType.SurfaceWireframe:
                family = ChartFamily.Surface;
                is3D = true;
                break;
            case ChartType.XYScatter:
            case ChartType.XYScatterLines:
            case ChartType.XYScatterLinesNoMarkers:
            case ChartType.XYScatterSmooth:
            case ChartType.XYScatterSmoothNoMarkers:
                family = ChartFamily.Scatter;
                break;
        }
        // The 3D view belongs to the chart model rather than the group, so these three settings
        // change the view for every group of the chart.
        ChartAdapter.View3D view = GetChartModel().GetView3DImpl();
        view.SetPresent(is3D);
        view.SetClustered(clustered);
        view.SetTopDownView(topView);
        // Left is the no-of-pie value here: of-pie types create the settings (with defaults on
        // first creation) and set the kind, and other types remove them.
        if (ofPieKind != Justification.Left)
        {
            GetOrCreatePieSettings(true).SetOfPieKind(ofPieKind);
        }
        else
        {
            RemovePieSettings();
        }
        // Lines and bars are only created here, never removed, so lines from a previous type stay
        // when the new type does not need them.
        if (hiLo)
        {
            GetOrCreateHiLoLines(true);
        }
        if (withSeriesLines)
        {
            GetOrCreateSeriesLines(true);
        }
        if (withUpDownBars)
        {
            GetOrCreateUpDownBars(true);
        }
        // The axis group and the cleared type-info cache must be in place before the style, series
        // and axes below adapt to the new type.
        SetAxisGroupIndex(A_1);
        ApplyChangeFlags(ShadowFlags.Inner);
        seriesStyle.ApplyChartType(A_0, A_1);
        GetSeriesCollection().ConfigureSeries(A_0, A_1);
        GetChartFormat().ApplyChartType(A_0, A_1);
    }

    internal void SetAxisGroupIndex(int A_0)
    {
        axisGroup = A_0;
        // Makes sure the axes object has an axis group for this number before anything asks for
        // this group's axes.
        GetChartFormat().EnsureAxisGroup(A_0);
    }

    internal void SetBarShape(BarShape A_0)
    {
        // The group style and every series get the same shape, keeping them consistent for
        // ResolveChartType and ResolveChartTypeFromSeries.
        seriesStyle.GetBarShape().SetShape(A_0);
        GetSeriesCollection().SetSeriesBarShape(A_0);
    }

    /// <summary>
    /// ShadowFlags.Inner drops the cached type info and ShadowFlags.Outer drops the cached series
    /// list; both are rebuilt lazily on next use.
    /// </summary>
    internal void ApplyChangeFlags(ShadowFlags A_0)
    {
        if ((A_0 & ShadowFlags.Inner) != 0)
        {
            typeInfo = null;
        }
        if ((A_0 & ShadowFlags.Outer) != 0)
        {
            seriesCollection.ClearSeriesList();
        }
    }

    /// <summary>
    /// Returns the existing drop lines unchanged, or creates them; A_0 decides whether a new object
    /// gets the default format applied. CopyFrom passes false and then copies a format in.
    /// </summary>
    internal ChartLinesFormat GetOrCreateDropLines(bool A_0)
    {
        if (dropLines == null)
        {
            dropLines = new ChartLinesFormat(GetChartModel());
            if (A_0)
            {
                dropLines.ApplyFormat();
            }
        }
        return dropLines;
    }

    /// <summary>
    /// No-op when absent; otherwise resets the format before dropping the reference.
    /// </summary>
    internal void RemoveDropLines()
    {
        if (dropLines != null)
        {
            dropLines.Reset();
            dropLines = null;
        }
    }

    /// <summary>
    /// Same create-on-demand rule as for drop lines; ConfigureChartType and XML reading pass true.
    /// </summary>
    internal ChartLinesFormat GetOrCreateHiLoLines(bool A_0)
    {
        if (hiLoLines == null)
        {
            hiLoLines = new ChartLinesFormat(GetChartModel());
            if (A_0)
            {
                hiLoLines.ApplyFormat();
            }
        }
        return hiLoLines;
    }

    internal void RemoveHiLoLines()
    {
        if (hiLoLines != null)
        {
            hiLoLines.Reset();
            hiLoLines = null;
        }
    }

    /// <summary>
    /// Same create-on-demand rule; binary loading of doughnut records passes true when the
    /// leader-lines bit is set.
    /// </summary>
    internal ChartLinesFormat GetOrCreateLeaderLines(bool A_0)
    {
        if (leaderLines == null)
        {
            leaderLines = new ChartLinesFormat(GetChartModel());
            if (A_0)
            {
                leaderLines.ApplyFormat();
            }
        }
        return leaderLines;
    }

    internal void RemoveLeaderLines()
    {
        if (leaderLines != null)
        {
            leaderLines.Reset();
            leaderLines = null;
        }
    }

    /// <summary>
    /// Same create-on-demand rule; of-pie types create these in ConfigureChartType.
    /// </summary>
    internal ChartLinesFormat GetOrCreateSeriesLines(bool A_0)
    {
        if (seriesLines == null)
        {
            seriesLines = new ChartLinesFormat(GetChartModel());
            if (A_0)
            {
                seriesLines.ApplyFormat();
            }
        }
        return seriesLines;
    }

    internal void RemoveSeriesLines()
    {
        if (seriesLines != null)
        {
            seriesLines.Reset();
            seriesLines = null;
        }
    }

    /// <summary>
    /// Creates both bars of the pair at once; with A_0 true their format overrides are cleared.
    /// </summary>
    internal UpDownBar.UpDownBarPair GetOrCreateUpDownBars(bool A_0)
    {
        if (upDownBars == null)
        {
            upDownBars = new UpDownBar.UpDownBarPair(this);
            if (A_0)
            {
                upDownBars.ResetPair();
            }
        }
        return upDownBars;
    }

    internal void RemoveUpDownBars()
    {
        if (upDownBars != null)
        {
            // Releases both bars and the pair's back reference before dropping the pair.
            upDownBars.ReleasePair();
            upDownBars = null;
        }
    }

    internal void NotifyChanged(CellEventKind A_0, EffectFlags A_1, ShadowFlags A_2)
    {
        // Caches are dropped before the chart is marked dirty, so anything reacting to the dirty
        // mark sees fresh type info.
        ApplyChangeFlags(A_2);
        GetChartModel().MarkDirty(A_0, A_1);
    }

    /// <summary>
    /// Reads one c: chart-group element such as barChart or pieChart into this group. The element
    /// name decides the family and the set of child elements allowed; allowed children set fields,
    /// and children not allowed for this element type are reported as errors.
    /// </summary>
    internal void ReadSeriesChart(ElementReader A_0)
    {
        ChartAdapter chart = GetChartModel();
        ChartElementType element = ParseChartElement(A_0.GetLocalName());
        // Bit mask of the child elements this element type may contain, shared with
        // WriteSeriesChart.
        SeriesFlags flags = GetChartAttributes(element);
        // Axis kind handed to each series while its error bars are read.
        SeriesChartGroup seriesKind = GetAxisKind(element);
        ChartFamily chartFamily = GetChartFamily(element);
        // Also drops the cached type info.
        SetChartFamily(chartFamily);
        ChartBuilder2 builder = A_0.RootPackage;
        // Registers this group with the package builder; axis ids, shapes, series and label state
        // are routed through it.
        ChartBuilder2.BarGroupBuilder groupBuilder = builder.AddBarGroup(this);
        switch (element)
        {
            case ChartElementType.OfPieChart:
                // Created before the children are read, because the of-pie children below use
                // pieSettings directly; the OfPie flag is set only for ofPieChart.
                GetOrCreatePieSettings(true);
                break;
            case ChartElementType.BubbleChart:
                isBubble = true;
                break;
            case ChartElementType.Surface3DChart:
            case ChartElementType.SurfaceChart:
                filled = true;
                break;
            case ChartElementType.Pie3DChart:
                if (builder.HasAxisGroup())
                {
                    // pie3DChart takes its first slice angle from the builder when one is present.
                    firstSliceAngle = (ushort)builder.AxisGroup();
                }
                break;
        }
        bool isBubbleElement = (flags & SeriesFlags.Bubble) != 0;
        bool isOfPieElement = (flags & SeriesFlags.OfPie) != 0;
        // Handles each child element in document order.
        A_0.ReadChildren(() =>
        {
            switch (A_0.GetLocalName())
            {
                case "ofPieType":
                    if (isOfPieElement)
                    {
                        pieSettings.ReadOfPieType(A_0);
                    }
                    else
                    {
                        // The same pattern repeats below: a child not allowed by the flag mask is
                        // reported but not stored.
                        A_0.ReportError();
                    }
                    break;
                case "smooth":
                    if ((flags & SeriesFlags.Smooth) != 0)
                    {
                        seriesStyle.GetFlags3().ReadSmooth(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "varyColors":
                    if ((flags & SeriesFlags.VaryColors) != 0)
                    {
                        // varyColors is read as a toggle element.
                        varyByCategories = A_0.ReadToggleElement();
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "wireframe":
                    if ((flags & SeriesFlags.Wireframe) != 0)
                    {
                        // wireframe is the inverse of filled, so wireframe true means an unfilled
                        // surface.
                        filled = !A_0.ReadToggleElement();
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "extLst":
                    A_0.SkipElement();
                    break;
                case "overlap":
                    if ((flags & SeriesFlags.Overlap) != 0)
                    {
                        // Read bounded to -100 to 100, with 0 as the third argument.
                        overlap = (short)A_0.ReadBoundedIntVal(-100, 100, 0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "bubble3D":
                    if (isBubbleElement)
                    {
                        seriesStyle.GetFlags3().ReadBubble3D(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "grouping":
                    if ((flags & SeriesFlags.Grouping) != 0)
                    {
                        // For area, line and similar elements: percentStacked sets both stacking
                        // flags, stacked sets one, standard neither; the first argument is the
                        // value used for ReadStringVal.
                        switch (A_0.ReadStringVal("standard"))
                        {
                            case "percentStacked":
                                stacked100 = true;
                                stacked = true;
                                break;
                            case "stacked":
                                stacked = true;
                                break;
                            case "standard":
                                break;
                            default:
                                A_0.ReportError();
                                break;
                        }
                    }
                    else if ((flags & SeriesFlags.BarGrouping) != 0)
                    {
                        // Bar elements accept clustered as well; it only changes the chart's 3D
                        // view, and only when the chart is already 3D.
                        switch (A_0.ReadStringVal("clustered"))
                        {
                            case "clustered":
                                if (chart.Is3D())
                                {
                                    chart.GetView3DImpl().SetClustered(true);
                                }
                                break;
                            case "percentStacked":
                                stacked100 = true;
                                stacked = true;
                                break;
                            case "stacked":
                                stacked = true;
                                break;
                            case "standard":
                                break;
                            default:
                                A_0.ReportError();
                                break;
                        }
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "custSplit":
                    if (isOfPieElement)
                    {
                        // Reads the custom split points into the first series' points.
                        pieSettings.ReadCustomSplit(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "axId":
                    if ((flags & SeriesFlags.AxisIds) != 0)
                    {
                        int axisId = A_0.ReadIntVal();
                        // Axis ids are collected by the builder rather than stored here.
                        groupBuilder.AddAxisId(axisId);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "showNegBubbles":
                    if (isBubbleElement)
                    {
                        showNegativeBubbles = A_0.ReadToggleElement();
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "scatterStyle":
                    if ((flags & SeriesFlags.ScatterStyle) != 0)
                    {
                        // Each scatter style maps to fixed ApplyMarkerOptions arguments; for
                        // example smoothMarker passes true, true and MarkerStyle.Automatic, and
                        // none passes false, false and MarkerStyle.None.
                        switch (A_0.ReadStringVal("marker"))
                        {
                            case "none":
                                seriesStyle.ApplyMarkerOptions(false, false, MarkerStyle.None);
                                break;
                            case "line":
                                seriesStyle.ApplyMarkerOptions(true, false, MarkerStyle.None);
                                break;
                            case "lineMarker":
                                seriesStyle.ApplyMarkerOptions(true, false, MarkerStyle.Automatic);
                                break;
                            case "marker":
                                seriesStyle.ApplyMarkerOptions(false, false, MarkerStyle.Automatic);
                                break;
                            case "smooth":
                                seriesStyle.ApplyMarkerOptions(true, true, MarkerStyle.None);
                                break;
                            case "smoothMarker":
                                seriesStyle.ApplyMarkerOptions(true, true, MarkerStyle.Automatic);
                                break;
                            default:
                                A_0.ReportError();
                                break;
                        }
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "sizeRepresents":
                    if (isBubbleElement)
                    {
                        // Only area and w are accepted; w maps to Width.
                        switch (A_0.ReadStringVal("area"))
                        {
                            case "area":
                                sizeRepresents = SpreadsheetGear.Charts.SizeRepresents.Area;
                                break;
                            case "w":
                                sizeRepresents = SpreadsheetGear.Charts.SizeRepresents.Width;
                                break;
                            default:
                                A_0.ReportError();
                                break;
                        }
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "bubbleScale":
                    if (isBubbleElement)
                    {
                        // Read bounded to 0 to 300, with 100 as the third argument.
                        bubbleScale = (ushort)A_0.ReadBoundedIntVal(0, 300, 100);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "hiLowLines":
                    if ((flags & SeriesFlags.HiLoLines) != 0)
                    {
                        // Created with default format and then bound to the element's formatting.
                        GetOrCreateHiLoLines(true).AttachToElement(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "splitPos":
                    if (isOfPieElement)
                    {
                        pieSettings.ReadSplitPosition(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "holeSize":
                    if ((flags & SeriesFlags.HoleSize) != 0)
                    {
                        // Read bounded to 10 to 90, with 10 as the third argument.
                        holeSize = (ushort)A_0.ReadBoundedIntVal(10, 90, 10);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "shape":
                    if ((flags & SeriesFlags.Shape) != 0)
                    {
                        // The shape is stored on the group style and also passed to the builder.
                        BarShape barShape = seriesStyle.GetBarShape().ReadShape(A_0);
                        groupBuilder.Shape(barShape);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "secondPieSize":
                    if (isOfPieElement)
                    {
                        pieSettings.ReadSecondPieSize(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "radarStyle":
                    if ((flags & SeriesFlags.RadarStyle) != 0)
                    {
                        // A filled radar also sets filled, which ResolveChartTypeFromFlags turns
                        // into RadarFilled.
                        switch (A_0.ReadStringVal("standard"))
                        {
                            case "standard":
                                seriesStyle.ApplyMarkerOptions(true, false, MarkerStyle.None);
                                break;
                            case "marker":
                                seriesStyle.ApplyMarkerOptions(true, false, MarkerStyle.Automatic);
                                break;
                            case "filled":
                                filled = true;
                                seriesStyle.ApplyMarkerOptions(true, false, MarkerStyle.None);
                                break;
                            default:
                                A_0.ReportError();
                                break;
                        }
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "dropLines":
                    if ((flags & SeriesFlags.DropLines) != 0)
                    {
                        GetOrCreateDropLines(true).AttachToElement(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "gapWidth":
                    if ((flags & SeriesFlags.GapWidth) != 0)
                    {
                        // Stored into the shared gapWidth field.
                        ReadGapWidth(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "marker":
                    if ((flags & SeriesFlags.Marker) != 0)
                    {
                        MarkerStyle markerStyle;
                        // A true toggle means automatic markers, false means none.
                        if (A_0.ReadToggleElement())
                        {
                            markerStyle = MarkerStyle.Automatic;
                        }
                        else
                        {
                            markerStyle = MarkerStyle.None;
                        }
                        seriesStyle.ApplyMarkerOptions(true, false, markerStyle);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "upDownBars":
                    if ((flags & SeriesFlags.UpDownBars) != 0)
                    {
                        // Created with cleared overrides, then filled from the element.
                        GetOrCreateUpDownBars(true).ReadUpDownBars(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "gapDepth":
                    if ((flags & SeriesFlags.GapDepth) != 0)
                    {
                        // Gap depth lives on the chart's 3D view; read bounded to 0 to 500, with
                        // 150 as the third argument.
                        chart.GetView3DImpl().SetGapDepth((short)A_0.ReadBoundedIntVal(0, 500, 150));
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "splitType":
                    if (isOfPieElement)
                    {
                        pieSettings.ReadSplitType(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "ser":
                    // Every series element is accepted regardless of flags; it is added to the
                    // chart's main series collection with this group's index, which is how the
                    // group finds it later.
                    ChartRecords series = chart.GetSeriesCollection().AddSeriesInternal(null, Index);
                    ChartBuilder2.BarGroupBuilder.SeriesBuilder seriesBuilder = groupBuilder.AddSeries(series);
                    series.CopyErrorBars(A_0, seriesBuilder, this, seriesKind);
                    break;
                case "bandFmts":
                    if ((flags & SeriesFlags.BandFormats) != 0)
                    {
                        // Band formats are skipped entirely, attributes and content.
                        A_0.SkipAttributes();
                        A_0.SkipElement();
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "dLbls":
                    if ((flags & SeriesFlags.DataLabels) != 0)
                    {
                        ReadDataLabels(A_0, groupBuilder);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "serLines":
                    if ((flags & SeriesFlags.SeriesLines) != 0)
                    {
                        GetOrCreateSeriesLines(true).AttachToElement(A_0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "firstSliceAng":
                    if ((flags & SeriesFlags.FirstSliceAngle) != 0)
                    {
                        // Read bounded to 0 to 360, with 0 as the third argument.
                        firstSliceAngle = (ushort)A_0.ReadBoundedIntVal(0, 360, 0);
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                case "barDir":
                    if ((flags & SeriesFlags.BarDirection) != 0)
                    {
                        // bar makes the group horizontal and col vertical.
                        switch (A_0.ReadStringVal("col"))
                        {
                            case "bar":
                                horizontal = true;
                                break;
                            case "col":
                                horizontal = false;
                                break;
                            default:
                                A_0.ReportError();
                                break;
                        }
                    }
                    else
                    {
                        A_0.ReportError();
                    }
                    break;
                default:
                    // Unknown children are skipped without an error.
                    A_0.SkipElement();
                    break;
            }
        });
    }

    /// <summary>
    /// Writes this group as one c: chart-group element. The element name and allowed children come
    /// from the current model state; children are written in a fixed order, and several values are
    /// omitted when they equal the defaults 150 or 0 that reading assumes.
    /// </summary>
    private void WriteSeriesChart(ElementWriter2 writer)
    {
        ChartAdapter chart = GetChartModel();
        // Derived from family, 3D state and stock detection, so the written element can differ
        // from the one originally read.
        ChartElementType element = GetChartKindFromModel();
        SeriesFlags flags = GetChartAttributes(element);
        SeriesChartGroup seriesKind = GetAxisKind(element);
        string elementName = GetChartElementName(element);
        bool is3D = chart.Is3D();
        bool isOfPie = (flags & SeriesFlags.OfPie) != 0;
        writer.WriteStartNsElement("c", elementName);
        if ((flags & SeriesFlags.BarDirection) != 0)
        {
            // horizontal maps to bar, otherwise col, mirroring the reading of barDir.
            writer.WriteNsValueElement("c", "barDir", horizontal ? "bar" : "col");
        }
        if ((flags & SeriesFlags.Grouping) != 0)
        {
            string grouping;
            // percentStacked needs both flags; stacked alone gives stacked.
            if (stacked)
            {
                if (stacked100)
                {
                    grouping = "percentStacked";
                }
                else
                {
                    grouping = "stacked";
                }
            }
            else
            {
                grouping = "standard";
            }
            writer.WriteNsValueElement("c", "grouping", grouping);
        }
        if ((flags & SeriesFlags.BarGrouping) != 0)
        {
            string grouping;
            if (stacked)
            {
                if (stacked100)
                {
                    grouping = "percentStacked";
                }
                else
                {
                    grouping = "stacked";
                }
            }
            else if (is3D && !chart.GetView3DImpl().IsClustered())
            {
                grouping = "standard";
            }
            else
            {
                grouping = "clustered";
            }
            writer.WriteNsValueElement("c", "grouping", grouping);
        }
        if ((flags & SeriesFlags.RadarStyle) != 0)
        {
            string radarStyle;
            // The radar style is derived from the resolved chart type, so RadarMarkers writes
            // marker and any non-filled, non-marker type writes standard.
            switch (GetChartType())
            {
                case ChartType.RadarFilled:
                    radarStyle = "filled";
                    break;
                case ChartType.RadarMarkers:
                    radarStyle = "marker";
                    break;
                default:
                    radarStyle = "standard";
                    break;
            }
            writer.WriteNsValueElement("c", "radarStyle", radarStyle);
        }
        if ((flags & SeriesFlags.ScatterStyle) != 0)
        {
            string scatterStyle;
            // Inverse of the scatter style reading; any non-scatter type writes none.
            switch (GetChartType())
            {
                default:
                    scatterStyle = "none";
                    break;
                case ChartType.XYScatter:
                    scatterStyle = "marker";
                    break;
                case ChartType.XYScatterLines:
                    scatterStyle = "lineMarker";
                    break;
                case ChartType.XYScatterLinesNoMarkers:
                    scatterStyle = "line";
                    break;
                case ChartType.XYScatterSmooth:
                    scatterStyle = "smoothMarker";
                    break;
                case ChartType.XYScatterSmoothNoMarkers:
                    scatterStyle = "smooth";
                    break;
            }
            writer.WriteNsValueElement("c", "scatterStyle", scatterStyle);
        }
        if (isOfPie)
        {
            pieSettings.WriteOfPieType(writer);
        }
        // Written only when the flag allows it and the surface is not filled; a filled surface
        // omits the element.
        if ((flags & SeriesFlags.Wireframe) != 0 && !filled)
        {
            writer.WriteBoolValueElementNs("c", "wireframe", true);
        }
        if ((flags & SeriesFlags.VaryColors) != 0)
        {
            writer.WriteBoolValueElementNs("c", "varyColors", varyByCategories);
        }
        // Series come after the style elements and before the line elements.
        GetSeriesCollection().WriteSeries(writer, this, seriesKind);
        if ((flags & SeriesFlags.DropLines) != 0 && dropLines != null)
        {
            dropLines.WriteTo(writer, "dropLines");
        }
        if ((flags & SeriesFlags.HiLoLines) != 0 && hiLoLines != null)
        {
            hiLoLines.WriteTo(writer, "hiLowLines");
        }
        if ((flags & SeriesFlags.UpDownBars) != 0 && upDownBars != null)
        {
            upDownBars.WriteUpDownBars(writer);
        }
        if ((flags & SeriesFlags.BandFormats) != 0)
        {
            writer.WriteStartNsElement("c", "bandFmts");
            writer.CloseElement();
        }
        if ((flags & SeriesFlags.GapWidth) != 0)
        {
            // gapWidth is written for of-pie groups always, and for others only when it differs
            // from 150.
            if (isOfPie || gapWidth != 150)
            {
                writer.WriteNsIntValue4("c", "gapWidth", gapWidth);
            }
        }
        if ((flags & SeriesFlags.GapDepth) != 0)
        {
            int gapDepth = chart.GetView3DImpl().GetGapDepth();
            // Omitted at 150.
            if (gapDepth != 150)
            {
                writer.WriteNsIntValue4("c", "gapDepth", gapDepth);
            }
        }
        // Omitted at 0.
        if ((flags & SeriesFlags.Overlap) != 0 && overlap != 0)
        {
            writer.WriteNsIntValue2("c", "overlap", overlap);
        }
        if ((flags & SeriesFlags.Shape) != 0)
        {
            seriesStyle.GetBarShape().WriteShape(writer);
        }
        // Written only as true; hidden markers omit the element.
        if ((flags & SeriesFlags.Marker) != 0 && seriesStyle.GetMarker().IsVisible())
        {
            writer.WriteBoolValueElementNs("c", "marker", true);
        }
        if ((flags & SeriesFlags.Smooth) != 0)
        {
            seriesStyle.GetFlags3().WriteSmooth(writer);
        }
        if ((flags & SeriesFlags.Bubble) != 0)
        {
            // bubbleScale and showNegBubbles are always written for bubble elements, while
            // sizeRepresents is written only for Width, since area is the value assumed on
            // reading.
            writer.WriteNsIntValue3("c", "bubbleScale", bubbleScale);
            writer.WriteBoolValueElementNs("c", "showNegBubbles", showNegativeBubbles);
            if (sizeRepresents != SpreadsheetGear.Charts.SizeRepresents.Area)
            {
                writer.WriteNsValueElement("c", "sizeRepresents", "w");
            }
        }
        if (isOfPie)
        {
            pieSettings.WriteSplitType(writer);
            pieSettings.WriteSecondPieSize(writer);
        }
        if ((flags & SeriesFlags.FirstSliceAngle) != 0)
        {
            // Written even when 0.
            writer.WriteNsIntValue4("c", "firstSliceAng", firstSliceAngle);
        }
        if ((flags & SeriesFlags.HoleSize) != 0)
        {
            writer.WriteNsIntValue1("c", "holeSize", holeSize);
        }
        if ((flags & SeriesFlags.SeriesLines) != 0 && seriesLines != null)
        {
            seriesLines.WriteTo(writer, "serLines");
        }
        // Category and value axis ids are always written for axis-bearing elements; 3D charts add
        // the series axis id.
        if ((flags & SeriesFlags.AxisIds) != 0)
        {
            GetCategoryAxis().WriteAxisId(writer);
            GetValueAxis().WriteAxisId(writer);
            if (is3D)
            {
                GetAxis(AxisType.Series).WriteAxisId(writer);
            }
        }
        writer.CloseElement();
    }

    /// <summary>
    /// Reads the group-level dLbls element. Per-point dLbl and delete are reported as errors here,
    /// leader-line children go to ReadLeaderLines, extLst is skipped, and anything else goes into
    /// the Read-step label object with the builder's format state.
    /// </summary>
    private void ReadDataLabels(ElementReader A_0, ChartBuilder2.BarGroupBuilder A_1)
    {
        A_0.ReadChildren(() =>
        {
            string name = A_0.GetLocalName();
            if (name == "dLbl" || name == "delete")
            {
                A_0.ReportError();
            }
            else if (name == "showLeaderLines" || name == "leaderLines")
            {
                ReadLeaderLines(A_0);
            }
            else if (name == "extLst")
            {
                A_0.SkipElement();
            }
            else
            {
                DataLabel label = GetDataLabelsFormat(Step.Read);
                ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.ReadState state = A_1.FormatState();
                label.ReadLabelElement(A_0, state);
            }
        });
    }

    /// <summary>
    /// showLeaderLines true creates leader lines with default format; false leaves existing ones
    /// untouched. leaderLines creates them if needed and binds their formatting.
    /// </summary>
    internal void ReadLeaderLines(ElementReader reader)
    {
        string name = reader.GetLocalName();
        if (name == "showLeaderLines")
        {
            if (reader.ReadToggleElement())
            {
                GetOrCreateLeaderLines(true);
            }
        }
        else if (name == "leaderLines")
        {
            GetOrCreateLeaderLines(true).AttachToElement(reader);
        }
        else
        {
            reader.ReportError();
        }
    }

    /// <summary>
    /// Writes showLeaderLines true only when leader lines exist and the chart kind is Pie or Pie3D;
    /// the formatting element follows only when its format needs writing. Every other case writes
    /// false.
    /// </summary>
    internal void WriteLeaderLines(ElementWriter2 writer)
    {
        bool written = false;
        if (leaderLines != null)
        {
            ChartKind kind = GetChartTypeKind();
            if (kind == ChartKind.Pie || kind == ChartKind.Pie3D)
            {
                written = true;
                writer.WriteBoolValueElementNs("c", "showLeaderLines", true);
                if (leaderLines.GetChartFormat().NeedsWrite(true, false, true))
                {
                    leaderLines.WriteTo(writer, "leaderLines");
                }
            }
        }
        if (!written)
        {
            writer.WriteBoolValueElementNs("c", "showLeaderLines", false);
        }
    }

    private void ReadGapWidth(ElementReader reader)
    {
        // Bounded 0 to 500, with 150 as the third argument; shared with the gapWidth child of
        // upDownBars.
        gapWidth = (ushort)reader.ReadBoundedIntVal(0, 500, 150);
    }

    /// <summary>
    /// Returns the mask of child elements an element type may contain; ReadSeriesChart rejects and
    /// WriteSeriesChart omits anything outside it. For example DoughnutChart allows firstSliceAng
    /// and holeSize but no axis ids, while PieChart allows firstSliceAng only.
    /// </summary>
    internal SeriesFlags GetChartAttributes(ChartElementType A_0)
    {
        SeriesFlags flags = SeriesFlags.None;
        switch (A_0)
        {
            case ChartElementType.AreaChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.DropLines | SeriesFlags.Grouping | SeriesFlags.VaryColors;
                break;
            case ChartElementType.Area3DChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.DropLines | SeriesFlags.GapDepth | SeriesFlags.Grouping | SeriesFlags.VaryColors;
                break;
            case ChartElementType.BarChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.BarDirection | SeriesFlags.BarGrouping | SeriesFlags.DataLabels | SeriesFlags.GapWidth | SeriesFlags.Overlap | SeriesFlags.SeriesLines | SeriesFlags.VaryColors;
                break;
            case ChartElementType.Bar3DChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.BarDirection | SeriesFlags.BarGrouping | SeriesFlags.DataLabels | SeriesFlags.GapDepth | SeriesFlags.GapWidth | SeriesFlags.Shape | SeriesFlags.VaryColors;
                break;
            case ChartElementType.BubbleChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.Bubble | SeriesFlags.DataLabels | SeriesFlags.VaryColors;
                break;
            case ChartElementType.DoughnutChart:
                flags |= SeriesFlags.DataLabels | SeriesFlags.FirstSliceAngle | SeriesFlags.HoleSize | SeriesFlags.VaryColors;
                break;
            case ChartElementType.LineChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.DropLines | SeriesFlags.Grouping | SeriesFlags.HiLoLines | SeriesFlags.Marker | SeriesFlags.Smooth | SeriesFlags.UpDownBars | SeriesFlags.VaryColors;
                break;
            case ChartElementType.Line3DChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.DropLines | SeriesFlags.GapDepth | SeriesFlags.Grouping | SeriesFlags.VaryColors;
                break;
            case ChartElementType.OfPieChart:
                flags |= SeriesFlags.DataLabels | SeriesFlags.GapWidth | SeriesFlags.OfPie | SeriesFlags.SeriesLines | SeriesFlags.VaryColors;
                break;
            case ChartElementType.PieChart:
                flags |= SeriesFlags.DataLabels | SeriesFlags.FirstSliceAngle | SeriesFlags.VaryColors;
                break;
            case ChartElementType.Pie3DChart:
                flags |= SeriesFlags.DataLabels | SeriesFlags.VaryColors;
                break;
            case ChartElementType.RadarChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.RadarStyle | SeriesFlags.VaryColors;
                break;
            case ChartElementType.ScatterChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.ScatterStyle | SeriesFlags.VaryColors;
                break;
            case ChartElementType.StockChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.DataLabels | SeriesFlags.DropLines | SeriesFlags.HiLoLines | SeriesFlags.UpDownBars;
                break;
            case ChartElementType.SurfaceChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.BandFormats | SeriesFlags.Wireframe;
                break;
            case ChartElementType.Surface3DChart:
                flags |= SeriesFlags.AxisIds | SeriesFlags.BandFormats | SeriesFlags.Wireframe;
                break;
        }
        return flags;
    }

    internal ChartElementType GetChartKindFromModel()
    {
        // Maps the current model state to the element type to write; families not handled fall to
        // BarChart.
        ChartAdapter chart = GetChartModel();
        bool is3D = chart.Is3D();
        ChartElementType element;
        switch (family)
        {
            default:
                element = ChartElementType.BarChart;
                break;
            case ChartFamily.Area:
                if (is3D)
                {
                    element = ChartElementType.Area3DChart;
                }
                else
                {
                    element = ChartElementType.AreaChart;
                }
                break;
            case ChartFamily.Bar:
                if (is3D)
                {
                    element = ChartElementType.Bar3DChart;
                }
                else
                {
                    element = ChartElementType.BarChart;
                }
                break;
            case ChartFamily.OfPie:
                element = ChartElementType.OfPieChart;
                break;
            case ChartFamily.Line:
                if (is3D)
                {
                    element = ChartElementType.Line3DChart;
                }
                else if (!IsHighLowStock() && !IsOpenHighLowCloseStock())
                {
                    element = ChartElementType.LineChart;
                }
                else
                {
                    element = ChartElementType.StockChart;
                }
                break;
            case ChartFamily.Pie:
                if (is3D)
                {
                    element = ChartElementType.Pie3DChart;
                }
                else if (HasHoleSize())
                {
                    element = ChartElementType.DoughnutChart;
                }
                else
                {
                    element = ChartElementType.PieChart;
                }
                break;
            case ChartFamily.Radar:
                element = ChartElementType.RadarChart;
                break;
            case ChartFamily.Scatter:
                if (IsBubble())
                {
                    element = ChartElementType.BubbleChart;
                }
                else
                {
                    element = ChartElementType.ScatterChart;
                }
                break;
            case ChartFamily.Surface:
                // A top-down surface is written as surfaceChart, any other as surface3DChart.
                if (chart.GetView3DImpl().IsTopDown())
                {
                    element = ChartElementType.SurfaceChart;
                }
                else
                {
                    element = ChartElementType.Surface3DChart;
                }
                break;
        }
        return element;
    }

    private ChartElementType ParseChartElement(string A_0)
    {
        // barChart and any unknown name both map to BarChart.
        switch (A_0)
        {
            case "surface3DChart":
                return ChartElementType.Surface3DChart;
            case "bar3DChart":
                return ChartElementType.Bar3DChart;
            case "line3DChart":
                return ChartElementType.Line3DChart;
            case "ofPieChart":
                return ChartElementType.OfPieChart;
            case "lineChart":
                return ChartElementType.LineChart;
            case "pieChart":
                return ChartElementType.PieChart;
            case "areaChart":
                return ChartElementType.AreaChart;
            case "surfaceChart":
                return ChartElementType.SurfaceChart;
            case "area3DChart":
                return ChartElementType.Area3DChart;
            case "scatterChart":
                return ChartElementType.ScatterChart;
            case "pie3DChart":
                return ChartElementType.Pie3DChart;
            case "radarChart":
                return ChartElementType.RadarChart;
            case "doughnutChart":
                return ChartElementType.DoughnutChart;
            case "bubbleChart":
                return ChartElementType.BubbleChart;
            case "stockChart":
                return ChartElementType.StockChart;
            default:
                return ChartElementType.BarChart;
        }
    }

    private string GetChartElementName(ChartElementType A_0)
    {
        string name;
        switch (A_0)
        {
            case ChartElementType.AreaChart:
                name = "areaChart";
                break;
            case ChartElementType.Area3DChart:
                name = "area3DChart";
                break;
            // The default case also covers BarChart itself.
            default:
                name = "barChart";
                break;
            case ChartElementType.Bar3DChart:
                name = "bar3DChart";
                break;
            case ChartElementType.BubbleChart:
                name = "bubbleChart";
                break;
            case ChartElementType.DoughnutChart:
                name = "doughnutChart";
                break;
            case ChartElementType.LineChart:
                name = "lineChart";
                break;
            case ChartElementType.Line3DChart:
                name = "line3DChart";
                break;
            case ChartElementType.OfPieChart:
                name = "ofPieChart";
                break;
            case ChartElementType.PieChart:
                name = "pieChart";
                break;
            case ChartElementType.Pie3DChart:
                name = "pie3DChart";
                break;
            case ChartElementType.RadarChart:
                name = "radarChart";
                break;
            case ChartElementType.ScatterChart:
                name = "scatterChart";
                break;
            case ChartElementType.StockChart:
                name = "stockChart";
                break;
            case ChartElementType.SurfaceChart:
                name = "surfaceChart";
                break;
            case ChartElementType.Surface3DChart:
                name = "surface3DChart";
                break;
        }
        return name;
    }

    internal SeriesChartGroup GetAxisKind(ChartElementType A_0)
    {
        // Axis kind passed to the series when reading and writing their XML; stock charts share
        // the Line kind.
        SeriesChartGroup kind;
        switch (A_0)
        {
            default:
                kind = SeriesChartGroup.Bar;
                break;
            case ChartElementType.AreaChart:
            case ChartElementType.Area3DChart:
                kind = SeriesChartGroup.Area;
                break;
            case ChartElementType.BarChart:
            case ChartElementType.Bar3DChart:
                kind = SeriesChartGroup.Bar;
                break;
            case ChartElementType.BubbleChart:
                kind = SeriesChartGroup.Bubble;
                break;
            case ChartElementType.DoughnutChart:
            case ChartElementType.OfPieChart:
            case ChartElementType.PieChart:
            case ChartElementType.Pie3DChart:
                kind = SeriesChartGroup.Pie;
                break;
            case ChartElementType.RadarChart:
                kind = SeriesChartGroup.Radar;
                break;
            case ChartElementType.ScatterChart:
                kind = SeriesChartGroup.Scatter;
                break;
            case ChartElementType.LineChart:
            case ChartElementType.Line3DChart:
            case ChartElementType.StockChart:
                kind = SeriesChartGroup.Line;
                break;
            case ChartElementType.SurfaceChart:
            case ChartElementType.Surface3DChart:
                kind = SeriesChartGroup.Surface;
                break;
        }
        return kind;
    }

    private ChartFamily GetChartFamily(ChartElementType A_0)
    {
        // Bubble and scatter elements share the Scatter family; isBubble separates them.
        ChartFamily chartFamily;
        switch (A_0)
        {
            default:
                chartFamily = ChartFamily.Bar;
                break;
            case ChartElementType.AreaChart:
            case ChartElementType.Area3DChart:
                chartFamily = ChartFamily.Area;
                break;
            case ChartElementType.BarChart:
            case ChartElementType.Bar3DChart:
                chartFamily = ChartFamily.Bar;
                break;
            case ChartElementType.OfPieChart:
                chartFamily = ChartFamily.OfPie;
                break;
            case ChartElementType.DoughnutChart:
            case ChartElementType.PieChart:
            case ChartElementType.Pie3DChart:
                chartFamily = ChartFamily.Pie;
                break;
            case ChartElementType.RadarChart:
                chartFamily = ChartFamily.Radar;
                break;
            case ChartElementType.BubbleChart:
            case ChartElementType.ScatterChart:
                chartFamily = ChartFamily.Scatter;
                break;
            case ChartElementType.LineChart:
            case ChartElementType.Line3DChart:
            case ChartElementType.StockChart:
                chartFamily = ChartFamily.Line;
                break;
            case ChartElementType.SurfaceChart:
            case ChartElementType.Surface3DChart:
                chartFamily = ChartFamily.Surface;
                break;
        }
        return chartFamily;
    }

    /// <summary>
    /// Binary area record: bit 0 stacked, bit 1 stacked100, bit 2 shadow, the same layout
    /// SaveChartGroup writes for Area.
    /// </summary>
    internal void LoadBarSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Area);
        ushort flags = reader.ReadUInt16();
        stacked = (flags & 1) != 0;
        stacked100 = (flags & 2) != 0;
        hasShadow = (flags & 4) != 0;
    }

    /// <summary>
    /// Binary bar record: overlap is stored negated, so a stored -100 becomes overlap 100; then gap
    /// width and a flag word with bit 0 horizontal, bit 1 stacked, bit 2 stacked100, bit 3 shadow.
    /// </summary>
    internal void LoadColumnSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Bar);
        overlap = (short)(-reader.ReadInt16());
        gapWidth = reader.ReadUInt16();
        ushort flags = reader.ReadUInt16();
        horizontal = (flags & 1) != 0;
        stacked = (flags & 2) != 0;
        stacked100 = (flags & 4) != 0;
        hasShadow = (flags & 8) != 0;
    }

    internal void LoadPieSettings(BiffRecordWriter A_0)
    {
        SetChartFamily(ChartFamily.OfPie);
        // Passing false skips the defaults, since the record supplies every setting.
        GetOrCreatePieSettings(false).LoadPieSettings(A_0);
    }

    internal void LoadSecondPieSettings(BiffRecordWriter reader)
    {
        // Needs pieSettings created earlier by LoadPieSettings.
        pieSettings.LoadCustomSplit(reader);
    }

    internal void LoadVaryColors(ushort A_0, int A_1)
    {
        // Bit 0 is vary-by-categories; the axis group is assigned directly, without
        // SetAxisGroupIndex creating the axis group in the axes object.
        varyByCategories = (A_0 & 1) != 0;
        axisGroup = A_1;
    }

    internal void LoadLineSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Line);
        ushort flags = reader.ReadUInt16();
        stacked = (flags & 1) != 0;
        stacked100 = (flags & 2) != 0;
        hasShadow = (flags & 4) != 0;
    }

    /// <summary>
    /// Binary pie record: first slice angle, hole size, then flags with bit 0 shadow and bit 1
    /// leader lines; a set leader-lines bit creates them with default format.
    /// </summary>
    internal void LoadDoughnutSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Pie);
        firstSliceAngle = reader.ReadUInt16();
        holeSize = reader.ReadUInt16();
        ushort flags = reader.ReadUInt16();
        hasShadow = (flags & 1) != 0;
        if ((flags & 2) != 0)
        {
            GetOrCreateLeaderLines(true);
        }
    }

    internal void LoadRadarSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Radar);
        // Cleared here so that LoadFilledRadarSettings can set it after calling this method.
        filled = false;
        ushort flags = reader.ReadUInt16();
        // Bit 0 goes to the category axis as the radar-labels flag; bit 1 is shadow.
        SetHasRadarAxisLabels((flags & 1) != 0);
        hasShadow = (flags & 2) != 0;
        radarReserved = reader.ReadUInt16();
    }

    internal void LoadFilledRadarSettings(BiffRecordWriter reader)
    {
        LoadRadarSettings(reader);
        // Must follow the call above, which clears filled.
        filled = true;
    }

    internal void LoadBubbleSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Scatter);
        // Bubble scale and size mode come first, then flags with bit 0 bubble, bit 1 show negative
        // bubbles, bit 2 shadow.
        bubbleScale = reader.ReadUInt16();
        sizeRepresents = (SpreadsheetGear.Charts.SizeRepresents)reader.ReadUInt16();
        ushort flags = reader.ReadUInt16();
        isBubble = (flags & 1) != 0;
        showNegativeBubbles = (flags & 2) != 0;
        hasShadow = (flags & 4) != 0;
    }

    internal void LoadSurfaceSettings(BiffRecordWriter reader)
    {
        SetChartFamily(ChartFamily.Surface);
        ushort flags = reader.ReadUInt16();
        // Bit 0 filled, bit 1 3D shading.
        filled = (flags & 1) != 0;
        has3DShading = (flags & 2) != 0;
    }

    internal void SkipSettings(BiffRecordWriter A_0)
    {
    }

    /// <summary>
    /// Writes the binary block for this group: a format record with 16 padding bytes, the
    /// vary-colors bit and the index, then the family record, the chart's 3D view, the legend for
    /// group 0, up/down bars, the four line kinds and, when needed, the group series style, closed
    /// by an end-of-block.
    /// </summary>
    internal void SaveChartGroup(BiffRecordWriter writer)
    {
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ChartFormat);
        writer.WritePadding(16);
        ushort formatFlags = 0;
        if (varyByCategories)
        {
            formatFlags |= 1;
        }
        writer.WriteUInt16(formatFlags);
        writer.WriteUInt16(index);
        writer.FinishRecord();
        writer.WriteWindow2();
        bool is3D = GetChartModel().Is3D();
        bool writeShape = false;
        bool writeExplosion = false;
        bool writeSmooth = false;
        switch (family)
        {
            case ChartFamily.Area:
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Area);
                ushort areaFlags = 0;
                if (stacked)
                {
                    areaFlags |= 1;
                }
                if (stacked100)
                {
                    areaFlags |= 2;
                }
                if (hasShadow)
                {
                    areaFlags |= 4;
                }
                writer.WriteUInt16(areaFlags);
                writer.FinishRecord();
                break;
            case ChartFamily.Bar:
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Bar);
                // Negated to match LoadColumnSettings, so overlap 100 is written as -100.
                writer.WriteShort(-overlap);
                writer.WriteUInt16(gapWidth);
                ushort barFlags = 0;
                if (horizontal)
                {
                    barFlags |= 1;
                }
                if (stacked)
                {
                    barFlags |= 2;
                }
                if (stacked100)
                {
                    barFlags |= 4;
                }
                if (hasShadow)
                {
                    barFlags |= 8;
                }
                writer.WriteUInt16(barFlags);
                writer.FinishRecord();
                // Shape is written only for 3D bars with a non-default shape.
                writeShape = is3D && seriesStyle.GetBarShape().GetShape() != default(BarShape);
                break;
            case ChartFamily.OfPie:
                // The of-pie record, including gap width and shadow, is written by PieSettings.
                pieSettings.SavePieSettings(writer);
                break;
            case ChartFamily.Line:
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Line);
                ushort lineFlags = 0;
                if (stacked)
                {
                    lineFlags |= 1;
                }
                if (stacked100)
                {
                    lineFlags |= 2;
                }
                if (hasShadow)
                {
                    lineFlags |= 4;
                }
                writer.WriteUInt16(lineFlags);
                writer.FinishRecord();
                // Smoothing is written only for 2D line and scatter groups.
                writeSmooth = !is3D && seriesStyle.GetFlags3().GetSmooth();
                break;
            case ChartFamily.Pie:
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pie);
                writer.WriteUInt16(firstSliceAngle);
                writer.WriteUInt16(holeSize);
                ushort pieFlags = 0;
                if (hasShadow)
                {
                    pieFlags |= 1;
                }
                // Bit 1 mirrors LoadDoughnutSettings: set exactly when leader lines exist.
                if (leaderLines != null)
                {
                    pieFlags |= 2;
                }
                writer.WriteUInt16(pieFlags);
                writer.FinishRecord();
                // Pie groups write the style record when the group style has an explosion.
                writeExplosion = seriesStyle.GetExplosion().HasExplosion();
                break;
            case ChartFamily.Radar:
                // Filled radars use the RadarArea record, which LoadFilledRadarSettings reads
                // back.
                writer.WriteRecordHeader(filled ? BiffRecordWriter.RecordType2.RadarArea : BiffRecordWriter.RecordType2.Radar);
                ushort radarFlags = 0;
                if (GetHasRadarAxisLabels())
                {
                    radarFlags |= 1;
                }
                if (hasShadow)
                {
                    radarFlags |= 2;
                }
                writer.WriteUInt16(radarFlags);
                writer.WriteUInt16(radarReserved);
                writer.FinishRecord();
                break;
            case ChartFamily.Scatter:
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Scatter);
                writer.WriteUInt16(bubbleScale);
                writer.WriteUInt16((int)sizeRepresents);
                ushort scatterFlags = 0;
                if (isBubble)
                {
                    scatterFlags |= 1;
                }
                if (showNegativeBubbles)
                {
                    scatterFlags |= 2;
                }
                if (hasShadow)
                {
                    scatterFlags |= 4;
                }
                writer.WriteUInt16(scatterFlags);
                writer.FinishRecord();
                writeSmooth = !is3D && seriesStyle.GetFlags3().GetSmooth();
                break;
            case ChartFamily.Surface:
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Surface);
                ushort surfaceFlags = 0;
                if (filled)
                {
                    surfaceFlags |= 1;
                }
                if (has3DShading)
                {
                    surfaceFlags |= 2;
                }
                writer.WriteUInt16(surfaceFlags);
                writer.FinishRecord();
                break;
        }
        GetChartModel().GetView3DImpl().WriteBinary(writer, this);
        // Only group 0 carries the legend, so the legend is written once per chart.
        if (index == 0 && GetChartModel().HasLegend)
        {
            GetChartModel().GetLegend().WriteBinary(writer);
        }
        if (upDownBars != null)
        {
            upDownBars.SaveUpDownBars(writer);
        }
        // Each line kind is tagged with its own Tristate selector so loading can tell them apart;
        // absent lines write nothing.
        SaveChartLine(writer, Tristate.Unset, dropLines);
        SaveChartLine(writer, Tristate.True, hiLoLines);
        SaveChartLine(writer, Tristate.False, seriesLines);
        SaveChartLine(writer, Tristate.Mixed, leaderLines);
        if (writeShape | writeExplosion | writeSmooth)
        {
            // The style record is written once when any of shape, explosion or smoothing needs it;
            // the last argument is true when the shape is not to be written.
            seriesStyle.WriteRecord(writer, 0, !writeShape);
        }
        writer.WriteEndOfBlock();
    }

    private void SaveChartLine(BiffRecordWriter writer, Tristate A_1, ChartLinesFormat A_2)
    {
        // Writes a ChartLine record carrying the selector, followed by the line format, only when
        // the lines exist.
        if (A_2 != null)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ChartLine);
            writer.WriteUInt16((int)A_1);
            writer.FinishRecord();
            A_2.Render(writer);
        }
    }

    /// <summary>
    /// Copies every group setting from another group; optional children are created without
    /// defaults and given the source's format, or removed when the source lacks them. The series
    /// collection and owning collection are not copied; both caches are dropped at the end.
    /// </summary>
    private void CopyFrom(ChartContext source, FormulaNodes.ChartEventArgs args)
    {
        has3DShading = source.has3DShading;
        axisGroup = source.axisGroup;
        if (source.pieSettings != null)
        {
            GetOrCreatePieSettings(false).CopyFrom(source.pieSettings);
        }
        else
        {
            RemovePieSettings();
        }
        bubbleScale = source.bubbleScale;
        isBubble = source.isBubble;
        showNegativeBubbles = source.showNegativeBubbles;
        sizeRepresents = source.sizeRepresents;
        family = source.family;
        seriesStyle.CopyFrom(source.seriesStyle);
        defaultDataLabel.CopyFrom(source.defaultDataLabel, args);
        dataLabels.CopyFrom(source.dataLabels, args);
        holeSize = source.holeSize;
        if (source.dropLines != null)
        {
            GetOrCreateDropLines(false).CopyFormatFrom(source.dropLines);
        }
        else
        {
            RemoveDropLines();
        }
        filled = source.filled;
        gapWidth = source.gapWidth;
        if (source.hiLoLines != null)
        {
            GetOrCreateHiLoLines(false).CopyFormatFrom(source.hiLoLines);
        }
        else
        {
            RemoveHiLoLines();
        }
        // The index is copied too, so the copy links to series carrying the same group index.
        index = source.index;
        if (source.leaderLines != null)
        {
            GetOrCreateLeaderLines(false).CopyFormatFrom(source.leaderLines);
        }
        else
        {
            RemoveLeaderLines();
        }
        overlap = source.overlap;
        radarReserved = source.radarReserved;
        if (source.seriesLines != null)
        {
            GetOrCreateSeriesLines(false).CopyFormatFrom(source.seriesLines);
        }
        else
        {
            RemoveSeriesLines();
        }
        hasShadow = source.hasShadow;
        stacked = source.stacked;
        stacked100 = source.stacked100;
        firstSliceAngle = source.firstSliceAngle;
        horizontal = source.horizontal;
        if (source.upDownBars != null)
        {
            GetOrCreateUpDownBars(false).CopyPair(source.upDownBars);
        }
        else
        {
            RemoveUpDownBars();
        }
        varyByCategories = source.varyByCategories;
        // Drops both the cached type info and the cached series list of this copy.
        ApplyChangeFlags(ShadowFlags.AllShadow);
    }

    /// <summary>
    /// Sets a new group to its defaults with index A_0: Bar family, primary axis group, no optional
    /// children, gap width 150, bubble scale 100, area size mode. Style and labels are reset, and
    /// both caches are dropped.
    /// </summary>
    private void Initialize(int A_0)
    {
        index = A_0;
        family = ChartFamily.Bar;
        axisGroup = 0;
        dropLines = null;
        hiLoLines = null;
        seriesLines = null;
        leaderLines = null;
        upDownBars = null;
        pieSettings = null;
        varyByCategories = false;
        stacked = false;
        stacked100 = false;
        hasShadow = false;
        horizontal = false;
        filled = false;
        has3DShading = false;
        radarReserved = 18;
        isBubble = false;
        showNegativeBubbles = false;
        bubbleScale = 100;
        sizeRepresents = SpreadsheetGear.Charts.SizeRepresents.Area;
        holeSize = 0;
        overlap = 0;
        gapWidth = 150;
        firstSliceAngle = 0;
        seriesStyle.ResetToDefaults();
        defaultDataLabel.InitializeDefaults(true);
        dataLabels.InitializeDefaults(true);
        ApplyChangeFlags(ShadowFlags.AllShadow);
    }

    private void EnsureWorksheet()
    {
        // Throws through the chart model when the chart has no worksheet.
        GetChartModel().RequireWorksheet();
    }

    /// <summary>
    /// Creates the settings on first use; A_0 true also applies the defaults, while copying and
    /// binary loading pass false because they fill every field themselves.
    /// </summary>
    private PieSettings GetOrCreatePieSettings(bool A_0)
    {
        if (pieSettings == null)
        {
            pieSettings = new PieSettings(this);
            if (A_0)
            {
                pieSettings.ResetDefaults();
            }
        }
        return pieSettings;
    }

    private void RemovePieSettings()
    {
        if (pieSettings != null)
        {
            // Detaching clears the settings' back reference before the group lets go of it.
            pieSettings.Detach();
            pieSettings = null;
        }
    }

    private void SetChartFamily(ChartFamily A_0)
    {
        family = A_0;
        // The family feeds the type info, so the cache must be dropped.
        ApplyChangeFlags(ShadowFlags.Inner);
    }

    private int GetSortOrder()
    {
        switch (family)
        {
            default:
                return -1;
            case ChartFamily.Area:
                return 10;
            case ChartFamily.Bar:
                if (!horizontal)
                {
                    return 30;
                }
                return 40;
            case ChartFamily.Line:
                return 50;
            case ChartFamily.OfPie:
            case ChartFamily.Pie:
                return 0;
            case ChartFamily.Radar:
                if (!filled)
                {
                    return 60;
                }
                return 20;
            case ChartFamily.Scatter:
                return 70;
        }
    }

    private bool GetHasRadarAxisLabels()
    {
        // Radar axis labels are stored on this group's category axis.
        return GetCategoryAxis().HasRadarLabels();
    }

    private void SetHasRadarAxisLabels(bool A_0)
    {
        GetCategoryAxis().SetHasRadarLabels(A_0);
    }

    /// <summary>
    /// Creates the series view, the group style and the two label objects; Initialize or CopyFrom
    /// must still run before the group holds valid settings.
    /// </summary>
    internal ChartContext(ChartGroupCollection A_0)
    {
        groups = A_0;
        seriesCollection = new SeriesCollection2(this);
        seriesStyle = new SeriesStyle(this, 65533, 0);
        defaultDataLabel = new DataLabel(groups.GetChartModel(), this);
        dataLabels = new DataLabel(groups.GetChartModel(), this);
    }

    /// <summary>
    /// Pie-of-pie settings: the of-pie kind, how points are split into the second plot, and that
    /// plot's size. The split is stored in one field per split type, and GetSplitValue and
    /// SetSplitValue pick the field matching splitType.
    /// </summary>
    private class PieSettings
    {
        /// <summary>
        /// Back reference used for the shared gap width and shadow flag and for custom split points
        /// on the series; Detach clears it.
        /// </summary>
        private ChartContext owner;
        private Justification ofPieKind;
        private ChartSplitType splitType;
        /// <summary>
        /// While true, WriteSplitType writes no split elements; changing the split type or value
        /// clears it.
        /// </summary>
        private bool useDefaultSplit;
        /// <summary>
        /// Used when splitType is Position; clamped to at most 32000 when set through
        /// SetSplitValue.
        /// </summary>
        private ushort splitPosition;
        /// <summary>
        /// Used when splitType is PercentValue; clamped to at most 100.
        /// </summary>
        private ushort splitPercent;
        private ushort secondPieSize;
        /// <summary>
        /// Used when splitType is Value; stored unclamped.
        /// </summary>
        private double splitValue;

        internal int GetSecondPieSize()
        {
            return secondPieSize;
        }

        internal void SetSecondPieSize(int A_0)
        {
            // Truncating cast with no check; callers validate or bound the value first.
            secondPieSize = (ushort)A_0;
        }

        internal ChartSplitType GetSplitType()
        {
            return splitType;
        }

        internal void SetSplitType(ChartSplitType A_0)
        {
            // An explicit choice ends default-split mode, so the split type is then written out.
            useDefaultSplit = false;
            splitType = A_0;
        }

        internal double GetSplitValue()
        {
            // Returns the field matching the split type; Custom and any unknown type report 0.
            switch (splitType)
            {
                default:
                    return 0d;
                case ChartSplitType.Position:
                    return splitPosition;
                case ChartSplitType.Value:
                    return splitValue;
                case ChartSplitType.PercentValue:
                    return splitPercent;
                case ChartSplitType.Custom:
                    return 0d;
            }
        }

        internal void SetSplitValue(double A_0)
        {
            // Cleared even for Custom, where no value is stored.
            useDefaultSplit = false;
            switch (splitType)
            {
                case ChartSplitType.Position:
                    ChartPositionHelper.ValidateMinimumDoubleValue(A_0, 0d, "SplitValue");
                    // Negative values throw; large ones are capped, so 40000 becomes 32000 and 3.7
                    // becomes 3.
                    splitPosition = (ushort)Math.Min(A_0, 32000d);
                    break;
                case ChartSplitType.Value:
                    splitValue = A_0;
                    break;
                case ChartSplitType.PercentValue:
                    ChartPositionHelper.ValidateMinimumDoubleValue(A_0, 0d, "SplitValue");
                    // Capped at 100, so 150 becomes 100 and 12.5 becomes 12.
                    splitPercent = (ushort)Math.Min(A_0, 100d);
                    break;
            }
        }

        internal Justification GetOfPieKind()
        {
            return ofPieKind;
        }

        internal void SetOfPieKind(Justification A_0)
        {
            ofPieKind = A_0;
        }

        internal void Detach()
        {
            owner = null;
        }

        internal void CopyFrom(PieSettings source)
        {
            // Copies every setting; the owner stays the one given at construction.
            useDefaultSplit = source.useDefaultSplit;
            secondPieSize = source.secondPieSize;
            splitPercent = source.splitPercent;
            splitPosition = source.splitPosition;
            splitType = source.splitType;
            splitValue = source.splitValue;
            ofPieKind = source.ofPieKind;
        }

        /// <summary>
        /// Defaults: pie-of-pie kind, split by position 2, percent 10, value 2, second plot 75, and
        /// default-split mode on.
        /// </summary>
        internal void ResetDefaults()
        {
            ofPieKind = Justification.Centre;
            splitType = ChartSplitType.Position;
            splitValue = 2d;
            splitPosition = 2;
            splitPercent = 10;
            secondPieSize = 75;
            useDefaultSplit = true;
        }

        internal void ReadOfPieType(ElementReader reader)
        {
            // bar selects bar-of-pie (Right) and pie selects pie-of-pie (Centre); anything else is
            // reported without changing the kind.
            switch (reader.ReadStringVal("pie"))
            {
                case "bar":
                    ofPieKind = Justification.Right;
                    break;
                case "pie":
                    ofPieKind = Justification.Centre;
                    break;
                default:
                    reader.ReportError();
                    break;
            }
        }

        internal void WriteOfPieType(ElementWriter2 writer)
        {
            string type;
            // Only Right writes bar; every other kind is written as pie.
            if (ofPieKind == Justification.Right)
            {
                type = "bar";
            }
            else
            {
                type = "pie";
            }
            writer.WriteNsValueElement("c", "ofPieType", type);
        }

        internal void ReadCustomSplit(ElementReader reader)
        {
            reader.SkipAttributes();
            // A custSplit under a non-custom split type is reported, but the split points are
            // still read.
            if (splitType != ChartSplitType.Custom)
            {
                reader.ReportError();
            }
            owner.GetSeriesCollection().ReadSeriesLabels(reader);
        }

        internal void ReadSplitPosition(ElementReader reader)
        {
            // The value goes into the field for the current split type, so splitType must be read
            // before splitPos for it to land in the right field.
            double value = reader.ReadDoubleVal();
            switch (splitType)
            {
                case ChartSplitType.Position:
                    if (value < 0d || value > 32000d)
                    {
                        // The error is reported, and the value is still cast and stored.
                        reader.ReportError();
                    }
                    splitPosition = (ushort)value;
                    break;
                case ChartSplitType.Value:
                    splitValue = value;
                    break;
                case ChartSplitType.PercentValue:
                    if (value < 0d || value > 100d)
                    {
                        reader.ReportError();
                    }
                    splitPercent = (ushort)value;
                    break;
            }
        }

        internal void ReadSplitType(ElementReader reader)
        {
            switch (reader.ReadStringVal("auto"))
            {
                // auto returns to default-split mode with Position; the other values call
                // SetSplitType, which leaves that mode.
                case "auto":
                    useDefaultSplit = true;
                    splitType = ChartSplitType.Position;
                    break;
                case "cust":
                    SetSplitType(ChartSplitType.Custom);
                    break;
                case "percent":
                    SetSplitType(ChartSplitType.PercentValue);
                    break;
                case "pos":
                    SetSplitType(ChartSplitType.Position);
                    break;
                case "val":
                    SetSplitType(ChartSplitType.Value);
                    break;
                default:
                    reader.ReportError();
                    break;
            }
        }

        internal void WriteSplitType(ElementWriter2 writer)
        {
            // Nothing is written in default-split mode.
            if (!useDefaultSplit)
            {
                string type;
                bool custom = false;
                double position = 0d;
                switch (splitType)
                {
                    case ChartSplitType.Position:
                        type = "pos";
                        position = splitPosition;
                        break;
                    // Value, and any type not listed, writes val with splitValue.
                    default:
                        type = "val";
                        position = splitValue;
                        break;
                    case ChartSplitType.PercentValue:
                        type = "percent";
                        position = splitPercent;
                        break;
                    case ChartSplitType.Custom:
                        type = "cust";
                        custom = true;
                        break;
                }
                writer.WriteNsValueElement("c", "splitType", type);
                // A custom split writes the first series' custom split points instead of a
                // splitPos element.
                if (custom)
                {
                    owner.GetSeriesCollection().WriteSeriesLabels(writer);
                    return;
                }
                writer.WriteNsDoubleValue("c", "splitPos", position);
            }
        }

        internal void ReadSecondPieSize(ElementReader reader)
        {
            // Bounded to 5 to 200, with 75 as the third argument.
            SetSecondPieSize(reader.ReadBoundedIntVal(5, 200, 75));
        }

        internal void WriteSecondPieSize(ElementWriter2 writer)
        {
            writer.WriteNsIntValue4("c", "secondPieSize", secondPieSize);
        }

        /// <summary>
        /// Reads the binary of-pie record in this order: kind byte, default-split byte, split type,
        /// position, percent, second plot size, the group's gap width, split value, then flags with
        /// bit 0 as the group's shadow.
        /// </summary>
        internal void LoadPieSettings(BiffRecordWriter A_0)
        {
            ofPieKind = (Justification)A_0.ReadByte();
            useDefaultSplit = A_0.ReadByte() > 0;
            splitType = (ChartSplitType)A_0.ReadUInt16();
            splitPosition = A_0.ReadUInt16();
            splitPercent = A_0.ReadUInt16();
            secondPieSize = A_0.ReadUInt16();
            // The gap width in this record belongs to the owning group, not to the pie settings.
            owner.gapWidth = A_0.ReadUInt16();
            A_0.ReadDoubleIfValid(ref splitValue);
            ushort flags = A_0.ReadUInt16();
            owner.hasShadow = (flags & 1) != 0;
        }

        /// <summary>
        /// Writes the same fields in the same order as LoadPieSettings, followed by the custom
        /// split points when the split type is Custom.
        /// </summary>
        internal void SavePieSettings(BiffRecordWriter writer)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.BopPop);
            writer.WriteByte((int)ofPieKind);
            writer.WriteByte(useDefaultSplit ? 1 : 0);
            writer.WriteUInt16((int)splitType);
            writer.WriteUInt16(splitPosition);
            writer.WriteUInt16(splitPercent);
            writer.WriteUInt16(secondPieSize);
            writer.WriteUInt16(owner.gapWidth);
            writer.WriteDouble(splitValue);
            ushort flags = 0;
            if (owner.hasShadow)
            {
                flags |= 1;
            }
            writer.WriteUInt16(flags);
            writer.FinishRecord();
            if (splitType == ChartSplitType.Custom)
            {
                owner.GetSeriesCollection().SaveSeriesLabels(writer);
            }
        }

        internal void LoadCustomSplit(BiffRecordWriter reader)
        {
            // Custom split points are stored on the first series' points; nothing is read when the
            // group has no series.
            owner.GetSeriesCollection().LoadSeriesLabels(reader);
        }

        internal PieSettings(ChartContext context)
        {
            owner = context;
        }
    }

    /// <summary>
    /// Cached description of the group's current chart type: kind, concrete ChartType, subtype and
    /// capability flags. Built in one pass by the constructor from the owner's family, 3D state and
    /// series count, and replaced rather than updated when the owner drops the cache.
    /// </summary>
    internal class ChartTypeInfo
    {
        private ChartContext owner;
        private ChartType chartType;
        private ChartKind chartKind;
        private Month2 subtype;
        private bool dropLinesFlag;
        private bool hiLoLinesFlag;
        private bool xErrorBars;
        private bool yErrorBars;
        private bool barShapeFlag;
        private bool seriesLinesFlag;
        private bool upDownBarsFlag;
        private bool leaderLinesFlag;
        private bool dataTableFlag;
        private bool singleSeriesFlag;

        internal ChartType GetChartType()
        {
            return chartType;
        }

        internal ChartKind GetChartTypeKind()
        {
            return chartKind;
        }

        internal Month2 GetChartSubtype()
        {
            return subtype;
        }

        internal bool HasDropLinesFlag()
        {
            return dropLinesFlag;
        }

        internal bool HasHiLoLinesFlag()
        {
            return hiLoLinesFlag;
        }

        internal bool HasBarShapeFlag()
        {
            return barShapeFlag;
        }

        internal bool SupportsErrorBarDirection(ErrorBarDirection A_0)
        {
            // Only Y and X are recognised; any other direction is unsupported.
            switch (A_0)
            {
                case ErrorBarDirection.Y:
                    return yErrorBars;
                case ErrorBarDirection.X:
                    return xErrorBars;
            }
            return false;
        }

        internal bool HasSeriesLinesFlag()
        {
            return seriesLinesFlag;
        }

        internal bool HasUpDownBarsFlag()
        {
            return upDownBarsFlag;
        }

        internal bool HasLeaderLinesFlag()
        {
            return leaderLinesFlag;
        }

        internal bool HasDataTableFlag()
        {
            return dataTableFlag;
        }

        internal bool IsSingleSeriesFlag()
        {
            return singleSeriesFlag;
        }

        /// <summary>
        /// Computes kind and flags from the owner's state. The final ResolveChartType call reads
        /// only the owner's fields, style and series, never its typeInfo, so building this object
        /// does not recurse into GetChartTypeInfo.
        /// </summary>
        internal ChartTypeInfo(ChartContext context)
        {
            owner = context;
            dropLinesFlag = false;
            yErrorBars = false;
            xErrorBars = false;
            hiLoLinesFlag = false;
            barShapeFlag = false;
            seriesLinesFlag = false;
            upDownBarsFlag = false;
            leaderLinesFlag = false;
            dataTableFlag = false;
            singleSeriesFlag = false;
            // Starting subtype; some families replace it below.
            subtype = Month2.March;
            SeriesCollection2 series = owner.GetSeriesCollection();
            // Building new type info also clears the layout of each of the group's series.
            series.ResetSeries();
            int count = series.Count;
            // The owner's IsCategorySeries result, which is the chart's 3D state.
            bool is3D = owner.IsCategorySeries();
            switch (owner.family)
            {
                default:
                    chartKind = ChartKind.Area;
                    break;
                case ChartFamily.Area:
                    if (is3D)
                    {
                        chartKind = ChartKind.Area3D;
                    }
                    else
                    {
                        chartKind = ChartKind.Area;
                        // 2D area supports high-low lines and Y error bars; the leader-lines flag
                        // holds only when unstacked.
                        hiLoLinesFlag = true;
                        yErrorBars = true;
                        leaderLinesFlag = !owner.IsStackedAny();
                    }
                    break;
                case ChartFamily.Bar:
                    // Bars count as single-series only with exactly one series, and all bars set
                    // the up/down flag.
                    upDownBarsFlag = true;
                    singleSeriesFlag = count == 1;
                    if (is3D)
                    {
                        if (owner.IsHorizontalBar())
                        {
                            chartKind = ChartKind.Bar3D;
                        }
                        else
                        {
                            chartKind = ChartKind.Column3D;
                        }
                    }
                    else
                    {
                        yErrorBars = true;
                        leaderLinesFlag = !owner.IsStackedAny();
                        if (owner.IsHorizontalBar())
                        {
                            chartKind = ChartKind.Bar;
                        }
                        else
                        {
                            chartKind = ChartKind.Column;
                        }
                    }
                    break;
                case ChartFamily.OfPie:
                    // Of-pie groups always count as single-series and resolve through the Pie
                    // kind.
                    singleSeriesFlag = true;
                    chartKind = ChartKind.Pie;
                    break;
                case ChartFamily.Line:
                    singleSeriesFlag = count == 1;
                    if (is3D)
                    {
                        chartKind = ChartKind.Line3D;
                    }
                    else
                    {
                        // 2D lines carry the most capability flags; 3D lines carry none.
                        chartKind = ChartKind.Line;
                        subtype = Month2.April;
                        yErrorBars = true;
                        hiLoLinesFlag = true;
                        barShapeFlag = true;
                        seriesLinesFlag = true;
                        dataTableFlag = true;
                        leaderLinesFlag = !owner.IsStackedAny();
                    }
                    break;
                case ChartFamily.Pie:
                    // Pies, doughnuts and 3D pies always count as single-series.
                    singleSeriesFlag = true;
                    if (is3D)
                    {
                        chartKind = ChartKind.Pie3D;
                    }
                    else if (owner.HasHoleSize())
                    {
                        chartKind = ChartKind.Doughnut;
                    }
                    else
                    {
                        chartKind = ChartKind.Pie;
                    }
                    break;
                case ChartFamily.Radar:
                    chartKind = ChartKind.Radar;
                    // Only unfilled radars get series lines, the single-series test and the
                    // alternate subtype.
                    if (!owner.IsFilled())
                    {
                        seriesLinesFlag = true;
                        singleSeriesFlag = count == 1;
                        subtype = Month2.April;
                    }
                    break;
                case ChartFamily.Scatter:
                    chartKind = ChartKind.Scatter;
                    yErrorBars = true;
                    xErrorBars = true;
                    // Scatter and bubble groups support both error bar directions.
                    leaderLinesFlag = true;
                    seriesLinesFlag = true;
                    singleSeriesFlag = count == 1;
                    if (!owner.IsBubble())
                    {
                        subtype = Month2.April;
                    }
                    break;
                case ChartFamily.Surface:
                    owner.GetChartModel().GetView3DImpl().IsTopDown();
                    chartKind = ChartKind.Surface;
                    dropLinesFlag = true;
                    // Wireframe surfaces get their own subtype.
                    if (!owner.IsFilled())
                    {
                        subtype = Month2.May;
                    }
                    break;
            }
            // Resolved last, after kind and flags are known.
            chartType = owner.ResolveChartType(chartKind);
        }
    }

    /// <summary>
    /// Ordered list of a chart's groups. Series are attached to groups by index, so after any
    /// change to the list RefreshGroups sorts it, renumbers each group to its position and pushes
    /// the new number to every series.
    /// </summary>
    internal class ChartGroupCollection : IChartGroups
    {
        private ChartAdapter chartModel;
        private List<ChartContext> list;

        public IChartGroup this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list, as List
                // indexing does.
                return list[index];
            }
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        internal ChartAdapter GetChartModel()
        {
            return chartModel;
        }

        internal ChartContext GetFirstChartGroup()
        {
            // Throws when the list is empty.
            return list[0];
        }

        internal List<ChartContext> GetChartGroupList()
        {
            return list;
        }

        internal ChartContext GetOrCreateChartGroup()
        {
            // Appends one new initialized group whose index is the current count.
            return GetOrCreateGroupAt(Count);
        }

        internal void ReleaseGroups(Worksheet2 sheet)
        {
            // Releases each group, then drops the list and chart model, after which the collection
            // cannot be used.
            ReleaseAll(sheet);
            list = null;
            chartModel = null;
        }

        internal void ApplyStyleSheet(FormulaNodes.NodeVisitor A_0)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                list[i].ApplyStyleSheet(A_0);
            }
        }

        internal void ResetStyles()
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                list[i].ResetStyle();
            }
        }

        /// <summary>
        /// Counts groups, not series, on axis group A_0; CountSeriesInAxisGroup sums series
        /// instead.
        /// </summary>
        internal int CountSeriesOnAxis(int A_0)
        {
            int result = 0;
            for (int count = list.Count, i = 0; i < count; i++)
            {
                if (list[i].axisGroup == A_0)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first group in list order on axis group A_0, or null.
        /// </summary>
        internal ChartContext FindChartGroup(int A_0)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                ChartContext group = list[i];
                if (group.axisGroup == A_0)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Sums the series of every group on axis group A_0; for example two primary groups with 2
        /// and 3 series give 5.
        /// </summary>
        internal int CountSeriesInAxisGroup(int A_0)
        {
            int result = 0;
            for (int count = list.Count, i = 0; i < count; i++)
            {
                ChartContext group = list[i];
                if (group.axisGroup == A_0)
                {
                    result += group.GetSeriesCollection().Count;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the list with fresh copies of A_0's groups; the groups already here are dropped
        /// from the list without ReleaseResources.
        /// </summary>
        internal void CopyGroups(ChartGroupCollection A_0, FormulaNodes.ChartEventArgs args)
        {
            list.Clear();
            List<ChartContext> source = A_0.list;
            int count = source.Count;
            list.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                ChartContext sourceGroup = source[i];
                ChartContext group = new ChartContext(this);
                group.CopyFrom(sourceGroup, args);
                list.Add(group);
            }
        }

        internal void ApplyChangeFlagsToGroups(ShadowFlags A_0)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                list[i].ApplyChangeFlags(A_0);
            }
        }

        internal void ResetAxes()
        {
            // Releases every group and empties the list, leaving the collection usable with no
            // groups.
            ReleaseAll(chartModel.GetWorksheet());
        }

        /// <summary>
        /// Grows the list with initialized groups until position A_0 exists; for example with one
        /// group and A_0 of 2, groups with index 1 and 2 are created, and group 2 is returned.
        /// </summary>
        internal ChartContext GetOrCreateGroupAt(int A_0)
        {
            while (Count < A_0 + 1)
            {
                ChartContext group = new ChartContext(this);
                group.Initialize(Count);
                list.Add(group);
            }
            return list[A_0];
        }

        /// <summary>
        /// Moves series A_0 to a group for chart type A_1 on axis group A_2. A_3 true means a chart
        /// type change, which needs a compatible axis and stackable kinds on every group, and may
        /// switch the axis. A_3 false means an axis move, which needs the target axis to hold a
        /// compatible kind. A matching group is reused or a new one created, and the list is
        /// refreshed.
        /// </summary>
        internal ChartContext AssignSeriesToGroup(ChartRecords A_0, ChartType A_1, int A_2, bool A_3)
        {
            ChartFamily chartFamily = ChartPositionHelper.GetChartTypeFamily(A_1);
            ChartKind kind = ChartPositionHelper.GetChartTypeKind(A_1);
            string message;
            bool allowed = false;
            bool primaryCompatible, secondaryCompatible;
            // Each flag is true unless a group on that axis holds an incompatible kind.
            GetAxisCompatibility(kind, out primaryCompatible, out secondaryCompatible);
            if (A_3)
            {
                allowed = (primaryCompatible | secondaryCompatible) && AreAllStackable();
                message = "This operation is not valid on the current chart type.";
                if (allowed)
                {
                    // When the requested axis cannot hold the kind but the other can, the series
                    // goes to the other axis, for example a request for 1 with an incompatible
                    // secondary axis becomes 0.
                    if (A_2 == 1)
                    {
                        if (!secondaryCompatible)
                        {
                            A_2 = 0;
                        }
                    }
                    else if (A_2 == 0)
                    {
                        if (!primaryCompatible)
                        {
                            A_2 = 1;
                        }
                    }
                }
            }
            else
            {
                message = "Unable to share axis with this series type.";
                if (A_2 == 1)
                {
                    if (secondaryCompatible)
                    {
                        // Moving to the secondary axis needs more than one series on the primary
                        // axis, so at least one stays there; with exactly 1 primary series the
                        // move is refused.
                        allowed = CountSeriesInAxisGroup(0) > 1;
                        if (!allowed)
                        {
                            message = "At least one series must remain on primary axis.";
                        }
                    }
                }
                else if (A_2 == 0)
                {
                    allowed = primaryCompatible;
                }
            }
            // Any other axis number leaves allowed false, so it also throws.
            if (!allowed)
            {
                ChartPositionHelper.ThrowInvalidOperation(message);
            }
            // A group is reused only when axis group, family and kind all match.
            ChartContext group = FindGroup(kind, chartFamily, A_2);
            bool configure;
            if (group == null)
            {
                configure = true;
                group = GetOrCreateChartGroup();
            }
            else
            {
                // A reused group is fully reconfigured only for chart type changes; otherwise only
                // its axis is set.
                configure = A_3;
            }
            ChartContext currentGroup = A_0.GetSeriesGroup();
            if (group != currentGroup)
            {
                // Re-linking the series changes the membership of two groups, so every group's
                // cached series list is dropped.
                A_0.SetIndex(group.Index);
                ApplyChangeFlagsToGroups(ShadowFlags.Outer);
            }
            if (configure)
            {
                group.ConfigureChartType(A_1, A_2);
            }
            else
            {
                group.ConfigureSharedAxis(A_2);
            }
            // Sorts and renumbers, so the returned group's Index may differ from the one just
            // assigned to the series; the renumbering moves the series along with it.
            RefreshGroups(true);
            return group;
        }

        internal void NormalizeGroups()
        {
            RemoveEmptyGroups();
            EnsurePrimaryGroup();
        }

        /// <summary>
        /// Walks the list from the end and removes groups without series while more than one group
        /// remains. With three groups where 0 and 2 are empty, group 2 goes first and then group 0,
        /// leaving one group; if all are empty, the first group stays.
        /// </summary>
        internal void RemoveEmptyGroups()
        {
            int count = list.Count;
            int i = count;
            while (i-- > 0)
            {
                ChartContext group = list[i];
                SeriesCollection2 series = group.GetSeriesCollection();
                // Loads each group's series list under its current index; RefreshGroups relies on
                // these cached lists when it renumbers.
                series.LoadSeriesList();
                if (series.IsEmpty() && count > 1)
                {
                    RemoveGroup(group);
                    count = list.Count;
                }
            }
        }

        /// <summary>
        /// Moves the first group to the primary axis when no group is on it, then collapses the
        /// axes to one group when no group uses the secondary axis; the list must not be empty.
        /// </summary>
        internal void EnsurePrimaryGroup()
        {
            bool hasPrimary = false;
            bool hasSecondary = false;
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                switch (list[i].GetAxisGroupIndex())
                {
                    case 1:
                        hasSecondary = true;
                        break;
                    case 0:
                        hasPrimary = true;
                        break;
                }
            }
            if (!hasPrimary)
            {
                list[0].ConfigureSharedAxis(0);
                // After moving the first group, any remaining group is taken as secondary.
                hasSecondary = count > 1;
            }
            if (!hasSecondary)
            {
                chartModel.GetAxesImpl().SetGroupCount(1);
            }
        }

        /// <summary>
        /// Normalizes the list, optionally sorts it with CompareTo, then sets each group's index to
        /// its position and updates every series of that group to the same number.
        /// </summary>
        internal void RefreshGroups(bool A_0)
        {
            RemoveEmptyGroups();
            EnsurePrimaryGroup();
            if (A_0)
            {
                list.Sort();
            }
            for (int count = list.Count, i = 0; i < count; i++)
            {
                ChartContext group = list[i];
                group.index = i;
                // Uses the group's cached series list, loaded under the old index, so the right
                // series receive the new one.
                group.GetSeriesCollection().SetSeriesAxisIndex(i);
            }
            GetChartModel().SetDirtyFlags(EffectFlags.Reflect | EffectFlags.Bevel);
        }

        /// <summary>
        /// Appends new groups or removes groups from position A_0 onward until the count is A_0;
        /// removed groups are released.
        /// </summary>
        internal void SetGroupCount(int A_0)
        {
            while (Count < A_0)
            {
                GetOrCreateChartGroup();
            }
            while (A_0 < Count)
            {
                RemoveGroup(list[A_0]);
            }
        }

        /// <summary>
        /// Writes each group's chart-group element in list order.
        /// </summary>
        internal void WriteGroups(ElementWriter2 writer)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                list[i].WriteSeriesChart(writer);
            }
        }

        /// <summary>
        /// Writes, through SaveChartGroup, every group whose axis group equals A_1, in list order.
        /// </summary>
        internal void LoadGroups(BiffRecordWriter reader, int A_1)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                ChartContext group = list[i];
                if (group.axisGroup == A_1)
                {
                    group.SaveChartGroup(reader);
                }
            }
        }

        private void RemoveGroup(ChartContext context)
        {
            // Releases the group's resources before removing it from the list.
            context.ReleaseResources(chartModel.GetWorksheet());
            list.Remove(context);
        }

        private void ReleaseAll(Worksheet2 sheet)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                list[i].ReleaseResources(sheet);
            }
            list.Clear();
        }

        /// <summary>
        /// Returns the first group on axis group A_2 with family A_1 and kind A_0, or null.
        /// </summary>
        private ChartContext FindGroup(ChartKind A_0, ChartFamily A_1, int A_2)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                ChartContext group = list[i];
                if (group.GetAxisGroupIndex() == A_2 && group.GetSeriesKind() == A_1 && group.GetChartTypeKind() == A_0)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Each group on axis 0 or 1 overwrites that axis's flag, so the last such group in list
        /// order decides; an axis without groups stays compatible.
        /// </summary>
        private void GetAxisCompatibility(ChartKind A_0, out bool A_1, out bool A_2)
        {
            A_2 = true;
            A_1 = true;
            for (int count = list.Count, i = 0; i < count; i++)
            {
                ChartContext group = list[i];
                switch (group.GetAxisGroupIndex())
                {
                    case 1:
                        A_2 = ChartPositionHelper.AreKindFlagsEqual(group.GetChartTypeKind(), A_0);
                        break;
                    case 0:
                        A_1 = ChartPositionHelper.AreKindFlagsEqual(group.GetChartTypeKind(), A_0);
                        break;
                }
            }
        }

        /// <summary>
        /// True only when every group's kind is stackable; an empty list gives true.
        /// </summary>
        private bool AreAllStackable()
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                if (!ChartPositionHelper.IsStackableKind(list[i].GetChartTypeKind()))
                {
                    return false;
                }
            }
            return true;
        }

        internal ChartGroupCollection(ChartAdapter A_0)
        {
            chartModel = A_0;
            list = new List<ChartContext>();
        }
    }

    /// <summary>
    /// Read-only view of the chart series whose group index equals the owner's index. The list is
    /// built on first access and kept until ClearSeriesList, so series re-linked to another group
    /// stay listed here until the owner drops the cache with ShadowFlags.Outer.
    /// </summary>
    internal class SeriesCollection2 : ISeriesCollection
    {
        private ChartContext owner;
        private List<ChartRecords> list;

        public ISeries this[int index]
        {
            get
            {
                return GetSeriesList()[index];
            }
        }

        public int Count
        {
            get
            {
                return GetSeriesList().Count;
            }
        }

        public ISeries Add()
        {
            // Series can be added only through the chart's main collection; this always throws.
            ChartPositionHelper.ThrowInvalidOperation("This operation is only valid on the main chart series collection.");
            return null;
        }

        internal ChartAdapter GetChartModel()
        {
            return owner.GetChartModel();
        }

        internal List<ChartRecords> GetSeriesList()
        {
            LoadSeriesList();
            return list;
        }

        internal ChartRecords GetFirstSeries()
        {
            // Throws ArgumentOutOfRangeException when the group has no series.
            return GetSeriesList()[0];
        }

        internal bool HasSeries()
        {
            return Count > 0;
        }

        internal bool HasSingleSeries()
        {
            return Count == 1;
        }

        internal bool HasMultipleSeries()
        {
            return Count > 1;
        }

        internal bool IsEmpty()
        {
            return Count == 0;
        }

        internal void ApplySeriesStyle(SeriesStyle A_0)
        {
            List<ChartRecords> series = GetSeriesList();
            for (int count = series.Count, i = 0; i < count; i++)
            {
                // Copies the given style into each series via CopyAxisData.
                series[i].CopyAxisData(A_0);
            }
        }

        internal void ResetSeries()
        {
            List<ChartRecords> series = GetSeriesList();
            for (int count = series.Count, i = 0; i < count; i++)
            {
                series[i].ClearLayout();
            }
        }

        internal void ReleaseSeries()
        {
            // Drops the cached list and the owner; the collection cannot be used afterwards.
            ClearSeriesList();
            owner = null;
            list = null;
        }

        internal void SetSeriesAxisIndex(int A_0)
        {
            List<ChartRecords> series = GetSeriesList();
            for (int count = series.Count, i = 0; i < count; i++)
            {
                // Writes the new group index into each cached series; called by RefreshGroups
                // after renumbering.
                series[i].SetIndex(A_0);
            }
        }

        internal void ConfigureSeries(ChartType A_0, int A_1)
        {
            List<ChartRecords> series = GetSeriesList();
            for (int count = series.Count, i = 0; i < count; i++)
            {
                // Lets each series adapt to the group's new chart type and axis group.
                series[i].ApplyChartType(A_0, A_1);
            }
        }

        internal void SetSeriesBarShape(BarShape A_0)
        {
            List<ChartRecords> series = GetSeriesList();
            for (int count = series.Count, i = 0; i < count; i++)
            {
                series[i].SetBarShape(A_0);
            }
        }

        internal void ClearSeriesList()
        {
            if (list != null)
            {
                list.Clear();
                list = null;
            }
        }

        internal void LoadSeriesList()
        {
            // Rebuilds only when no list is cached; the filter compares each series' index with
            // the owner's current Index.
            if (list == null)
            {
                ChartAdapter chart = GetChartModel();
                int groupIndex = owner.Index;
                list = new List<ChartRecords>();
                List<ChartRecords> allSeries = chart.GetSeriesCollection().SeriesList();
                for (int count = allSeries.Count, i = 0; i < count; i++)
                {
                    ChartRecords series = allSeries[i];
                    if (series.GetIndex() == groupIndex)
                    {
                        list.Add(series);
                    }
                }
            }
        }

        internal void ReadSeriesLabels(ElementReader reader)
        {
            // Custom split points belong to the first series; a group without series reads
            // nothing.
            if (HasSeries())
            {
                GetFirstSeries().GetPoints().LoadPointsCustomizer(reader);
            }
        }

        internal void WriteSeriesLabels(ElementWriter2 writer)
        {
            if (HasSeries())
            {
                GetFirstSeries().GetPoints().WriteCustomSplitPoints(writer);
            }
        }

        internal void WriteSeries(ElementWriter2 writer, ChartContext context, SeriesChartGroup A_2)
        {
            List<ChartRecords> series = GetSeriesList();
            for (int count = series.Count, i = 0; i < count; i++)
            {
                // Writes each series in list order, passing the group and axis kind.
                series[i].WriteSeriesXml(writer, context, A_2);
            }
        }

        internal void LoadSeriesLabels(BiffRecordWriter reader)
        {
            if (HasSeries())
            {
                GetFirstSeries().GetPoints().ReadDataLabelBits(reader);
            }
        }

        internal void SaveSeriesLabels(BiffRecordWriter writer)
        {
            if (HasSeries())
            {
                GetFirstSeries().GetPoints().WriteDataLabelBits(writer);
            }
        }

        internal SeriesCollection2(ChartContext context)
        {
            owner = context;
        }
    }

    /// <summary>
    /// One bar of an up/down bar pair. It acts as a lines source for its ChartFormat and supplies
    /// default colors by kind: the bar built with Toggle2.Inactive, the pair's downBar, defaults to
    /// a WindowText fill and the other bar to a Window fill.
    /// </summary>
    internal class UpDownBar : ChartFormat.IChartLinesSource, IDownBars, IUpBars
    {
        private UpDownBarPair pair;
        private ChartFormat format;
        private Toggle2 kind;

        public IChartFormat Format
        {
            get
            {
                return format;
            }
        }

        ChartAdapter ChartFormat.IChartLinesSource.GetOwner()
        {
            return GetChart();
        }

        RenderFlags ChartFormat.IChartLinesSource.GetFlags()
        {
            // Every bar reports the same fixed render flags.
            return RenderFlags.Shadow | RenderFlags.Glow;
        }

        void ChartFormat.IChartLinesSource.RequestFlags(RenderFlags A_0)
        {
        }

        void ChartFormat.IChartLinesSource.GetFillColorState(out SpreadsheetGear.Color A_0, out Flag A_1)
        {
            // Inactive bars default to a WindowText fill, active bars to a Window fill.
            if (GetKind() == Toggle2.Inactive)
            {
                A_0 = SpreadsheetGear.SystemColors.WindowText;
            }
            else
            {
                A_0 = SpreadsheetGear.SystemColors.Window;
            }
            A_1 = Flag.Set;
        }

        void ChartFormat.IChartLinesSource.GetLineColorState(out SpreadsheetGear.Color A_0, out LineDashStyle2 A_1, out Compare2 A_2)
        {
            // Both bars share a solid WindowText outline default.
            A_0 = SpreadsheetGear.SystemColors.WindowText;
            A_1 = LineDashStyle2.Solid;
            A_2 = Compare2.Less;
        }

        void ChartFormat.IChartLinesSource.GetLinePendingState(out ColorValue A_0, out Flag A_1)
        {
            if (GetKind() == Toggle2.Inactive)
            {
                A_0 = new ColorValue(ColorValue.LineFormatType.WindowText);
            }
            else
            {
                A_0 = new ColorValue(ColorValue.LineFormatType.Window);
            }
            A_1 = Flag.Set;
        }

        void ChartFormat.IChartLinesSource.GetLineWeightState(out ColorValue A_0, out LineDashStyle2 A_1, out float A_2)
        {
            A_0 = new ColorValue(ColorValue.LineFormatType.WindowText);
            A_1 = LineDashStyle2.Solid;
            // Default line weight of 0.75 for both bars.
            A_2 = 0.75f;
        }

        void ChartFormat.IChartLinesSource.SetChangeKind(MarkerStyle2 A_0)
        {
        }

        internal ChartFormat GetFormatOwner()
        {
            return format;
        }

        private ChartAdapter GetChart()
        {
            // Reaches the chart through the pair's group, so it stops working after Release.
            return GetChartGroup().GetChartModel();
        }

        private ChartContext GetChartGroup()
        {
            return pair.GetChartGroup();
        }

        private Toggle2 GetKind()
        {
            return kind;
        }

        private void CopyFrom(UpDownBar source)
        {
            format.CopyFrom(source.format);
        }

        private void Release()
        {
            pair = null;
            format = null;
        }

        private void ResetFormat()
        {
            format.ClearOverrides();
        }

        private void ReadBars(ElementReader A_0)
        {
            // Only the spPr child is read, as the bar's shape properties; everything else is
            // skipped.
            A_0.ReadChildren(() =>
            {
                if (A_0.GetLocalName() == "spPr")
                {
                    format.ReadShapeDefaults(A_0);
                    return;
                }
                A_0.SkipElement();
            });
        }

        private void WriteBars(ElementWriter2 writer, string A_1)
        {
            // The element is written only when the format differs from its defaults, so
            // unformatted bars produce no element.
            if (format.NeedsWriteDefault(true))
            {
                writer.WriteStartNsElement("c", A_1);
                format.WriteShapeDefaults(writer);
                writer.CloseElement();
            }
        }

        /// <summary>
        /// Writes a DropBar record with the group's shared gap width, then the bar's line format,
        /// inside its own block.
        /// </summary>
        private void SaveBars(BiffRecordWriter writer)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DropBar);
            writer.WriteUInt16(GetChartGroup().gapWidth);
            writer.FinishRecord();
            writer.WriteWindow2();
            format.WriteLine(writer);
            writer.WriteEndOfBlock();
        }

        internal UpDownBar(UpDownBarPair A_0, Toggle2 A_1)
        {
            pair = A_0;
            kind = A_1;
            format = new ChartFormat(this);
        }

        /// <summary>
        /// Owns the two bars of a group's up/down bars and ties them to the group. The crossed
        /// getters mean GetUpBar returns downBar and GetDownBar returns upBar, which is why the
        /// group's DownBars and UpBars properties call the opposite getter.
        /// </summary>
        internal class UpDownBarPair
        {
            private ChartContext chartGroup;
            private UpDownBar downBar;
            private UpDownBar upBar;

            internal ChartContext GetChartGroup()
            {
                return chartGroup;
            }

            internal UpDownBar GetUpBar()
            {
                return downBar;
            }

            internal UpDownBar GetDownBar()
            {
                return upBar;
            }

            internal void ReleasePair()
            {
                // Releases both bars, then drops them and the group reference.
                downBar.Release();
                upBar.Release();
                downBar = null;
                upBar = null;
                chartGroup = null;
            }

            internal void CopyPair(UpDownBarPair A_0)
            {
                // Both pairs must already exist; each bar copies the format of the matching bar.
                downBar.CopyFrom(A_0.downBar);
                upBar.CopyFrom(A_0.upBar);
            }

            internal void ResetPair()
            {
                // Clears format overrides on both bars so they fall back to their kind's defaults.
                downBar.ResetFormat();
                upBar.ResetFormat();
            }

            internal void ReadUpDownBars(ElementReader A_0)
            {
                A_0.ReadChildren(() =>
                {
                    switch (A_0.GetLocalName())
                    {
                        case "gapWidth":
                            // The gapWidth child writes the group's shared gap width, the same
                            // field a bar chart's own gapWidth uses.
                            chartGroup.ReadGapWidth(A_0);
                            break;
                        case "upBars":
                            upBar.ReadBars(A_0);
                            break;
                        case "downBars":
                            downBar.ReadBars(A_0);
                            break;
                        case "extLst":
                            A_0.SkipElement();
                            break;
                        default:
                            A_0.SkipElement();
                            break;
                    }
                });
            }

            internal void WriteUpDownBars(ElementWriter2 writer)
            {
                writer.WriteStartNsElement("c", "upDownBars");
                // Omitted at 150, the value assumed on reading.
                if (chartGroup.gapWidth != 150)
                {
                    writer.WriteNsIntValue4("c", "gapWidth", chartGroup.gapWidth);
                }
                // Up bars are written before down bars; each only when formatted.
                upBar.WriteBars(writer, "upBars");
                downBar.WriteBars(writer, "downBars");
                writer.CloseElement();
            }

            internal void LoadUpDownBars(BiffRecordWriter reader)
            {
                // The gap width goes into the group's shared field.
                chartGroup.gapWidth = reader.ReadUInt16();
            }

            internal void SaveUpDownBars(BiffRecordWriter writer)
            {
                // The up bar record is written before the down bar record.
                upBar.SaveBars(writer);
                downBar.SaveBars(writer);
            }

            internal UpDownBarPair(ChartContext context)
            {
                chartGroup = context;
                // downBar is built with Toggle2.Inactive and upBar with Toggle2.Active, which
                // picks their default fill colors.
                downBar = new UpDownBar(this, Toggle2.Inactive);
                upBar = new UpDownBar(this, Toggle2.Active);
            }
        }
    }
}
