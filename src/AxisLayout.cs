using SpreadsheetGear.Shapes;
using System;

/// <summary>
/// Per-axis layout state shared by the standard, none and radar variants. The nested label, scale
/// and line-span types work against one owning AxisLayout and call its private members directly.
/// </summary>
internal abstract class AxisLayout
{
    /// <summary>
    /// Owner of this layout. It is used to find the crossing axis, the previous layout of the same
    /// axis type, and the ChartBuilder that supplies chart data and the layout controller.
    /// </summary>
    private readonly AxisHolder holder;
    /// <summary>
    /// Tick label font and rotation metrics. The font is read from the axis in the Line stage and
    /// set to null by ClearFont at the end of the Pie stage, so LabelFontSize can only be read
    /// between those two stages.
    /// </summary>
    private readonly AxisLabelStyle labelStyle;
    /// <summary>
    /// Holds the axis line endpoints and the major and minor tick and gridline span lists. ToPixel
    /// maps every scale fraction onto this axis line, so the line must be placed before any
    /// positions are computed.
    /// </summary>
    private readonly GridlineSet gridlines;
    /// <summary>
    /// Rows of tick label cells. The scale's Error pass sizes them, its Info pass positions them,
    /// MeasureGrid unions their bounds, and the Bottom paint step draws them.
    /// </summary>
    private readonly LabelCell.LabelRow.LabelGrid cellGrid;
    /// <summary>
    /// Set by SetAxis. ApplyAxisState and most accessors read it without a null check, so it must
    /// be set before the layout is used.
    /// </summary>
    private AxisAdapter axis;
    /// <summary>
    /// Layout of the axis this one crosses, looked up again in each ApplyAxisState. It may be null,
    /// and then the crossing and label-side flags stay false. StandardAxisLayout casts it to its
    /// own type in CrossingLayout.
    /// </summary>
    private AxisLayout crossAxis;
    /// <summary>
    /// Scale built by the latest ApplyAxisState. PaintScale and AdjustLayout always run on this
    /// object, even when activeScale points elsewhere.
    /// </summary>
    private AxisScale scale;
    /// <summary>
    /// Scale used for every value-to-pixel query. It equals scale unless LinkPreviousScale pointed
    /// it at the previous layout's scale.
    /// </summary>
    private AxisScale activeScale;
    /// <summary>
    /// Scale of a later, hidden layout that borrowed this layout's scale. ApplyAxisState clears it,
    /// and only LinkPreviousScale sets it.
    /// </summary>
    private AxisScale linkedScale;
    /// <summary>
    /// Null when the axis has no title or belongs to a radar group. While the title stays, the same
    /// object is kept across ApplyAxisState calls.
    /// </summary>
    private AxisTitleLayout titleLayout;
    private SpreadsheetGear.Charts.TickMark majorTickMark;
    private SpreadsheetGear.Charts.TickMark minorTickMark;
    /// <summary>
    /// Working copy of the axis setting. Radar groups force it to NextToAxis, and a reversed
    /// crossing axis swaps Low and High. LabelAnchorX and LabelAnchorY choose their edge from it.
    /// </summary>
    private SpreadsheetGear.Charts.TickLabelPosition tickLabelPosition;
    /// <summary>
    /// The three bounds below are copied by CaptureBounds at the start of every title or label
    /// stage and are only valid for that stage.
    /// </summary>
    private IntRectangle hostBounds;
    private IntRectangle plotBounds;
    private IntRectangle squareBounds;
    private bool isRadarGroup;
    /// <summary>
    /// Read through HasRadarLabels. When true, ToPixel measures from the opposite end of the axis
    /// line and the padding code swaps the first and last labels.
    /// </summary>
    private bool isReversed;
    /// <summary>
    /// When true, labels go to the right of a vertical axis or above a horizontal one. Otherwise
    /// they go to the left or below.
    /// </summary>
    private bool labelsOnFarSide;
    /// <summary>
    /// True when the crossing axis meets this one at its maximum, after any flip for a reversed
    /// crossing axis. It moves the Bar-stage axis line to the far plot edge and swaps inside and
    /// outside tick marks.
    /// </summary>
    private bool crossesAtMaximum;
    /// <summary>
    /// Set per axis type in ApplyAxisState. It chooses whether ToPixel and the subclasses work
    /// along the y or the x endpoints.
    /// </summary>
    private bool isVertical;
    private bool isVisible;

    /// <summary>
    /// Returns the rectangle that one label row occupies. The offset is the row's distance from the
    /// label anchor and the extent is its thickness. It is called from LabelRow.MeasureRow.
    /// </summary>
    protected abstract IntRectangle ComputeStandardBounds(int offset, int extent);

    /// <summary>
    /// Returns the gridline span through the pixel of a scale fraction. AxisScale.AddTick stores it
    /// when gridlines are on.
    /// </summary>
    protected abstract void GetGridlineSegment(double position, out int x1, out int y1, out int x2, out int y2);

    /// <summary>
    /// Returns the point a tick label is aligned to for a scale fraction. PaintScale offsets each
    /// cell from this point by its row offset.
    /// </summary>
    protected abstract void GetLabelAnchor(double position, out int x, out int y);

    /// <summary>
    /// Returns the point on the axis line that a tick mark is centred on. AddTick extends it by the
    /// tick lengths worked out in PrepareTicks.
    /// </summary>
    protected abstract void GetTickOrigin(double position, out int x, out int y);

    /// <summary>
    /// The label style, gridline set and cell grid live as long as the layout. The scale, flags and
    /// title are rebuilt by each ApplyAxisState.
    /// </summary>
    internal AxisLayout(AxisHolder owner)
    {
        holder = owner;
        labelStyle = new AxisLabelStyle();
        gridlines = new GridlineSet();
        cellGrid = new LabelCell.LabelRow.LabelGrid(this);
    }

    internal AxisAdapter Axis()
    {
        return axis;
    }

    /// <summary>
    /// True for scales built with Option.Auto, which ApplyAxisState pairs with DateScale.
    /// </summary>
    internal bool IsSeriesKind()
    {
        return ActiveScale().ScaleKind() == Option.Auto;
    }

    /// <summary>
    /// True for scales built with Option.On, which ApplyAxisState pairs with LinearScale or
    /// LogScale.
    /// </summary>
    internal bool IsValueKind()
    {
        return ActiveScale().ScaleKind() == Option.On;
    }

    internal GridlineSet Gridlines()
    {
        return gridlines;
    }

    /// <summary>
    /// Reads the axis line's start Y from the gridline set. ToPixel and the anchors use it as the
    /// top end of a vertical axis.
    /// </summary>
    internal int GridlineIndex()
    {
        return Gridlines().AxisY1();
    }

    internal void SetGridlineIndex(int value)
    {
        Gridlines().SetAxisY1(value);
    }

    /// <summary>
    /// Returns isReversed, which is copied from the source scale. ToPixel and the padding code use
    /// it as the reversed-direction flag.
    /// </summary>
    internal bool HasRadarLabels()
    {
        return isReversed;
    }

    internal bool IsChartVisible()
    {
        return isVisible;
    }

    internal LabelCell.LabelRow.LabelGrid CellGrid()
    {
        return cellGrid;
    }

    internal AxisTitleLayout TitleLayout()
    {
        return titleLayout;
    }

    /// <summary>
    /// Pixel length of one unit step of the active scale at value. For an interval scale with 4
    /// intervals on a 400 pixel horizontal line, TickPosition gives 0.25 and 0.5 for values 1 and
    /// 2, which map to pixels 100 and 200, so the result is 100.
    /// </summary>
    internal int GetTickCount(double value)
    {
        AxisScale current = ActiveScale();
        double next = current.TickPosition(value + 1.0);
        double position = current.TickPosition(value);
        int nextPixel = ToPixel(next);
        return ArrayUtil.SafeAbs(ToPixel(position) - nextPixel);
    }

    /// <summary>
    /// Interval scales return 0 when atMinimum is true. LogScale returns its minimum mapped back
    /// through FromScale. Otherwise the result is the crossing value stored by the most recent
    /// CrossingPosition call.
    /// </summary>
    internal double GetAxisOffset(bool atMinimum)
    {
        return ActiveScale().CrossingValue(atMinimum);
    }

    /// <summary>
    /// Only ValueScale narrows the count, to its category count. Every other scale returns the
    /// count unchanged.
    /// </summary>
    internal int GetScaledValue(int count)
    {
        return ActiveScale().ClampCount(count);
    }

    /// <summary>
    /// Only numeric scales narrow the range, to their minimum and maximum mapped back through
    /// FromScale. Other scales leave both ends as they are.
    /// </summary>
    internal void ScaleRange(ref double low, ref double high)
    {
        ActiveScale().ClampRange(ref low, ref high);
    }

    /// <summary>
    /// Example: a LinearScale from 0 to 90 on a vertical line from y 100 to y 500 maps 45 to
    /// fraction 0.5, which is 200 pixels up from 500, so the result is 300.
    /// </summary>
    internal int ValueToPosition(double value)
    {
        double position = ActiveScale().ValuePosition(value);
        return ToPixel(position);
    }

    /// <summary>
    /// Only LogScale rejects values, namely those not above zero. All other scales accept every
    /// value.
    /// </summary>
    internal bool IsInRange(double value)
    {
        return ActiveScale().IsPlottable(value);
    }

    /// <summary>
    /// Only numeric scales test bounds. They round the value with RoundSignificant first and check
    /// only the ends that checkLow and checkHigh select. LogScale maps the value through ToScale
    /// before the test.
    /// </summary>
    internal bool IsTickVisible(double value, bool checkLow, bool checkHigh)
    {
        return ActiveScale().IsWithinBounds(value, checkLow, checkHigh);
    }

    internal void SetAxis(AxisAdapter value)
    {
        axis = value;
    }

    /// <summary>
    /// Rebuilds all per-axis state from the axis settings and creates a fresh scale, so it must run
    /// before any layout stage and before LinkPreviousScale. Both label-side flags are reset first,
    /// so they stay false for radar groups and when there is no crossing axis.
    /// </summary>
    internal void ApplyAxisState(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo)
    {
        SpreadsheetGear.Charts.AxisType axisType = axis.Type;
        AxisAdapter.AxisScale source = axis.GetScale();
        Option scaleOption = axis.GetScaleOption();
        bool isBarGroup = groupInfo.IsHorizontal();
        isRadarGroup = groupInfo.IsRadar();
        isReversed = source.IsReversed();
        isVisible = axis.IsVisible();
        majorTickMark = axis.MajorTickMark;
        minorTickMark = axis.MinorTickMark;
        tickLabelPosition = axis.TickLabelPosition;
        // The crossing axis is the layout that the holder pairs with this axis type. Its Axis must
        // already be set, because its scale settings are read below.
        crossAxis = holder.GetCrossAxisLayout(axisType);
        crossesAtMaximum = false;
        labelsOnFarSide = false;
        // Radar groups keep tick labels next to the axis unless they are hidden, drop tick marks
        // wherever matching gridlines are shown, and never get a title layout.
        if (isRadarGroup)
        {
            if (tickLabelPosition != SpreadsheetGear.Charts.TickLabelPosition.None)
            {
                tickLabelPosition = SpreadsheetGear.Charts.TickLabelPosition.NextToAxis;
            }
            if (HasMajorGridlines())
            {
                majorTickMark = SpreadsheetGear.Charts.TickMark.None;
            }
            if (HasMinorGridlines())
            {
                minorTickMark = SpreadsheetGear.Charts.TickMark.None;
            }
            titleLayout = null;
        }
        else
        {
            // Example: the crossing axis crosses at its maximum and labels are NextToAxis, so
            // isLow is false and labels go to the far side. If it crosses elsewhere, only a High
            // position puts them on the far side.
            if (crossAxis != null)
            {
                AxisAdapter.AxisScale crossSource = crossAxis.Axis().GetScale();
                bool crossesAtMax = crossSource.GetCrosses() == SpreadsheetGear.Charts.AxisCrosses.Maximum;
                bool crossReversed = crossSource.IsReversed();
                bool isLow = tickLabelPosition == SpreadsheetGear.Charts.TickLabelPosition.Low;
                bool isHigh = tickLabelPosition == SpreadsheetGear.Charts.TickLabelPosition.High;
                crossesAtMaximum = crossesAtMax;
                labelsOnFarSide = crossesAtMax ? !isLow : isHigh;
                // A reversed crossing axis puts its maximum at the other end. Both flags are
                // flipped and Low and High are swapped, so the labels keep the same visual side.
                // Example: no crossing at max, Low, reversed gives far side true, crosses at
                // maximum true, and position High.
                if (crossReversed)
                {
                    crossesAtMaximum = !crossesAtMaximum;
                    labelsOnFarSide = !labelsOnFarSide;
                    if (isLow)
                    {
                        tickLabelPosition = SpreadsheetGear.Charts.TickLabelPosition.High;
                    }
                    else if (isHigh)
                    {
                        tickLabelPosition = SpreadsheetGear.Charts.TickLabelPosition.Low;
                    }
                }
            }
            if (axis.HasTitle)
            {
                if (titleLayout == null)
                {
                    titleLayout = new AxisTitleLayout(this);
                }
            }
            else
            {
                titleLayout = null;
            }
        }
        // A category axis is vertical only in horizontal (bar) groups, and a value axis only in
        // the others. A series axis is always horizontal. Other axis types keep the orientation
        // from the previous call.
        switch (axisType)
        {
            case SpreadsheetGear.Charts.AxisType.Category:
                isVertical = isBarGroup;
                break;
            case SpreadsheetGear.Charts.AxisType.Value:
                isVertical = !isBarGroup;
                break;
            case SpreadsheetGear.Charts.AxisType.Series:
                isVertical = false;
                break;
        }
        // Off builds SeriesScale for series axes and ValueScale for the rest. On builds LogScale
        // or LinearScale by the source's scale type. Auto builds DateScale.
        switch (scaleOption)
        {
            case Option.Off:
                if (axisType == SpreadsheetGear.Charts.AxisType.Series)
                {
                    scale = new AxisScale.IntervalScale.SeriesScale(this);
                }
                else
                {
                    scale = new AxisScale.IntervalScale.ValueScale(this);
                }
                break;
            case Option.On:
                switch (source.GetScaleType())
                {
                    case SpreadsheetGear.Charts.ScaleType.Logarithmic:
                        scale = new AxisScale.NumericScale.LogScale(this);
                        break;
                    case SpreadsheetGear.Charts.ScaleType.Linear:
                        scale = new AxisScale.NumericScale.LinearScale(this);
                        break;
                }
                break;
            case Option.Auto:
                scale = new AxisScale.IntervalScale.DateScale(this);
                break;
        }
        // The new scale becomes the active one and any earlier link is dropped, so
        // LinkPreviousScale has to be run again after every ApplyAxisState.
        scale.SetScaleSource(source, scaleOption);
        activeScale = scale;
        linkedScale = null;
    }

    /// <summary>
    /// A hidden axis borrows the scale of the same axis type in the previous axis group when
    /// orientation, radar membership and scale kind match. It then maps values through that scale,
    /// and the other layout records this scale as linked so NumericScale.LoadScale folds its data
    /// range in. This must run after ApplyAxisState on both layouts, which resets these fields.
    /// </summary>
    internal void LinkPreviousScale()
    {
        if (!IsChartVisible())
        {
            AxisLayout other = Holder().GetPreviousAxisLayout(AxisKind());
            if (other != null && other.IsVertical() == IsVertical() && other.IsRadarGroup() == IsRadarGroup())
            {
                AxisScale otherScale = other.Scale();
                // The kinds must agree so that IsValueKind and IsSeriesKind, which read the active
                // scale, give the same answer before and after the swap.
                if (otherScale != scale && otherScale.ScaleKind() == scale.ScaleKind())
                {
                    activeScale = otherScale;
                    other.linkedScale = scale;
                }
            }
        }
    }

    /// <summary>
    /// Bounds are captured first because the title and the subclass padding code read the plot and
    /// host rectangles of this update.
    /// </summary>
    internal void LayoutTitle(ChartUpdateContext context)
    {
        CaptureBounds(context);
        LayoutTitleItem(context, context.GetDragPhase());
    }

    /// <summary>
    /// The base class only lays out the title, and only in the Large phase. StandardAxisLayout and
    /// RadarAxisLayout add tick label padding in the Small and Medium phases.
    /// </summary>
    protected virtual void LayoutTitleItem(ChartUpdateContext context, ZoomLevel phase)
    {
        switch (phase)
        {
            case ZoomLevel.Large:
                if (HasTitle())
                {
                    TitleLayout().LayoutTitleText(context);
                }
                break;
        }
    }

    /// <summary>
    /// Bounds are captured first because every label stage reads the plot rectangle: the Bar stage
    /// for the axis line and the measuring passes for label boxes.
    /// </summary>
    internal void LayoutLabels(ChartUpdateContext context)
    {
        CaptureBounds(context);
        LayoutLabelItem(context, context.GetElementPhase());
    }

    /// <summary>
    /// The scale's passes must run in this order: Warn in Line loads it, Error in Area or Scatter
    /// measures labels, and Info in Pie positions ticks and labels. Info also needs the axis line
    /// that subclasses place in the Bar and Column stages.
    /// </summary>
    protected virtual void LayoutLabelItem(ChartUpdateContext context, ChartType2 stage)
    {
        switch (stage)
        {
            // Measures the label font and rotation before loading the scale. The scale's label
            // layout and tick lengths read these metrics later.
            case ChartType2.Line:
                labelStyle.ApplyLabelStyle(context, Axis(), IsVertical(), LabelsOnFarSide());
                scale.PaintScale(context, Severity.Warn);
                break;
            // Positions ticks, gridlines and label cells and publishes the scale, then unions the
            // row bounds. The title's bounds are computed with YesNo.No, and the font is released,
            // so later stages must not read LabelFontSize.
            case ChartType2.Pie:
                scale.PaintScale(context, Severity.Info);
                cellGrid.MeasureGrid(context);
                if (HasTitle())
                {
                    TitleLayout().PaintTitleText(context, YesNo.No);
                }
                labelStyle.ClearFont();
                break;
            // IsScaleStage picks Area for non-numeric scales and Scatter for numeric ones, so each
            // scale measures in exactly one of the two stages. The Off pass resets spacing or
            // density, then labels are measured and remeasured until AdjustLayout with Toggle.On
            // returns true.
            case ChartType2.Area:
            case ChartType2.Scatter:
                if (IsScaleStage(stage))
                {
                    scale.AdjustLayout(context, Toggle.Off);
                    scale.PaintScale(context, Severity.Error);
                    while (!scale.AdjustLayout(context, Toggle.On))
                    {
                        scale.PaintScale(context, Severity.Error);
                    }
                }
                break;
            // Applies the title's text frame with word wrap. This is the only stage that passes
            // YesNo.Yes.
            case ChartType2.Other:
                if (HasTitle())
                {
                    TitleLayout().PaintTitleText(context, YesNo.Yes);
                }
                break;
        }
    }

    /// <summary>
    /// Nothing is drawn unless the edit stage is FormatKind.Currency. The sub-step then comes from
    /// the axis redraw stage.
    /// </summary>
    internal void PaintAxis(ChartUpdateContext context)
    {
        FormatKind stage = context.GetEditStage();
        if (stage == FormatKind.Currency)
        {
            PaintAxisItem(context, context.GetAxisRedrawStage());
        }
    }

    /// <summary>
    /// Top draws the axis line and tick marks, Middle draws the gridlines, and Bottom draws the
    /// tick labels and the title.
    /// </summary>
    protected virtual void PaintAxisItem(ChartUpdateContext context, TextAnchor anchor)
    {
        switch (anchor)
        {
            case TextAnchor.Top:
                if (IsChartVisible())
                {
                    RenderContext renderer = context.GetRenderer();
                    LineStyle2 line = context.GetChartLineStyle(axis.Format);
                    Gridlines().ApplyGridlineFormat(renderer, line);
                }
                break;
            case TextAnchor.Middle:
                // Minor gridlines are drawn first with the minor format
                // (GridlineSet.ApplyMajorGridlineFormat draws the minor list), then major
                // gridlines with the major format, so majors are drawn over minors.
                if (HasMinorGridlines())
                {
                    RenderContext minorRenderer = context.GetRenderer();
                    LineStyle2 minorLine = context.GetChartLineStyle(axis.MinorGridlines.Format);
                    Gridlines().ApplyMajorGridlineFormat(minorRenderer, minorLine);
                }
                if (HasMajorGridlines())
                {
                    RenderContext majorRenderer = context.GetRenderer();
                    LineStyle2 majorLine = context.GetChartLineStyle(axis.MajorGridlines.Format);
                    Gridlines().ApplyMinorGridlineFormat(majorRenderer, majorLine);
                }
                break;
            case TextAnchor.Bottom:
                cellGrid.PaintGrid(context);
                if (HasTitle())
                {
                    TitleLayout().ApplyChartFormat(context);
                }
                break;
        }
    }

    private AxisHolder Holder()
    {
        return holder;
    }

    private SpreadsheetGear.Charts.AxisType AxisKind()
    {
        return axis.Type;
    }

    /// <summary>
    /// GridlineSet.TickMarkCount returns the axis line's end Y, so this is the bottom of a vertical
    /// axis line.
    /// </summary>
    private int AxisEndY()
    {
        return Gridlines().TickMarkCount();
    }

    private void SetAxisEndY(int value)
    {
        Gridlines().SetAxisY2(value);
    }

    /// <summary>
    /// Absolute vertical length of the axis line, from GridlineSet.TickMarkOffset. It is the space
    /// available to labels on a vertical axis.
    /// </summary>
    private int AxisHeight()
    {
        return Gridlines().TickMarkOffset();
    }

    private int AxisStartX()
    {
        return Gridlines().AxisX1();
    }

    private void SetAxisStartX(int value)
    {
        Gridlines().SetAxisX1(value);
    }

    private int AxisEndX()
    {
        return Gridlines().AxisX2();
    }

    private void SetAxisEndX(int value)
    {
        Gridlines().SetAxisX2(value);
    }

    /// <summary>
    /// Absolute horizontal length of the axis line, from GridlineSet.TickMarkSpan. It is the space
    /// available to labels on a horizontal axis.
    /// </summary>
    private int AxisWidth()
    {
        return Gridlines().TickMarkSpan();
    }

    private ChartAdapter Chart()
    {
        return Builder().GetSeriesData();
    }

    private ChartLayoutController Controller()
    {
        return Builder().GetChartHost();
    }

    private int HostHeight()
    {
        return hostBounds.GetHeight();
    }

    private int HostLeft()
    {
        return hostBounds.GetLeft();
    }

    private int HostTop()
    {
        return hostBounds.GetTop();
    }

    private int HostWidth()
    {
        return hostBounds.GetWidth();
    }

    private ChartLayout.AxisGroup2 AxisGroup()
    {
        return Axis().GetAxisGroup(true);
    }

    /// <summary>
    /// Labels need a visible axis and a label position other than None. Both conditions are checked
    /// separately from whether tick marks are shown.
    /// </summary>
    private bool ShowsTickLabels()
    {
        return IsChartVisible() && tickLabelPosition != SpreadsheetGear.Charts.TickLabelPosition.None;
    }

    private bool HasMajorGridlines()
    {
        return Axis().HasMajorGridlines;
    }

    /// <summary>
    /// Tick marks need a visible axis and a mark other than None. Radar groups may have set the
    /// mark to None in ApplyAxisState.
    /// </summary>
    private bool ShowsMajorTicks()
    {
        return IsChartVisible() && majorTickMark != SpreadsheetGear.Charts.TickMark.None;
    }

    private bool HasMinorGridlines()
    {
        return Axis().HasMinorGridlines;
    }

    private bool ShowsMinorTicks()
    {
        return IsChartVisible() && minorTickMark != SpreadsheetGear.Charts.TickMark.None;
    }

    private bool HasTitle()
    {
        return titleLayout != null;
    }

    private bool IsRadarGroup()
    {
        return isRadarGroup;
    }

    private bool LabelsOnFarSide()
    {
        return labelsOnFarSide;
    }

    private bool CrossesAtMaximum()
    {
        return crossesAtMaximum;
    }

    private bool IsVertical()
    {
        return isVertical;
    }

    private SpreadsheetGear.Charts.TickMark MajorTickMark()
    {
        return majorTickMark;
    }

    private SpreadsheetGear.Charts.TickMark MinorTickMark()
    {
        return minorTickMark;
    }

    private int PlotBottom()
    {
        return plotBounds.GetBottom();
    }

    private int PlotHeight()
    {
        return plotBounds.GetHeight();
    }

    private int PlotLeft()
    {
        return plotBounds.GetLeft();
    }

    private int PlotRight()
    {
        return plotBounds.GetRight();
    }

    private int PlotTop()
    {
        return plotBounds.GetTop();
    }

    private int PlotWidth()
    {
        return plotBounds.GetWidth();
    }

    private int SquareWidth()
    {
        return squareBounds.GetWidth();
    }

    private ChartBuilder Builder()
    {
        return Holder().GetBuilder();
    }

    private AxisLabelStyle LabelStyle()
    {
        return labelStyle;
    }

    private AxisScale Scale()
    {
        return scale;
    }

    private AxisScale LinkedScale()
    {
        return linkedScale;
    }

    private AxisScale ActiveScale()
    {
        return activeScale;
    }

    private AxisAdapter.TickLabelFormat TickLabels()
    {
        return Axis().GetTickLabels();
    }

    /// <summary>
    /// For a vertical axis, Low anchors labels at the plot's left edge and High at its right edge.
    /// Any other position anchors them on the axis line itself.
    /// </summary>
    private int LabelAnchorX()
    {
        SpreadsheetGear.Charts.TickLabelPosition position = tickLabelPosition;
        if (position != SpreadsheetGear.Charts.TickLabelPosition.Low)
        {
            if (position == SpreadsheetGear.Charts.TickLabelPosition.High)
            {
                return PlotRight();
            }
            return AxisStartX();
        }
        return PlotLeft();
    }

    /// <summary>
    /// For a horizontal axis, Low anchors labels at the plot's bottom edge and High at its top
    /// edge. Any other position anchors them at the axis line's start Y.
    /// </summary>
    private int LabelAnchorY()
    {
        SpreadsheetGear.Charts.TickLabelPosition position = tickLabelPosition;
        if (position != SpreadsheetGear.Charts.TickLabelPosition.Low)
        {
            if (position == SpreadsheetGear.Charts.TickLabelPosition.High)
            {
                return PlotTop();
            }
            return GridlineIndex();
        }
        return PlotBottom();
    }

    /// <summary>
    /// Area is true only for non-numeric scales and Scatter only for numeric ones. Every other
    /// stage returns false.
    /// </summary>
    private bool IsScaleStage(ChartType2 stage)
    {
        if (stage != ChartType2.Area)
        {
            return stage == ChartType2.Scatter && IsValueKind();
        }
        return !IsValueKind();
    }

    /// <summary>
    /// False only in the Medium phase for a scale that is not numeric. Small and every other phase
    /// return true.
    /// </summary>
    private bool IsLayoutPhase(ZoomLevel phase)
    {
        return phase == ZoomLevel.Small || (phase != ZoomLevel.Medium || IsValueKind());
    }

    /// <summary>
    /// Maps a scale fraction onto the axis line. A vertical axis counts up from its bottom end, or
    /// down from its top end when reversed. A horizontal axis counts right from its left end, or
    /// left from its right end when reversed. Example: a line from 100 to 500 with fraction 0.25
    /// gives 400, or 200 when reversed.
    /// </summary>
    private int ToPixel(double fraction)
    {
        if (IsVertical())
        {
            int top = GridlineIndex();
            int bottom = AxisEndY();
            int height = bottom - top;
            int verticalOffset = ClampOffset(height, fraction);
            if (HasRadarLabels())
            {
                return top + verticalOffset;
            }
            return bottom - verticalOffset;
        }
        int left = AxisStartX();
        int right = AxisEndX();
        int width = right - left;
        int horizontalOffset = ClampOffset(width, fraction);
        if (HasRadarLabels())
        {
            return right - horizontalOffset;
        }
        return left + horizontalOffset;
    }

    /// <summary>
    /// Rounds with Math.Round, where halves go to even: 0.5 × 5 = 2.5 becomes 2. The offset is then
    /// clamped to ±1,000,000, so a fraction far outside 0..1 still fits the int cast. Example:
    /// fraction 3000 on 500 pixels gives 1,500,000, which becomes 1,000,000.
    /// </summary>
    private int ClampOffset(double length, double fraction)
    {
        double offset = Math.Round(fraction * length);
        double lowest = -1000000.0;
        double highest = 1000000.0;
        return (int)Math.Min(Math.Max(offset, lowest), highest);
    }

    /// <summary>
    /// The square bounds are derived from the plot rectangle captured in the same call.
    /// </summary>
    private void CaptureBounds(ChartUpdateContext context)
    {
        hostBounds = context.GetChartHost().GetBounds();
        plotBounds = context.GetStartRect();
        squareBounds = context.ToSquareBounds(plotBounds);
    }

    /// <summary>
    /// Layout for an ordinary straight axis. Gridlines span the plot, labels sit against the axis
    /// line or a plot edge, and the axis line is moved to the crossing axis's crossing point.
    /// </summary>
    internal class StandardAxisLayout : AxisLayout
    {
        internal StandardAxisLayout(AxisHolder owner) : base(owner)
        {
        }

        /// <summary>
        /// On a vertical axis the row lies right of the anchor on the far side, or ends offset
        /// pixels left of it otherwise, and spans the axis height. Example: anchor 80, offset 10,
        /// extent 40, near side gives x 30 and width 40, ending at 70. A horizontal axis works the
        /// same way, upward or downward, and spans the axis width.
        /// </summary>
        protected override IntRectangle ComputeStandardBounds(int offset, int extent)
        {
            int x, y, width, height;
            if (IsVertical())
            {
                x = LabelAnchorX();
                if (LabelsOnFarSide())
                {
                    x += offset;
                }
                else
                {
                    x -= offset + extent;
                }
                width = extent;
                y = GridlineIndex();
                height = AxisHeight();
            }
            else
            {
                y = LabelAnchorY();
                if (LabelsOnFarSide())
                {
                    y -= offset + extent;
                }
                else
                {
                    y += offset;
                }
                height = extent;
                x = AxisStartX();
                width = AxisWidth();
            }
            return new IntRectangle(x, y, width, height);
        }

        protected override void LayoutTitleItem(ChartUpdateContext context, ZoomLevel phase)
        {
            base.LayoutTitleItem(context, phase);
            // Padding for tick labels is reserved only in the Small and Medium phases.
            // IsLayoutPhase also skips Medium for non-numeric scales.
            if (phase == ZoomLevel.Small || phase == ZoomLevel.Medium)
            {
                if (ShowsTickLabels() && IsLayoutPhase(phase))
                {
                    // Row 0 must exist. The label-showing Error pass resizes the grid to at least
                    // one row for the scales defined here, and its first and last cells give the
                    // overhang at each end of the axis.
                    LabelCell.LabelRow firstRow = cellGrid.RowAt(0);
                    int extent = cellGrid.TotalRowExtent();
                    int labelOffset = FirstLabelOffset();
                    bool nextToAxis;
                    // The crossing pixel is only needed when labels sit next to the axis. It reads
                    // the crossing layout, so crossAxis must be a StandardAxisLayout here.
                    int crossing = (nextToAxis = tickLabelPosition == SpreadsheetGear.Charts.TickLabelPosition.NextToAxis) ? CrossingPixel() : 0;
                    int before, after;
                    if (IsVertical())
                    {
                        if (LabelsOnFarSide())
                        {
                            // Next to an axis that crosses inside the plot, part of the label
                            // extent already lies inside the plot. Example: right edge 600,
                            // crossing at 450, extent 200 gives 150 overlap, so 50 is reserved.
                            if (nextToAxis)
                            {
                                int right = PlotRight();
                                int overlap = Math.Max(0, right - crossing);
                                extent -= overlap;
                            }
                            context.EnsureMinRightPadding(extent);
                        }
                        else
                        {
                            if (nextToAxis)
                            {
                                int left = PlotLeft();
                                int overlap = Math.Max(0, crossing - left);
                                extent -= overlap;
                            }
                            context.EnsureMinTopPadding(extent);
                        }
                        // The first and last labels can overhang the ends of the axis line. A
                        // reversed axis swaps which label sits at which end.
                        int lastHeight = firstRow.LastHeight();
                        int firstHeight = firstRow.FirstHeight();
                        if (HasRadarLabels())
                        {
                            int swap = lastHeight;
                            lastHeight = firstHeight;
                            firstHeight = swap;
                        }
                        // SplitLabelSpan gives each label's part on either side of its anchor. The
                        // distance from the first tick to the first label is subtracted because
                        // the labels sit that far inside the line ends. Example: height 20
                        // unrotated gives 10 on each side, and with an offset of 4 the padding is
                        // 6.
                        LabelStyle().SplitLabelSpan(lastHeight, out before, out after);
                        int bottomPadding = Math.Max(0, before - labelOffset);
                        LabelStyle().SplitLabelSpan(firstHeight, out before, out after);
                        int leftPadding = Math.Max(0, after - labelOffset);
                        context.EnsureMinBottomPadding(bottomPadding);
                        context.EnsureMinLeftPadding(leftPadding);
                        return;
                    }
                    // For a horizontal axis the same overlap reduction is made, measured against
                    // the plot's top or bottom edge, using the crossing pixel on the vertical
                    // crossing axis.
                    if (LabelsOnFarSide())
                    {
                        if (nextToAxis)
                        {
                            int top = PlotTop();
                            int overlap = Math.Max(0, crossing - top);
                            extent -= overlap;
                        }
                        context.EnsureMinBottomPadding(extent);
                    }
                    else
                    {
                        if (nextToAxis)
                        {
                            int bottom = PlotBottom();
                            int overlap = Math.Max(0, bottom - crossing);
                            extent -= overlap;
                        }
                        context.EnsureMinLeftPadding(extent);
                    }
                    // Label widths give the overhang at the left and right ends. They are swapped
                    // for a reversed axis, split around the anchor, and reduced by the offset of
                    // the first label from its tick.
                    int firstWidth = firstRow.FirstWidth();
                    int lastWidth = firstRow.LastWidth();
                    if (HasRadarLabels())
                    {
                        int swap = firstWidth;
                        firstWidth = lastWidth;
                        lastWidth = swap;
                    }
                    LabelStyle().SplitLabelSpan(firstWidth, out before, out after);
                    int startPadding = Math.Max(0, before - labelOffset);
                    LabelStyle().SplitLabelSpan(lastWidth, out before, out after);
                    int endPadding = Math.Max(0, after - labelOffset);
                    context.EnsureMinTopPadding(startPadding);
                    context.EnsureMinRightPadding(endPadding);
                }
            }
        }

        /// <summary>
        /// A vertical axis gets a horizontal gridline across the whole plot at the value's pixel
        /// row. A horizontal axis gets a vertical gridline spanning the plot's height.
        /// </summary>
        protected override void GetGridlineSegment(double position, out int x1, out int y1, out int x2, out int y2)
        {
            if (IsVertical())
            {
                x1 = PlotLeft();
                x2 = PlotRight();
                y1 = y2 = ToPixel(position);
                return;
            }
            x1 = x2 = ToPixel(position);
            y1 = PlotTop();
            y2 = PlotBottom();
        }

        /// <summary>
        /// The label anchor lies on the anchor edge chosen by the tick label position, at the
        /// value's pixel along the axis.
        /// </summary>
        protected override void GetLabelAnchor(double position, out int x, out int y)
        {
            if (IsVertical())
            {
                x = LabelAnchorX();
                y = ToPixel(position);
                return;
            }
            x = ToPixel(position);
            y = LabelAnchorY();
        }

        /// <summary>
        /// Tick marks are always centred on the axis line itself, whatever the label position.
        /// </summary>
        protected override void GetTickOrigin(double position, out int x, out int y)
        {
            if (IsVertical())
            {
                x = AxisStartX();
                y = ToPixel(position);
                return;
            }
            x = ToPixel(position);
            y = GridlineIndex();
        }

        /// <summary>
        /// The Bar stage first puts the axis line on a plot edge: the left or right edge for a
        /// vertical axis and the bottom or top edge for a horizontal one, with the far edge when
        /// crossing at maximum. The Column stage then moves it to where the crossing axis meets it.
        /// </summary>
        protected override void LayoutLabelItem(ChartUpdateContext context, ChartType2 stage)
        {
            base.LayoutLabelItem(context, stage);
            if (stage == ChartType2.Bar)
            {
                int startX, startY, endX, endY;
                if (IsVertical())
                {
                    if (CrossesAtMaximum())
                    {
                        startX = endX = PlotRight();
                    }
                    else
                    {
                        startX = endX = PlotLeft();
                    }
                    startY = PlotTop();
                    endY = PlotBottom();
                }
                else
                {
                    if (CrossesAtMaximum())
                    {
                        startY = endY = PlotTop();
                    }
                    else
                    {
                        startY = endY = PlotBottom();
                    }
                    startX = PlotLeft();
                    endX = PlotRight();
                }
                SetAxisStartX(startX);
                SetGridlineIndex(startY);
                SetAxisEndX(endX);
                SetAxisEndY(endY);
                return;
            }
            // CrossingPixel maps through the crossing layout's own axis line and scale, so that
            // layout must already have finished its Bar stage.
            if (stage == ChartType2.Column)
            {
                int crossing = CrossingPixel();
                int position;
                if (IsVertical())
                {
                    SetAxisEndX(position = crossing);
                    SetAxisStartX(position);
                    return;
                }
                SetAxisEndY(position = crossing);
                SetGridlineIndex(position);
            }
        }

        /// <summary>
        /// The cast fails unless the crossing layout is a StandardAxisLayout. It is only reached
        /// from the Column stage and from NextToAxis padding.
        /// </summary>
        private StandardAxisLayout CrossingLayout()
        {
            return (StandardAxisLayout)crossAxis;
        }

        /// <summary>
        /// The crossing position is in the crossing scale's value units. TickPosition turns it into
        /// a fraction, and the crossing layout's ToPixel turns that into a pixel. Example: an
        /// interval scale with 4 intervals crossing at maximum gives position 4, fraction 1, and
        /// the far end of the crossing line.
        /// </summary>
        private int CrossingPixel()
        {
            StandardAxisLayout cross = CrossingLayout();
            AxisScale crossScale = cross.Scale();
            double crossing = crossScale.CrossingPosition();
            double position = crossScale.TickPosition(crossing);
            return cross.ToPixel(position);
        }

        /// <summary>
        /// Distance in pixels between the first major tick and its label. Between categories, label
        /// 0 sits half a step in, so 4 intervals on 400 pixels give 50. Numeric scales put labels
        /// on their ticks and give 0.
        /// </summary>
        private int FirstLabelOffset()
        {
            double first = scale.MajorValueAt(0);
            double tick = scale.TickPosition(first);
            double label = scale.LabelPosition(first);
            int tickPixel = ToPixel(tick);
            int labelPixel = ToPixel(label);
            return ArrayUtil.SafeAbs(tickPixel - labelPixel);
        }
    }

    /// <summary>
    /// Layout for an axis that is not laid out. It reserves no padding, loads no scale, and paints
    /// nothing.
    /// </summary>
    internal class NoneAxisLayout : AxisLayout
    {
        internal NoneAxisLayout(AxisHolder owner) : base(owner)
        {
        }

        /// <summary>
        /// Rows of this layout occupy no space, so MeasureGrid always ends with an empty rectangle.
        /// </summary>
        protected override IntRectangle ComputeStandardBounds(int offset, int extent)
        {
            return IntRectangle.Empty;
        }

        protected override void LayoutTitleItem(ChartUpdateContext context, ZoomLevel phase)
        {
        }

        /// <summary>
        /// Gridline, label and tick geometry come from fixed offsets of 50 and 60 from the plot
        /// corners and ignore position entirely.
        /// </summary>
        protected override void GetGridlineSegment(double position, out int x1, out int y1, out int x2, out int y2)
        {
            if (IsVertical())
            {
                x1 = PlotLeft() + 50;
                x2 = PlotRight() - 50;
                y1 = y2 = PlotTop() + 50;
                return;
            }
            x1 = x2 = PlotLeft() + 60;
            y1 = PlotTop();
            y2 = PlotBottom() - 60;
        }

        protected override void GetLabelAnchor(double position, out int x, out int y)
        {
            if (IsVertical())
            {
                x = PlotLeft() + 50;
                y = PlotTop() + 50;
                return;
            }
            x = PlotLeft() + 60;
            y = PlotBottom() - 60;
        }

        protected override void GetTickOrigin(double position, out int x, out int y)
        {
            if (IsVertical())
            {
                x = PlotLeft() + 50;
                y = PlotTop() + 50;
                return;
            }
            x = PlotLeft() + 60;
            y = PlotBottom() - 60;
        }

        protected override void LayoutLabelItem(ChartUpdateContext context, ChartType2 stage)
        {
        }

        protected override void PaintAxisItem(ChartUpdateContext context, TextAnchor anchor)
        {
        }
    }

    /// <summary>
    /// Radar value axis. Its own gridline set holds an upright axis line from the plot's top edge
    /// to its centre plus the template ticks and gridline points. Each spoke gets a rotated copy,
    /// and gridline rings join matching points on neighbouring spokes.
    /// </summary>
    internal class RadarAxisLayout : AxisLayout
    {
        /// <summary>
        /// One GridlineSet per spoke, added in spoke order during the Pie stage. Index i belongs to
        /// spoke i, and the last entry is the spoke being laid out.
        /// </summary>
        private readonly GridlineSet.GridlineSetList gridlineSets;
        /// <summary>
        /// Category labels drawn beyond the tip of each spoke. They are measured in the Scatter
        /// stage and positioned in LayoutSpoke.
        /// </summary>
        private readonly RadarAxisLayout.RadarLabel.RadarLabelList radarLabels;
        /// <summary>
        /// One-point and two-point buffers reused for every DrawPolygon call. The values read back
        /// after each call are stored as the rotated coordinates.
        /// </summary>
        private readonly FloatPoint[] pointBuffer;
        private readonly FloatPoint[] segmentBuffer;
        private AxisLabelStyle radarLabelStyle;
        private LabelPlacement radarLabelPlacement;
        /// <summary>
        /// Degrees between spokes, 360 divided by the spoke count. It is 0 when there are no
        /// spokes.
        /// </summary>
        private float spokeAngle;
        /// <summary>
        /// Spoke count, taken from the axis group's rounded maximum value in the Line stage. It
        /// bounds every per-spoke loop.
        /// </summary>
        private int radarSeriesCount;

        internal RadarAxisLayout(AxisHolder owner) : base(owner)
        {
            gridlineSets = new GridlineSet.GridlineSetList();
            radarLabels = new RadarLabel.RadarLabelList(this);
            pointBuffer = new FloatPoint[1];
            segmentBuffer = new FloatPoint[2];
        }

        internal int RadarSeriesCount()
        {
            return radarSeriesCount;
        }

        internal RadarAxisLayout.RadarLabel.RadarLabelList RadarLabelListAccess()
        {
            return radarLabels;
        }

        internal GridlineSet.GridlineSetList RadarGridlineSet()
        {
            return gridlineSets;
        }

        /// <summary>
        /// Builds a segment on the given spoke from the value's pixel to a point 0.2 of the axis
        /// further along (0.2 back when reversed), rotates it, and returns the rotated endpoints.
        /// It overwrites segmentBuffer.
        /// </summary>
        internal void LayoutRadarLabel(RenderContext renderer, int spoke, double value, out int startX, out int startY, out int endX, out int endY)
        {
            double position = ActiveScale().ValuePosition(value);
            double endPosition = HasRadarLabels() ? position - 0.2 : position + 0.2;
            int centerX;
            SetEndX(centerX = AxisStartX());
            SetStartX(centerX);
            SetStartY(ToPixel(position));
            SetEndY(ToPixel(endPosition));
            CreateSpokeRenderer(renderer, spoke).DrawPolygon(SegmentBuffer());
            startX = StartX();
            startY = StartY();
            endX = EndX();
            endY = EndY();
        }

        /// <summary>
        /// Label rows always sit left of the axis line, ending offset pixels from it, and span the
        /// axis height.
        /// </summary>
        protected override IntRectangle ComputeStandardBounds(int offset, int extent)
        {
            int x = AxisStartX() - (offset + extent);
            int y = GridlineIndex();
            int width = extent;
            int height = AxisHeight();
            return new IntRectangle(x, y, width, height);
        }

        protected override void LayoutTitleItem(ChartUpdateContext context, ZoomLevel phase)
        {
            base.LayoutTitleItem(context, phase);
            if (phase == ZoomLevel.Small || phase == ZoomLevel.Medium)
            {
                if (IsLayoutPhase(phase))
                {
                    if (ShowsTickLabels())
                    {
                        // The padding uses only the first and last tick labels, split around their
                        // anchors, with no first-label offset, because radar labels sit on their
                        // ticks.
                        LabelCell.LabelRow firstRow = cellGrid.RowAt(0);
                        int lastHeight = firstRow.LastHeight();
                        int firstHeight = firstRow.FirstHeight();
                        if (HasRadarLabels())
                        {
                            int swap = lastHeight;
                            lastHeight = firstHeight;
                            firstHeight = swap;
                        }
                        int before, after;
                        LabelStyle().SplitLabelSpan(lastHeight, out before, out after);
                        context.EnsureMinBottomPadding(before);
                        LabelStyle().SplitLabelSpan(firstHeight, out before, out after);
                        context.EnsureMinLeftPadding(after);
                    }
                    // Category labels may sit beyond any spoke tip, so every side reserves the
                    // largest label measure plus the margin: width for top and right, height for
                    // bottom and left.
                    if (HasLabelPlacement())
                    {
                        int margin = radarLabels.Margin();
                        int maxWidth = radarLabels.MaxWidth();
                        int maxHeight = radarLabels.MaxHeight();
                        context.EnsureMinTopPadding(maxWidth + margin);
                        context.EnsureMinRightPadding(maxWidth + margin);
                        context.EnsureMinBottomPadding(maxHeight + margin);
                        context.EnsureMinLeftPadding(maxHeight + margin);
                    }
                }
            }
        }

        /// <summary>
        /// Radar gridlines are stored as zero-length points at each tick origin. LayoutGridlineRing
        /// reads their first point from the template and joins them across spokes.
        /// </summary>
        protected override void GetGridlineSegment(double position, out int x1, out int y1, out int x2, out int y2)
        {
            int x, y;
            GetTickOrigin(position, out x, out y);
            x1 = x2 = x;
            y1 = y2 = y;
        }

        protected override void GetLabelAnchor(double position, out int x, out int y)
        {
            GetTickOrigin(position, out x, out y);
        }

        protected override void GetTickOrigin(double position, out int x, out int y)
        {
            x = AxisStartX();
            y = ToPixel(position);
        }

        protected override void LayoutLabelItem(ChartUpdateContext context, ChartType2 stage)
        {
            // The base stage runs first. In Pie it has already filled this layout's own gridline
            // set with unrotated ticks and gridline points, which the loop below uses as
            // templates.
            base.LayoutLabelItem(context, stage);
            ChartLayout.AxisGroup2 group;
            ChartContext chartGroup;
            AxisAdapter categoryAxis;
            switch (stage)
            {
                // The axis line runs from the top middle of the plot down to its centre. Example:
                // a plot spanning x 100 to 500 and y 50 to 450 gives a line at x 300 from y 50 to
                // y 250.
                case ChartType2.Bar:
                    int centerX;
                    SetAxisEndX(centerX = (PlotLeft() + PlotRight()) / 2);
                    SetAxisStartX(centerX);
                    SetAxisEndY((PlotTop() + PlotBottom()) / 2);
                    SetGridlineIndex(PlotTop());
                    break;
                // Example: 5 spokes give 72 degrees. Category labels are configured only when the
                // chart group shows radar axis labels. Otherwise both label objects are nulled,
                // which turns off HasLabelPlacement.
                case ChartType2.Line:
                    group = AxisGroup();
                    radarSeriesCount = group.GetRoundedMaxValue();
                    if (radarSeriesCount > 0)
                    {
                        spokeAngle = (float)(360.0 / radarSeriesCount);
                    }
                    else
                    {
                        spokeAngle = 0f;
                    }
                    chartGroup = Axis().GetChartGroup();
                    if (chartGroup != null && chartGroup.HasRadarAxisLabels)
                    {
                        categoryAxis = chartGroup.GetCategoryAxis();
                        radarLabelStyle = new AxisLabelStyle();
                        radarLabelPlacement = new LabelPlacement();
                        radarLabelPlacement.ConfigureLabels(categoryAxis);
                        radarLabelStyle.ApplyLabelStyle(context, categoryAxis, true, false);
                        break;
                    }
                    radarLabelStyle = null;
                    radarLabelPlacement = null;
                    break;
                // For every spoke, rotates the axis line, both tick lists and both gridline rings
                // into a new gridline set, in this order. The rings link to the previous spoke's
                // set, which must already exist.
                case ChartType2.Pie:
                    {
                        RenderContext renderer = context.GetRenderer();
                        gridlineSets.ResetCapacity(RadarSeriesCount());
                        for (int spoke = 0; spoke < RadarSeriesCount(); spoke++)
                        {
                            ShapeRenderer spokeRenderer = CreateSpokeRenderer(renderer, spoke);
                            gridlineSets.AddGridlineSet();
                            LayoutSpoke(spokeRenderer);
                            LayoutTickMarks(spokeRenderer, true);
                            LayoutTickMarks(spokeRenderer, false);
                            LayoutGridlineRing(spokeRenderer, true);
                            LayoutGridlineRing(spokeRenderer, false);
                        }
                        if (HasLabelPlacement())
                        {
                            radarLabelStyle.ClearFont();
                        }
                        break;
                    }
                // Only numeric radar scales reach this pass. Without category labels the label
                // list is emptied, so the margin and sizes used for padding become zero.
                case ChartType2.Scatter:
                    if (IsScaleStage(stage))
                    {
                        if (HasLabelPlacement())
                        {
                            RenderContext labelRenderer = context.GetRenderer();
                            context.GetRenderOptions();
                            Workbook2 workbook = Chart().GetWorkbookSettings();
                            SpreadsheetGear.IFont font = radarLabelStyle.LabelFont();
                            int rotation = radarLabelStyle.Rotation();
                            int maxWidth = 0;
                            int maxHeight = 0;
                            TitleFlags flags;
                            double width, height;
                            // The label box and flags depend only on the plot size, spoke count
                            // and rotation, so they are computed once and shared by every label.
                            GetRadarLabelLayout(labelRenderer, radarLabelStyle, out flags, out width, out height);
                            radarLabels.ResetRadarLabels(RadarSeriesCount());
                            for (int spoke = 0; spoke < RadarSeriesCount(); spoke++)
                            {
                                RadarLabel label = radarLabels.AddRadarLabel();
                                FormulaNodes.ResultSink value;
                                NumberFormat2 format;
                                // Level 0 is always used, and the spoke index selects the
                                // category.
                                radarLabelPlacement.ResolveLabel(0, spoke, out value, out format);
                                format.FormatValue(workbook, value, ref label.textFormat, 10, true);
                                CharBuffer buffer = label.textFormat.GetText();
                                string text = buffer.ToString();
                                label.ApplyFontLayout(labelRenderer, font, text, rotation, width, height, flags);
                                if (label.textFormat.HasColor())
                                {
                                    label.set_FillColor(label.textFormat.GetColor());
                                }
                                int labelWidth = label.Width();
                                int labelHeight = label.Height();
                                maxWidth = Math.Max(labelWidth, maxWidth);
                                maxHeight = Math.Max(labelHeight, maxHeight);
                            }
                            // The margin is 3.5% of the axis length, truncated: an axis of 200
                            // pixels gives 7. LayoutSpoke and the padding code both read it.
                            int margin = (int)(AxisHeight() * 0.035);
                            radarLabels.SetRadarLabelMetrics(margin, maxWidth, maxHeight);
                            break;
                        }
                        radarLabels.ClearRadarLabels();
                    }
                    break;
            }
        }

        /// <summary>
        /// Same steps as the base class, but applied to every spoke's gridline set. Each step is
        /// wrapped in PushState and PopState on the renderer.
        /// </summary>
        protected override void PaintAxisItem(ChartUpdateContext context, TextAnchor anchor)
        {
            switch (anchor)
            {
                case TextAnchor.Top:
                    if (IsChartVisible())
                    {
                        RenderContext renderer = context.GetRenderer();
                        LineStyle2 line = context.GetChartLineStyle(axis.Format);
                        renderer.PushState();
                        gridlineSets.ApplyFormatToAll(renderer, line);
                        renderer.PopState();
                    }
                    break;
                // Minor gridlines are drawn before major ones, through the crossed helper names of
                // GridlineSetList in the same way as the base class.
                case TextAnchor.Middle:
                    if (HasMinorGridlines())
                    {
                        RenderContext minorRenderer = context.GetRenderer();
                        LineStyle2 minorLine = context.GetChartLineStyle(axis.MinorGridlines.Format);
                        minorRenderer.PushState();
                        gridlineSets.ApplyMajorFormatToAll(minorRenderer, minorLine);
                        minorRenderer.PopState();
                    }
                    if (HasMajorGridlines())
                    {
                        RenderContext majorRenderer = context.GetRenderer();
                        LineStyle2 majorLine = context.GetChartLineStyle(axis.MajorGridlines.Format);
                        majorRenderer.PushState();
                        gridlineSets.ApplyMinorFormatToAll(majorRenderer, majorLine);
                        majorRenderer.PopState();
                    }
                    break;
                // Tick labels from the base step are painted only when spokes exist. Radar groups
                // have no title layout, so the base step adds no title. Category labels are
                // painted in every case.
                case TextAnchor.Bottom:
                    if (HasSpokes())
                    {
                        base.PaintAxisItem(context, anchor);
                    }
                    radarLabels.PaintRadarLabels(context);
                    break;
            }
        }

        private bool HasSpokes()
        {
            return RadarSeriesCount() > 0;
        }

        private bool HasLabelPlacement()
        {
            return radarLabelPlacement != null;
        }

        private FloatPoint[] PointBuffer()
        {
            return pointBuffer;
        }

        private FloatPoint[] SegmentBuffer()
        {
            return segmentBuffer;
        }

        /// <summary>
        /// Rounds the float to 2 decimals, then the int cast truncates toward zero: 12.996 gives
        /// 13, but 12.994 gives 12.99 and then 12. The other point getters below work the same way.
        /// </summary>
        private int PointX()
        {
            return (int)Math.Round(PointBuffer()[0].GetX(), 2);
        }

        private void SetPointX(int value)
        {
            PointBuffer()[0].SetX(value);
        }

        private int StartX()
        {
            return (int)Math.Round(SegmentBuffer()[0].GetX(), 2);
        }

        private void SetStartX(int value)
        {
            SegmentBuffer()[0].SetX(value);
        }

        private int EndX()
        {
            return (int)Math.Round(SegmentBuffer()[1].GetX(), 2);
        }

        private void SetEndX(int value)
        {
            SegmentBuffer()[1].SetX(value);
        }

        private int PointY()
        {
            return (int)Math.Round(PointBuffer()[0].GetY(), 2);
        }

        private void SetPointY(int value)
        {
            PointBuffer()[0].SetY(value);
        }

        private int StartY()
        {
            return (int)Math.Round(SegmentBuffer()[0].GetY(), 2);
        }

        private void SetStartY(int value)
        {
            SegmentBuffer()[0].SetY(value);
        }

        private int EndY()
        {
            return (int)Math.Round(SegmentBuffer()[1].GetY(), 2);
        }

        private void SetEndY(int value)
        {
            SegmentBuffer()[1].SetY(value);
        }

        /// <summary>
        /// Each label gets a quarter of the plot width and a share of its height. Example: 6 spokes
        /// and a plot 400 high give 400 / (6 / 2 + 1) = 100. Slanted text uses a renderer-scaled
        /// width less the rotation offset, ±90 degrees wraps and converts the box, and stacked text
        /// only centres. The width is at least 1.
        /// </summary>
        private void GetRadarLabelLayout(RenderContext renderer, AxisLabelStyle style, out TitleFlags flags, out double width, out double height)
        {
            flags = TitleFlags.AlignCenter | TitleFlags.AlignMiddle;
            width = PlotWidth() / 4;
            height = PlotHeight() / (RadarSeriesCount() / 2 + 1);
            if (style.IsTextRotated())
            {
                int rotation = style.Rotation();
                if (style.IsReversedRotation())
                {
                    width = renderer.ScaleValue(rotation, width, height);
                    width -= style.RotationOffset();
                    height = 0.0;
                }
                else
                {
                    flags |= TitleFlags.WordWrap;
                    renderer.ConvertPoint(rotation, ref width, ref height);
                }
            }
            else if (style.IsVerticalText())
            {
                flags = TitleFlags.AlignCenter;
            }
            else
            {
                flags |= TitleFlags.WordWrap;
            }
            width = Math.Max(width, 1.0);
        }

        /// <summary>
        /// Spoke i is rotated by i times spokeAngle within a rectangle twice the distance from the
        /// plot's left and top to the axis line's centre end, so the rectangle is centred on that
        /// end. Example: plot left 100 and axis x 300 give width 400. The renderer is then moved to
        /// the host's origin.
        /// </summary>
        private ShapeRenderer CreateSpokeRenderer(RenderContext renderer, int spoke)
        {
            float angle = spoke * spokeAngle;
            int left = PlotLeft();
            int top = PlotTop();
            FloatRectangle bounds = new FloatRectangle(left, top, (AxisStartX() - left) * 2, (AxisEndY() - top) * 2);
            ShapeRenderer spokeRenderer = renderer.CreateLayoutSession(angle, bounds);
            spokeRenderer.MoveTo(HostLeft(), HostTop());
            return spokeRenderer;
        }

        /// <summary>
        /// Rotates the axis line into the newest gridline set. When category labels exist, it also
        /// rotates a point one margin beyond the spoke tip and places the label outside it. This
        /// needs one label per spoke, built in the Scatter stage.
        /// </summary>
        private void LayoutSpoke(ShapeRenderer spokeRenderer)
        {
            int index = gridlineSets.Count() - 1;
            GridlineSet set = gridlineSets.At(index);
            SetStartX(AxisStartX());
            SetStartY(GridlineIndex());
            SetEndX(AxisStartX());
            SetEndY(AxisEndY());
            spokeRenderer.DrawPolygon(SegmentBuffer());
            int startX = StartX();
            int startY = StartY();
            int endX = EndX();
            int endY = EndY();
            set.SetAxisX1(startX);
            set.SetAxisY1(startY);
            set.SetAxisX2(endX);
            set.SetAxisY2(endY);
            if (HasLabelPlacement())
            {
                SetStartX(AxisStartX());
                SetStartY(GridlineIndex() - radarLabels.Margin());
                SetEndX(AxisStartX());
                SetEndY(AxisEndY());
                spokeRenderer.DrawPolygon(SegmentBuffer());
                startX = StartX();
                startY = StartY();
                endX = EndX();
                endY = EndY();
                RadarLabel label = radarLabels.At(index);
                int labelWidth = label.Width();
                int labelHeight = label.Height();
                // Labels start centred on the rotated tip. A tip right of the centre puts the
                // label's left edge on the tip, and a tip left of the centre puts its right edge
                // there. On a vertical spoke the label goes below or above the tip instead.
                int left = startX - labelWidth / 2;
                int top = startY - labelHeight / 2;
                if (startX > endX)
                {
                    left = startX;
                }
                else if (endX > startX)
                {
                    left = startX - labelWidth;
                }
                else if (startY > endY)
                {
                    top = startY;
                }
                else
                {
                    top = startY - labelHeight;
                }
                label.SetLeft(left);
                label.SetTop(top);
            }
        }

        /// <summary>
        /// Rotates each template gridline point onto this spoke and adds it as a point span. Each
        /// point also becomes the end of the same-index span on the previous spoke, and on the last
        /// spoke each span ends at spoke 0's point. Example: 3 spokes give P0→P1, P1→P2, P2→P0.
        /// </summary>
        private void LayoutGridlineRing(ShapeRenderer spokeRenderer, bool isMajor)
        {
            Span.SpanList source = isMajor ? Gridlines().MajorGridlines() : Gridlines().MinorGridlines();
            int count = source.GetCount();
            // A ring needs at least two template points and at least two spokes. With one spoke
            // the lists on that spoke are left as they were.
            if (count > 1 && RadarSeriesCount() > 1)
            {
                int segment = 0;
                int index = gridlineSets.Count() - 1;
                // The skipped entry is the one ToPixel puts at the centre: the first entry
                // normally, and the last when the axis is reversed. A ring there would have zero
                // size.
                int first = HasRadarLabels() ? 0 : 1;
                int last = HasRadarLabels() ? count - 2 : count - 1;
                bool isLastSpoke = index == RadarSeriesCount() - 1;
                bool hasPrevious = index > 0;
                GridlineSet set = gridlineSets.At(index);
                Span.SpanList current;
                Span.SpanList firstSpoke = null;
                Span.SpanList previous = null;
                if (isMajor)
                {
                    current = set.MajorGridlines();
                    if (isLastSpoke)
                    {
                        firstSpoke = gridlineSets.At(0).MajorGridlines();
                    }
                    if (hasPrevious)
                    {
                        previous = gridlineSets.At(index - 1).MajorGridlines();
                    }
                }
                else
                {
                    current = set.MinorGridlines();
                    if (isLastSpoke)
                    {
                        firstSpoke = gridlineSets.At(0).MinorGridlines();
                    }
                    if (hasPrevious)
                    {
                        previous = gridlineSets.At(index - 1).MinorGridlines();
                    }
                }
                // The segment index counts only the entries kept, so the same index refers to the
                // same ring on every spoke, including the first spoke read when closing the ring.
                current.ClearAndSetCapacity(count - 1);
                for (int i = first; i <= last; i++)
                {
                    Span span = source[i];
                    SetPointX(span.GetX1());
                    SetPointY(span.GetY1());
                    spokeRenderer.DrawPolygon(PointBuffer());
                    int x = PointX();
                    int y = PointY();
                    current.Add(x, y, x, y);
                    if (previous != null)
                    {
                        previous.SetEnd(segment, x, y);
                    }
                    if (firstSpoke != null)
                    {
                        span = firstSpoke[segment];
                        current.SetEnd(segment, span.GetX1(), span.GetY1());
                    }
                    segment++;
                }
            }
        }

        /// <summary>
        /// Rotates each template tick span onto this spoke. It skips the same centre entry as the
        /// gridline rings and needs at least two template ticks.
        /// </summary>
        private void LayoutTickMarks(ShapeRenderer spokeRenderer, bool isMajor)
        {
            Span.SpanList source = isMajor ? Gridlines().MajorTicks() : Gridlines().MinorTicks();
            int count = source.GetCount();
            if (count > 1)
            {
                int index = gridlineSets.Count() - 1;
                int first = HasRadarLabels() ? 0 : 1;
                int last = HasRadarLabels() ? count - 2 : count - 1;
                GridlineSet set = gridlineSets.At(index);
                Span.SpanList target = isMajor ? set.MajorTicks() : set.MinorTicks();
                target.ClearAndSetCapacity(count - 1);
                for (int i = first; i <= last; i++)
                {
                    Span span = source[i];
                    SetStartX(span.GetX1());
                    SetStartY(span.GetY1());
                    SetEndX(span.GetX2());
                    SetEndY(span.GetY2());
                    spokeRenderer.DrawPolygon(SegmentBuffer());
                    target.Add(StartX(), StartY(), EndX(), EndY());
                }
            }
        }

        /// <summary>
        /// One category label for a radar spoke. Like the tick label cells, it renders only in the
        /// FormatKind.Currency edit stage.
        /// </summary>
        internal class RadarLabel : LayoutElement
        {
            private readonly RadarAxisLayout.RadarLabel.RadarLabelList owner;

            internal RadarLabel(RadarAxisLayout.RadarLabel.RadarLabelList list)
            {
                owner = list;
            }

            internal override ElementKind GetElementKind()
            {
                return ElementKind.TickLabel;
            }

            internal override void ApplyChartFormat(ChartUpdateContext context)
            {
                FormatKind stage = context.GetEditStage();
                if (stage == FormatKind.Currency)
                {
                    RenderContext renderer = context.GetRenderer();
                    base.Render(renderer);
                }
            }

            protected override ChartElementKind GetKind()
            {
                return ChartElementKind.RadarAxisLabels;
            }

            /// <summary>
            /// Holds the radar category labels together with the largest label width and height and
            /// the margin used for both spoke placement and padding.
            /// </summary>
            internal class RadarLabelList
            {
                private readonly RadarAxisLayout owner;
                private readonly System.Collections.Generic.List<RadarAxisLayout.RadarLabel> labels;
                private int maxWidth;
                private int maxHeight;
                private int margin;

                internal RadarLabelList(RadarAxisLayout layout)
                {
                    owner = layout;
                    labels = new System.Collections.Generic.List<RadarAxisLayout.RadarLabel>();
                }

                internal int Count()
                {
                    return labels.Count;
                }

                internal RadarAxisLayout.RadarLabel At(int index)
                {
                    return labels[index];
                }

                internal int Margin()
                {
                    return margin;
                }

                internal int MaxHeight()
                {
                    return maxHeight;
                }

                internal int MaxWidth()
                {
                    return maxWidth;
                }

                internal RadarAxisLayout.RadarLabel AddRadarLabel()
                {
                    RadarAxisLayout.RadarLabel label = new RadarAxisLayout.RadarLabel(this);
                    labels.Add(label);
                    return label;
                }

                /// <summary>
                /// The metrics are zeroed together with the labels, so padding and spoke placement
                /// see no labels after this call.
                /// </summary>
                internal void ClearRadarLabels()
                {
                    labels.Clear();
                    margin = 0;
                    maxHeight = 0;
                    maxWidth = 0;
                }

                internal void SetRadarLabelMetrics(int labelMargin, int width, int height)
                {
                    margin = labelMargin;
                    maxWidth = width;
                    maxHeight = height;
                }

                internal void PaintRadarLabels(ChartUpdateContext context)
                {
                    for (int count = labels.Count, i = 0; i < count; i++)
                    {
                        labels[i].ApplyChartFormat(context);
                    }
                }

                /// <summary>
                /// Clears the list and then presizes it for one label per spoke before the labels
                /// are added.
                /// </summary>
                internal void ResetRadarLabels(int capacity)
                {
                    ClearRadarLabels();
                    labels.Capacity = capacity;
                }
            }
        }
    }

    /// <summary>
    /// Resolves the value and number format of each category label from the axis group's last
    /// series binding. ValueScale uses it for tick labels and RadarAxisLayout for spoke labels.
    /// </summary>
    internal class LabelPlacement
    {
        /// <summary>
        /// Returned when there is no data or no usable cell at an index. A single object is shared
        /// by every such call.
        /// </summary>
        private FormulaNodes.ResultSink emptyValue;
        /// <summary>
        /// When not null, labels are 1-based positions instead of data. The same object is reused
        /// and overwritten on every call.
        /// </summary>
        private FormulaNodes.ResultSink indexValue;
        private RangeArea.AreaCollection values;
        private NumberFormat2 numberFormat;
        private bool useSourceFormat;
        private bool isMultiLevel;

        internal LabelPlacement()
        {
            emptyValue = new FormulaNodes.ResultSink(false);
            emptyValue.method_39();
        }

        internal bool IsLabelBackground()
        {
            return isMultiLevel;
        }

        /// <summary>
        /// Resets everything first, so an axis group without a binding produces empty labels.
        /// Source cell formats are used unless the binding's DataMode is Anchor.Page, where the
        /// tick labels' NumberFormatLinked flag decides. A ValueKind of Stage.Draft switches to
        /// index labels.
        /// </summary>
        internal void ConfigureLabels(AxisAdapter categoryAxis)
        {
            AxisAdapter.TickLabelFormat tickLabels = categoryAxis.GetTickLabels();
            ChartLayout.AxisGroup2 group = categoryAxis.GetAxisGroup(true);
            ChartSeriesReference binding = group.GetLastBinding();
            values = null;
            indexValue = null;
            useSourceFormat = true;
            if (binding != null)
            {
                values = binding.SeriesData();
                Anchor mode = binding.DataMode();
                if (mode == Anchor.Page)
                {
                    useSourceFormat = tickLabels.NumberFormatLinked;
                }
                Stage kind = binding.ValueKind();
                if (kind == Stage.Draft)
                {
                    indexValue = new FormulaNodes.ResultSink(false);
                }
            }
            numberFormat = tickLabels.GetNumberFormat();
            isMultiLevel = group.UsesCategoryBinding();
        }

        /// <summary>
        /// The order matters: no data gives the empty value with the axis format, then index mode
        /// gives index + 1 (index 0 becomes 1), then the cell is looked up by level and index
        /// (multi-level) or by offset. A cell that is null or fails method_3 keeps the empty value.
        /// </summary>
        internal void ResolveLabel(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format)
        {
            value = emptyValue;
            format = numberFormat;
            if (values != null)
            {
                if (indexValue != null)
                {
                    value = indexValue;
                    indexValue.SetNumber(index + 1);
                    return;
                }
                FormulaNodes.ResultSink cell;
                if (isMultiLevel)
                {
                    cell = values.GetCellByPosition(level, index);
                }
                else
                {
                    cell = values.GetCellByOffset(index);
                }
                if (cell != null && !cell.method_3())
                {
                    value = cell;
                    if (useSourceFormat)
                    {
                        format = values.GetCellAt(index);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One tick label cell. It renders only in the FormatKind.Currency edit stage and belongs to a
    /// LabelRow.
    /// </summary>
    internal class LabelCell : LayoutElement
    {
        private readonly LabelRow row;

        internal LabelCell(LabelRow owner)
        {
            row = owner;
        }

        internal override ElementKind GetElementKind()
        {
            return ElementKind.TickLabel;
        }

        internal override void ApplyChartFormat(ChartUpdateContext context)
        {
            FormatKind stage = context.GetEditStage();
            if (stage == FormatKind.Currency)
            {
                RenderContext renderer = context.GetRenderer();
                base.Render(renderer);
            }
        }

        protected override ChartElementKind GetKind()
        {
            return ChartElementKind.AxisLabels;
        }

        /// <summary>
        /// One row of tick labels. Rows stack outward from the anchor: start is the sum of the
        /// earlier rows' extents, and extent is the gap plus the row's largest cell size across the
        /// axis.
        /// </summary>
        internal class LabelRow
        {
            private readonly LabelGrid grid;
            private readonly System.Collections.Generic.List<LabelCell> cells;
            private int maxWidth;
            private int maxHeight;
            private int gap;
            private int start;
            private int extent;
            private IntRectangle bounds;

            internal LabelRow(LabelGrid owner)
            {
                grid = owner;
                cells = new System.Collections.Generic.List<LabelCell>();
            }

            internal LabelCell CellAt(int index)
            {
                return cells[index];
            }

            internal AxisLayout OwningAxis()
            {
                return grid.Owner();
            }

            internal int Count()
            {
                return cells.Count;
            }

            internal LabelCell First()
            {
                if (Count() <= 0)
                {
                    return null;
                }
                return cells[0];
            }

            internal int FirstHeight()
            {
                LabelCell cell = First();
                if (cell == null)
                {
                    return 0;
                }
                return cell.Height();
            }

            internal int FirstWidth()
            {
                LabelCell cell = First();
                if (cell == null)
                {
                    return 0;
                }
                return cell.Width();
            }

            internal LabelCell Last()
            {
                if (Count() <= 0)
                {
                    return null;
                }
                return cells[Count() - 1];
            }

            internal int LastHeight()
            {
                LabelCell cell = Last();
                if (cell == null)
                {
                    return 0;
                }
                return cell.Height();
            }

            internal int LastWidth()
            {
                LabelCell cell = Last();
                if (cell == null)
                {
                    return 0;
                }
                return cell.Width();
            }

            internal int MaxHeight()
            {
                return maxHeight;
            }

            internal int MaxWidth()
            {
                return maxWidth;
            }

            internal int Extent()
            {
                return extent;
            }

            /// <summary>
            /// Distance from the anchor to the row's cells. Example: a gap of 8 and a first row 40
            /// wide give extent 48, so the second row starts at 48 with an offset of 56.
            /// </summary>
            internal int Offset()
            {
                return start + gap;
            }

            internal void SetCellMetrics(int rowStart, int rowExtent, int rowGap, int width, int height)
            {
                start = rowStart;
                extent = rowExtent;
                gap = rowGap;
                maxWidth = width;
                maxHeight = height;
            }

            /// <summary>
            /// Uses the owning layout's ComputeStandardBounds with the row's start and extent, so
            /// the bounds include the gap as well as the cells.
            /// </summary>
            internal void MeasureRow(ChartUpdateContext context)
            {
                bounds = OwningAxis().ComputeStandardBounds(start, extent);
            }

            internal void PaintRow(ChartUpdateContext context)
            {
                for (int count = cells.Count, i = 0; i < count; i++)
                {
                    cells[i].ApplyChartFormat(context);
                }
            }

            /// <summary>
            /// Existing cells are kept, so their text formats carry over. Extra cells are removed
            /// from the end, and missing cells are appended after presizing the list.
            /// </summary>
            internal void ResizeRow(int count)
            {
                if (count < Count())
                {
                    cells.RemoveRange(count, Count() - count);
                    return;
                }
                if (Count() < count)
                {
                    cells.Capacity = count;
                    while (Count() < count)
                    {
                        cells.Add(new LabelCell(this));
                    }
                }
            }

            /// <summary>
            /// All tick label rows of one axis. Row 0 holds the main labels, and further rows exist
            /// only for scales whose LabelRowCount exceeds 1.
            /// </summary>
            internal class LabelGrid
            {
                private readonly AxisLayout owner;
                private readonly System.Collections.Generic.List<LabelCell.LabelRow> rows;
                private IntRectangle bounds;

                internal LabelGrid(AxisLayout layout)
                {
                    owner = layout;
                    rows = new System.Collections.Generic.List<LabelCell.LabelRow>();
                }

                internal LabelCell.LabelRow RowAt(int index)
                {
                    return rows[index];
                }

                internal AxisLayout Owner()
                {
                    return owner;
                }

                internal int Count()
                {
                    return rows.Count;
                }

                /// <summary>
                /// Throws when there are no rows. Callers in this code check HasRows first.
                /// </summary>
                internal LabelCell.LabelRow FirstRow()
                {
                    return rows[0];
                }

                internal bool HasRows()
                {
                    return Count() > 0;
                }

                /// <summary>
                /// Total thickness of all rows. StandardAxisLayout uses it as the padding needed
                /// beside the axis.
                /// </summary>
                internal int TotalRowExtent()
                {
                    int total = 0;
                    for (int count = rows.Count, i = 0; i < count; i++)
                    {
                        total += rows[i].Extent();
                    }
                    return total;
                }

                internal void Clear()
                {
                    rows.Clear();
                }

                /// <summary>
                /// Row 0's bounds start the union, so an empty grid leaves an empty rectangle.
                /// </summary>
                internal void MeasureGrid(ChartUpdateContext context)
                {
                    bounds = IntRectangle.Empty;
                    for (int count = rows.Count, i = 0; i < count; i++)
                    {
                        LabelCell.LabelRow row = rows[i];
                        row.MeasureRow(context);
                        if (i == 0)
                        {
                            bounds = row.bounds;
                        }
                        else
                        {
                            bounds = IntRectangle.Union(bounds, row.bounds);
                        }
                    }
                }

                internal void PaintGrid(ChartUpdateContext context)
                {
                    for (int count = rows.Count, i = 0; i < count; i++)
                    {
                        rows[i].PaintRow(context);
                    }
                }

                /// <summary>
                /// On shrinking, the spare capacity is also released. On growing, new rows are
                /// appended with no cells.
                /// </summary>
                internal void ResizeGrid(int count)
                {
                    if (count < Count())
                    {
                        rows.RemoveRange(count, Count() - count);
                        rows.TrimExcess();
                        return;
                    }
                    if (Count() < count)
                    {
                        rows.Capacity = count;
                        while (Count() < count)
                        {
                            rows.Add(new LabelCell.LabelRow(this));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tick label font and rotation metrics of one axis. The sample text sets the reference size
    /// used for rotated splits, spans and offsets.
    /// </summary>
    internal class AxisLabelStyle
    {
        private SpreadsheetGear.IFont font;
        /// <summary>
        /// Read from the measured sample cell's get_Left. It drives splitOffset, rotationSpan and
        /// rotationOffset.
        /// </summary>
        private double sampleExtent;
        /// <summary>
        /// Read from the measured sample cell's get_LeftLimit. NumericScale uses it as a minimum
        /// label size.
        /// </summary>
        private double boxHeight;
        private int rotation;
        /// <summary>
        /// True when the axis orientation is int.MinValue. The rotation then starts at 0, and
        /// IntervalScale may raise it in steps of 45 degrees.
        /// </summary>
        private bool isAutoRotation;
        private bool isAngled;
        private bool isStacked;
        private bool isSlanted;
        /// <summary>
        /// The next three fields are only recomputed for slanted rotations. Other rotations leave
        /// the previous values, which only slanted text reads.
        /// </summary>
        private bool splitReversed;
        private int splitOffset;
        private double rotationOffset;
        private int rotationSpan;

        internal SpreadsheetGear.IFont LabelFont()
        {
            return font;
        }

        internal double LabelBoxHeight()
        {
            return boxHeight;
        }

        internal double LabelFontSize()
        {
            return LabelFont().Size;
        }

        internal bool IsRotated()
        {
            return isAutoRotation;
        }

        internal bool IsReversedRotation()
        {
            return isSlanted;
        }

        internal bool IsTextRotated()
        {
            return isAngled;
        }

        internal bool IsVerticalText()
        {
            return isStacked;
        }

        internal int RotationSpan()
        {
            return rotationSpan;
        }

        internal double RotationOffset()
        {
            return rotationOffset;
        }

        internal int Rotation()
        {
            return rotation;
        }

        internal void ClearFont()
        {
            font = null;
        }

        /// <summary>
        /// Slanted text splits the span at splitOffset, taken from one side or the other by
        /// splitReversed. Example: span 30 and offset 8 give 22 and 8. Other text splits in half
        /// with integer division: 25 gives 12 and 12.
        /// </summary>
        internal void SplitLabelSpan(int span, out int before, out int after)
        {
            if (IsReversedRotation())
            {
                if (splitReversed)
                {
                    before = span - splitOffset;
                    after = splitOffset;
                    return;
                }
                before = splitOffset;
                after = span - splitOffset;
                return;
            }
            before = (after = span / 2);
        }

        /// <summary>
        /// Measures a six-zero sample in the tick label font on the shared sample cell from the
        /// context, then applies the axis orientation with the automatic sentinel turned into 0.
        /// </summary>
        internal void ApplyLabelStyle(ChartUpdateContext context, AxisAdapter axis, bool vertical, bool farSide)
        {
            RenderContext renderer = context.GetRenderer();
            AxisAdapter.TickLabelFormat tickLabels = axis.GetTickLabels();
            AxisLayout.LabelCell sample = context.GetNullAxisSettings();
            font = tickLabels.Font;
            sample.Reset();
            sample.ApplyFont(font);
            sample.set_Content("000000");
            sample.set_IsOutlined(false);
            sample.AcceptVisitor(renderer);
            boxHeight = sample.get_LeftLimit();
            sampleExtent = sample.get_Left();
            int orientation = tickLabels.Orientation;
            isAutoRotation = orientation == int.MinValue;
            if (isAutoRotation)
            {
                orientation = 0;
            }
            SetRotation(orientation, vertical, farSide);
        }

        /// <summary>
        /// Angled means nonzero and within −90..90, slanted excludes ±90, and stacked is the value
        /// 255. Example: 45 degrees and a sample extent of 60 on a horizontal axis give splitOffset
        /// ceil(21.2) = 22, rotationSpan 84 and rotationOffset 24.
        /// </summary>
        internal void SetRotation(int angle, bool vertical, bool farSide)
        {
            rotation = angle;
            isAngled = (rotation != 0 && rotation >= -90 && rotation <= 90);
            isSlanted = (isAngled && rotation != -90 && rotation != 90);
            isStacked = (rotation == 255);
            if (isSlanted)
            {
                double radians = Math.Abs(rotation) * 3.1415926535897931 / 180.0;
                double sine = Math.Sin(radians);
                double cosine = Math.Cos(radians);
                double tangent = Math.Tan(radians);
                rotationOffset = Math.Abs(sampleExtent * 40.0 / 100.0);
                if (vertical)
                {
                    // On a vertical axis the split is the other way round when the label side and
                    // the sign of the rotation differ. The offset uses the cosine and the span the
                    // tangent: 45 degrees with extent 60 gives a span of 60.
                    bool negative = rotation < 0;
                    splitReversed = (farSide != negative);
                    splitOffset = (int)Math.Ceiling(Math.Abs(sampleExtent * cosine * 50.0 / 100.0));
                    rotationSpan = (int)Math.Abs(sampleExtent * tangent);
                    return;
                }
                bool positive = rotation > 0;
                splitReversed = (farSide != positive);
                splitOffset = (int)Math.Ceiling(Math.Abs(sampleExtent * sine * 50.0 / 100.0));
                rotationSpan = (int)Math.Abs(sampleExtent / sine);
            }
        }
    }

    /// <summary>
    /// Turns axis settings and chart data into tick values, and those values into fractions of the
    /// axis length. It also fills the owner's label rows and tick and gridline spans through the
    /// passes of PaintScale.
    /// </summary>
    internal abstract class AxisScale
    {
        private readonly AxisLayout owner;
        private AxisAdapter.AxisScale source;
        private Option kind;
        /// <summary>
        /// Written by CrossingPosition and read by CrossingValue and PublishScale. Interval scales
        /// store a 1-based position, and numeric scales store a value in scale units.
        /// </summary>
        private double crossingValue;
        /// <summary>
        /// Targets that AddTick writes to, chosen by PrepareTicks. A target is null when its kind
        /// is hidden.
        /// </summary>
        private Span.SpanList ticks;
        private Span.SpanList gridlineSegments;
        /// <summary>
        /// Tick length on each side of the origin, in pixels. At most two of the four are nonzero,
        /// along the axis's cross direction.
        /// </summary>
        private int tickBefore;
        private int tickAbove;
        private int tickAfter;
        private int tickBelow;
        /// <summary>
        /// The last span added to each list. AddTick skips a span equal to it, and PrepareTicks
        /// resets these to int.MinValue so the first span is always added.
        /// </summary>
        private int lastGridX1;
        private int lastGridY1;
        private int lastGridX2;
        private int lastGridY2;
        private int lastTickX1;
        private int lastTickY1;
        private int lastTickX2;
        private int lastTickY2;

        protected abstract int TickSlots();

        /// <summary>
        /// With Toggle.Off it resets spacing or density and returns true. With Toggle.On it returns
        /// false after changing something that needs the labels measured again, and true when they
        /// fit.
        /// </summary>
        internal abstract bool AdjustLayout(ChartUpdateContext context, Toggle pass);

        internal abstract double CrossingPosition();

        internal abstract double MinorValueAt(int index);

        internal abstract double LabelPosition(double value);

        internal abstract double TickPosition(double value);

        internal abstract double ValuePosition(double value);

        internal abstract double MajorValueAt(int index);

        protected abstract void GetLabelValue(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format);

        protected abstract void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group);

        protected abstract void PublishScale();

        internal AxisScale(AxisLayout layout)
        {
            owner = layout;
        }

        internal Option ScaleKind()
        {
            return kind;
        }

        /// <summary>
        /// With atMinimum true the result is 0, which is the first slot of an interval scale.
        /// </summary>
        internal virtual double CrossingValue(bool atMinimum)
        {
            if (!atMinimum)
            {
                return crossingValue;
            }
            return 0.0;
        }

        internal virtual int ClampCount(int count)
        {
            return count;
        }

        internal virtual void ClampRange(ref double low, ref double high)
        {
        }

        internal virtual bool IsPlottable(double value)
        {
            return true;
        }

        internal virtual bool IsWithinBounds(double value, bool checkLow, bool checkHigh)
        {
            return true;
        }

        internal void SetScaleSource(AxisAdapter.AxisScale scaleSource, Option scaleKind)
        {
            source = scaleSource;
            kind = scaleKind;
        }

        /// <summary>
        /// Warn loads the scale from the axis group, Error measures label text into the grid rows,
        /// and Info positions ticks, gridlines and labels and then publishes the scale back to the
        /// axis.
        /// </summary>
        internal void PaintScale(ChartUpdateContext context, Severity pass)
        {
            LabelCell.LabelRow.LabelGrid grid;
            switch (pass)
            {
                case Severity.Info:
                    {
                        grid = AxisLayoutOwner().CellGrid();
                        bool vertical = IsTickAligned();
                        bool showLabels = AxisLayoutOwner().ShowsTickLabels();
                        bool showTicks = AxisLayoutOwner().ShowsMajorTicks();
                        bool showGridlines = AxisLayoutOwner().HasMajorGridlines();
                        // PrepareTicks runs even when nothing is shown, so that lists of hidden
                        // kinds are cleared and no stale spans are drawn.
                        int majorCount = MajorTickCount();
                        int interval = TickInterval();
                        PrepareTicks(context, majorCount, true);
                        if (showLabels || showTicks || showGridlines)
                        {
                            bool farSide = AxisLayoutOwner().LabelsOnFarSide();
                            // With labels, every grid row is visited. Without them, one pass still
                            // adds the ticks and gridlines. Ticks are added only in row 0, so they
                            // are not duplicated.
                            for (int rowCount = (showLabels ? grid.Count() : 1), rowIndex = 0; rowIndex < rowCount; rowIndex++)
                            {
                                bool addTicks = (rowIndex == 0 && (showTicks || showGridlines));
                                int tickIndex = 0;
                                int labelIndex = 0;
                                LabelCell.LabelRow row;
                                int labelCount, labelStep, rowOffset;
                                if (showLabels)
                                {
                                    row = grid.RowAt(rowIndex);
                                    labelCount = LabelCount(rowIndex);
                                    labelStep = LabelStep(rowIndex);
                                    rowOffset = row.Offset();
                                }
                                else
                                {
                                    row = null;
                                    labelCount = 0;
                                    labelStep = 1;
                                    rowOffset = 0;
                                }
                                for (int slot = 0; slot < majorCount; slot++)
                                {
                                    double value = MajorValueAt(slot);
                                    // Ticks go on every interval-th slot. Example: interval 2 and
                                    // 7 slots give ticks on slots 0, 2, 4 and 6.
                                    if (addTicks && tickIndex * interval == slot)
                                    {
                                        double tick = TickPosition(value);
                                        AddTick(tick);
                                        tickIndex++;
                                    }
                                    // Labels go on every labelStep-th slot until the row's cells
                                    // are used up. This needs LabelCount and LabelStep to match
                                    // the Error pass that sized the row.
                                    if (showLabels && labelIndex < labelCount && labelIndex * labelStep == slot)
                                    {
                                        int anchorX, anchorY;
                                        double position = LabelPosition(value);
                                        AxisLayoutOwner().GetLabelAnchor(position, out anchorX, out anchorY);
                                        LabelCell cell = row.CellAt(labelIndex);
                                        int left, top;
                                        int cellWidth = cell.Width();
                                        int cellHeight = cell.Height();
                                        int before, after;
                                        // On a vertical axis, far-side cells start rowOffset right
                                        // of the anchor, and near-side cells end rowOffset left of
                                        // it. Example: anchor 100, width 40, offset 8 gives a left
                                        // edge of 52. The height is split around the anchor.
                                        // Horizontal axes do the same vertically.
                                        if (vertical)
                                        {
                                            if (farSide)
                                            {
                                                left = anchorX + rowOffset;
                                            }
                                            else
                                            {
                                                left = anchorX - (cellWidth + rowOffset);
                                            }
                                            LabelStyle().SplitLabelSpan(cellHeight, out before, out after);
                                            top = anchorY - before;
                                        }
                                        else
                                        {
                                            if (farSide)
                                            {
                                                top = anchorY - (cellHeight + rowOffset);
                                            }
                                            else
                                            {
                                                top = anchorY + rowOffset;
                                            }
                                            LabelStyle().SplitLabelSpan(cellWidth, out before, out after);
                                            left = anchorX - before;
                                        }
                                        cell.SetLeft(left);
                                        cell.SetTop(top);
                                        labelIndex++;
                                    }
                                }
                            }
                        }
                        bool showMinorTicks = AxisLayoutOwner().ShowsMinorTicks();
                        bool showMinorGridlines = AxisLayoutOwner().HasMinorGridlines();
                        // Minor ticks are placed on every interval-th minor slot, the same
                        // interval as the major ticks.
                        int minorCount = MinorTickCount();
                        PrepareTicks(context, minorCount, false);
                        if (showMinorTicks || showMinorGridlines)
                        {
                            int minorIndex = 0;
                            for (int slot = 0; slot < minorCount; slot++)
                            {
                                if (minorIndex * interval == slot)
                                {
                                    double minorValue = MinorValueAt(slot);
                                    double tick = TickPosition(minorValue);
                                    AddTick(tick);
                                    minorIndex++;
                                }
                            }
                        }
                        // Publishing reads the crossing value, so CrossingPosition must have been
                        // called in this update before this point.
                        PublishScale();
                        break;
                    }
                case Severity.Warn:
                    LoadScale(AxisStyle(), AxisTextStyle());
                    break;
                case Severity.Error:
                    grid = AxisLayoutOwner().CellGrid();
                    if (AxisLayoutOwner().ShowsTickLabels())
                    {
                        // The row gap equals the font size in points, converted to pixels by the
                        // view metrics.
                        Workbook2 workbook = ChartGroupOwner().GetWorkbookSettings();
                        RenderContext renderer = context.GetRenderer();
                        ViewMetrics metrics = context.GetRenderOptions();
                        SpreadsheetGear.IFont font = LabelStyle().LabelFont();
                        double fontSize = LabelStyle().LabelFontSize();
                        bool vertical = IsTickAligned();
                        double gapPoints = 100.0 * fontSize / 100.0;
                        int gap = metrics.GetIndentFromPosition(gapPoints);
                        int rotation = LabelStyle().Rotation();
                        int rowCount = LabelRowCount();
                        int offset = 0;
                        // Rows are stacked outward: each row's start is the sum of the earlier
                        // rows' extents.
                        grid.ResizeGrid(rowCount);
                        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                        {
                            LabelCell.LabelRow row = grid.RowAt(rowIndex);
                            int labelCount = LabelCount(rowIndex);
                            int labelStep = LabelStep(rowIndex);
                            TitleFlags flags;
                            double width, height;
                            // The label box depends on the row and on the current rotation, so it
                            // is computed once per row and shared by the row's cells.
                            GetLabelLayout(renderer, rowIndex, out flags, out width, out height);
                            row.ResizeRow(labelCount);
                            int maxWidth = 0;
                            int maxHeight = 0;
                            for (int labelIndex = 0; labelIndex < labelCount; labelIndex++)
                            {
                                int valueIndex = labelIndex * labelStep;
                                LabelCell cell = row.CellAt(labelIndex);
                                FormulaNodes.ResultSink value;
                                NumberFormat2 format;
                                // Row r, label i shows the value at slot i × step, so thinned
                                // labels skip values instead of compressing them.
                                GetLabelValue(rowIndex, valueIndex, out value, out format);
                                format.FormatValue(workbook, value, ref cell.textFormat, 10, true);
                                CharBuffer buffer = cell.textFormat.GetText();
                                string text = buffer.ToString();
                                cell.ApplyFontLayout(renderer, font, text, rotation, width, height, flags);
                                if (cell.textFormat.HasColor())
                                {
                                    cell.set_FillColor(cell.textFormat.GetColor());
                                }
                                int cellWidth = cell.Width();
                                int cellHeight = cell.Height();
                                maxWidth = Math.Max(cellWidth, maxWidth);
                                maxHeight = Math.Max(cellHeight, maxHeight);
                            }
                            // The row extent across the axis is the gap plus the widest cell on a
                            // vertical axis, or the tallest cell on a horizontal one.
                            int extent = gap;
                            if (vertical)
                            {
                                extent += maxWidth;
                            }
                            else
                            {
                                extent += maxHeight;
                            }
                            row.SetCellMetrics(offset, extent, gap, maxWidth, maxHeight);
                            offset += extent;
                        }
                        break;
                    }
                    // With labels hidden the grid is emptied, so later padding and adjustment
                    // steps see no rows.
                    grid.Clear();
                    break;
            }
        }

        protected AxisHolder ChartRoot()
        {
            return AxisLayoutOwner().Holder();
        }

        protected AxisLayout AxisLayoutOwner()
        {
            return owner;
        }

        protected AxisAdapter OwnerAxis()
        {
            return AxisLayoutOwner().Axis();
        }

        protected AxisAdapter.AxisScale AxisSettings()
        {
            return source;
        }

        protected ChartAdapter ChartGroupOwner()
        {
            return Builder().GetSeriesData();
        }

        protected ChartAdapter.ChartLayout.SeriesGroupInfo AxisStyle()
        {
            return AxisSettings().GetGroupInfo();
        }

        protected ChartLayout.AxisGroup2 AxisTextStyle()
        {
            return AxisSettings().GetAxisGroup(true);
        }

        /// <summary>
        /// Returns the owner's far-side label flag. IntervalScale passes it as the farSide argument
        /// of SetRotation.
        /// </summary>
        protected bool ShowGridlines()
        {
            return AxisLayoutOwner().LabelsOnFarSide();
        }

        protected bool IsTickAligned()
        {
            return AxisLayoutOwner().IsVertical();
        }

        protected virtual int LabelRowCount()
        {
            return 1;
        }

        protected virtual int MajorTickCount()
        {
            return TickSlots();
        }

        protected virtual int MinorTickCount()
        {
            return 0;
        }

        protected ChartBuilder Builder()
        {
            return AxisLayoutOwner().Builder();
        }

        protected AxisLabelStyle LabelStyle()
        {
            return AxisLayoutOwner().LabelStyle();
        }

        protected virtual int TickInterval()
        {
            return 1;
        }

        protected AxisAdapter.TickLabelFormat TickLabels()
        {
            return AxisLayoutOwner().TickLabels();
        }

        protected virtual void GetLabelLayout(RenderContext renderer, int row, out TitleFlags flags, out double width, out double height)
        {
            flags = TitleFlags.AlignCenter | TitleFlags.AlignTop;
            height = 0.0;
            width = 0.0;
        }

        protected virtual int LabelCount(int row)
        {
            return MajorTickCount();
        }

        protected virtual int LabelStep(int row)
        {
            return 1;
        }

        /// <summary>
        /// Adds the tick span and the gridline span for one fraction, each only when its list is
        /// active and it differs from the previous span, so ticks that round to the same pixels are
        /// stored once.
        /// </summary>
        private void AddTick(double position)
        {
            if (ticks != null)
            {
                int x, y;
                AxisLayoutOwner().GetTickOrigin(position, out x, out y);
                int x1 = x - tickBefore;
                int y1 = y - tickAbove;
                int x2 = x + tickAfter;
                int y2 = y + tickBelow;
                if (lastTickX1 != x1 || lastTickY1 != y1 || lastTickX2 != x2 || lastTickY2 != y2)
                {
                    ticks.Add(x1, y1, x2, y2);
                    lastTickX1 = x1;
                    lastTickY1 = y1;
                    lastTickX2 = x2;
                    lastTickY2 = y2;
                }
            }
            if (gridlineSegments != null)
            {
                int gridX1, gridY1, gridX2, gridY2;
                AxisLayoutOwner().GetGridlineSegment(position, out gridX1, out gridY1, out gridX2, out gridY2);
                if (lastGridX1 != gridX1 || lastGridY1 != gridY1 || lastGridX2 != gridX2 || lastGridY2 != gridY2)
                {
                    gridlineSegments.Add(gridX1, gridY1, gridX2, gridY2);
                    lastGridX1 = gridX1; lastGridY1 = gridY1; lastGridX2 = gridX2; lastGridY2 = gridY2;
                }
            }
        }

        /// <summary>
        /// Chooses the lists for this pass, empties those whose kind is hidden, and works out the
        /// tick length: 30% of the font size for major ticks and 20% for minor ones, in points.
        /// Example: a 10 point font gives major ticks of 3 points, converted to pixels.
        /// </summary>
        private void PrepareTicks(ChartUpdateContext context, int count, bool major)
        {
            GridlineSet set = AxisLayoutOwner().Gridlines();
            ticks = null;
            gridlineSegments = null;
            tickBelow = 0; tickBefore = 0; tickAfter = 0; tickAbove = 0;
            lastGridX1 = (lastGridY1 = (lastGridX2 = (lastGridY2 = (lastTickX1 = (lastTickY1 = (lastTickX2 = (lastTickY2 = int.MinValue)))))));
            SpreadsheetGear.Charts.TickMark tickMark;
            double lengthPercent;
            if (major)
            {
                if (AxisLayoutOwner().ShowsMajorTicks())
                {
                    ticks = set.MajorTicks();
                    ticks.ClearAndSetCapacity(count);
                }
                else
                {
                    set.MajorTicks().Clear();
                }
                if (AxisLayoutOwner().HasMajorGridlines())
                {
                    gridlineSegments = set.MajorGridlines();
                    gridlineSegments.ClearAndSetCapacity(count);
                }
                else
                {
                    set.MajorGridlines().Clear();
                }
                tickMark = AxisLayoutOwner().MajorTickMark();
                lengthPercent = 30.0;
            }
            else
            {
                if (AxisLayoutOwner().ShowsMinorTicks())
                {
                    ticks = set.MinorTicks();
                    ticks.ClearAndSetCapacity(count);
                }
                else
                {
                    set.MinorTicks().Clear();
                }
                if (AxisLayoutOwner().HasMinorGridlines())
                {
                    gridlineSegments = set.MinorGridlines();
                    gridlineSegments.ClearAndSetCapacity(count);
                }
                else
                {
                    set.MinorGridlines().Clear();
                }
                tickMark = AxisLayoutOwner().MinorTickMark();
                lengthPercent = 20.0;
            }
            double fontSize = LabelStyle().LabelFontSize();
            double length = lengthPercent * fontSize / 100.0;
            int pixels = context.GetRenderOptions().GetIndentFromPosition(length);
            // Cross and other marks count as both inside and outside. Crossing at maximum swaps
            // the two sides because the axis line sits on the other plot edge.
            bool drawsInside = tickMark != SpreadsheetGear.Charts.TickMark.Outside;
            bool drawsOutside = tickMark != SpreadsheetGear.Charts.TickMark.Inside;
            if (AxisLayoutOwner().CrossesAtMaximum())
            {
                bool swap = drawsInside; drawsInside = drawsOutside; drawsOutside = swap;
            }
            // On a vertical axis inside means to the right and outside to the left. On a
            // horizontal axis inside means up and outside down.
            if (IsTickAligned())
            {
                if (drawsInside)
                {
                    tickAfter = pixels;
                }
                if (drawsOutside)
                {
                    tickBefore = pixels;
                }
            }
            else
            {
                if (drawsInside)
                {
                    tickAbove = pixels;
                }
                if (drawsOutside)
                {
                    tickBelow = pixels;
                }
            }
        }

        /// <summary>
        /// Scales whose positions are evenly spaced slots: a value v maps to v divided by the
        /// number of intervals, which is the slot count less one.
        /// </summary>
        internal abstract class IntervalScale : AxisScale
        {
            private int tickMarkSpacing;
            private int labelSpacing;
            private bool autoLabelSpacing;
            private bool betweenCategories;

            protected abstract int BaseTickCount();

            internal IntervalScale(AxisLayout layout) : base(layout)
            {
            }

            /// <summary>
            /// Between categories there is one more slot than categories, and there are never fewer
            /// than 2 slots. Example: 4 categories between give 5 slots and 4 intervals, so
            /// category 0's label sits at 0.5/4 = 0.125.
            /// </summary>
            protected override int TickSlots()
            {
                int count = BaseTickCount();
                if (betweenCategories)
                {
                    count++;
                }
                return Math.Max(count, 2);
            }

            protected virtual void AdjustTickSpacing(int fit)
            {
            }

            /// <summary>
            /// Adjusts only when labels can auto-rotate on a horizontal axis or label spacing is
            /// automatic, and only when row 0 has at least two labels.
            /// </summary>
            internal override bool AdjustLayout(ChartUpdateContext context, Toggle pass)
            {
                switch (pass)
                {
                    case Toggle.On:
                        if (CanRotateLabels() || IsAutoLabelSpacing())
                        {
                            if (AxisLayoutOwner().CellGrid().HasRows())
                            {
                                LabelCell.LabelRow row = AxisLayoutOwner().CellGrid().FirstRow();
                                int count = row.Count();
                                if (count > 1)
                                {
                                    int labelSize, available;
                                    if (IsTickAligned())
                                    {
                                        available = AxisLayoutOwner().AxisHeight();
                                        if (LabelStyle().IsReversedRotation())
                                        {
                                            labelSize = LabelStyle().RotationSpan();
                                        }
                                        else
                                        {
                                            labelSize = row.MaxHeight();
                                        }
                                    }
                                    else
                                    {
                                        available = AxisLayoutOwner().AxisWidth();
                                        if (LabelStyle().IsReversedRotation())
                                        {
                                            labelSize = LabelStyle().RotationSpan();
                                        }
                                        else
                                        {
                                            labelSize = row.MaxWidth();
                                        }
                                    }
                                    // Crowded means the row's label size times the count exceeds
                                    // the axis length. available > 0 here, so a label size of 0
                                    // never counts as crowded and the division below never divides
                                    // by 0.
                                    if (available > 0 && labelSize * count > available)
                                    {
                                        // Rotation steps by 45 degrees while below 90, so 0 goes
                                        // to 45 and then to 90. Each step returns false to force a
                                        // new measurement.
                                        if (CanRotateLabels())
                                        {
                                            int angle = LabelStyle().Rotation();
                                            if (angle < 90)
                                            {
                                                angle += 45;
                                                LabelStyle().SetRotation(angle, IsTickAligned(), ShowGridlines());
                                                return false;
                                            }
                                        }
                                        // If still crowded, auto spacing resets rotation to 0 and
                                        // thins the labels. Example: 20 labels 30 high on a 300
                                        // pixel vertical axis give 600 > 300 and a fit of 10.
                                        if (IsAutoLabelSpacing())
                                        {
                                            if (CanRotateLabels())
                                            {
                                                LabelStyle().SetRotation(0, IsTickAligned(), ShowGridlines());
                                            }
                                            int fit = available / labelSize;
                                            AdjustTickSpacing(fit);
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case Toggle.Off:
                        // Passing 100 lets the subclass settle its spacing before the first
                        // measurement.
                        AdjustTickSpacing(100);
                        break;
                }
                return true;
            }

            /// <summary>
            /// Only row 0 gets a bounded box. On a horizontal axis each label gets the axis width
            /// divided by the label count (integer division) and half the plot height. Example: 600
            /// and 12 labels give 50.
            /// </summary>
            protected override void GetLabelLayout(RenderContext renderer, int row, out TitleFlags flags, out double width, out double height)
            {
                flags = (TitleFlags.AlignCenter | TitleFlags.AlignMiddle);
                height = 0.0;
                width = 0.0;
                if (row != 0)
                {
                    return;
                }
                AxisLayoutOwner().CellGrid().FirstRow();
                int count = LabelCount(row);
                if (count <= 0)
                {
                    return;
                }
                bool vertical;
                if (vertical = IsTickAligned())
                {
                    width = AxisLayoutOwner().PlotWidth() / 2;
                    height = AxisLayoutOwner().AxisHeight() / count;
                }
                else
                {
                    width = AxisLayoutOwner().AxisWidth() / count;
                    height = AxisLayoutOwner().PlotHeight() / 2;
                }
                if (LabelStyle().IsTextRotated())
                {
                    int angle = LabelStyle().Rotation();
                    // Slanted labels measure against the host's height or width, scaled by the
                    // renderer and reduced by the rotation offset, with no height bound. Labels at
                    // ±90 degrees keep the slot box converted by the renderer.
                    if (LabelStyle().IsReversedRotation())
                    {
                        if (vertical)
                        {
                            height = AxisLayoutOwner().HostHeight();
                        }
                        else
                        {
                            width = AxisLayoutOwner().HostWidth();
                        }
                        width = renderer.ScaleValue(angle, width, height);
                        width -= LabelStyle().RotationOffset();
                        height = 0.0;
                    }
                    else
                    {
                        if (vertical)
                        {
                            flags |= (TitleFlags.AlignRight | TitleFlags.AlignBottom);
                        }
                        else
                        {
                            flags |= TitleFlags.WordWrap;
                        }
                        renderer.ConvertPoint(angle, ref width, ref height);
                    }
                }
                else if (LabelStyle().IsVerticalText())
                {
                    flags = TitleFlags.AlignCenter;
                    if (vertical)
                    {
                        flags |= TitleFlags.AlignTop;
                    }
                }
                else if (vertical)
                {
                    flags |= TitleFlags.WordWrap;
                }
                else
                {
                    flags |= TitleFlags.AlignBottom;
                }
                // A zero label count or a narrow axis can give 0, and the width is kept at least
                // 1.
                width = Math.Max(width, 1.0);
            }

            /// <summary>
            /// The result is a 0-based slot. Custom values are clamped to 1..intervals + 1 first.
            /// Example: 4 intervals crossing at 3 give 2, crossing at 10 gives 4, and maximum gives
            /// 4.
            /// </summary>
            internal override double CrossingPosition()
            {
                switch (source.GetCrosses())
                {
                    case SpreadsheetGear.Charts.AxisCrosses.Custom:
                        crossingValue = source.GetCrossesAt();
                        crossingValue = Math.Max(crossingValue, 1.0);
                        crossingValue = Math.Min(crossingValue, Intervals() + 1);
                        break;
                    case SpreadsheetGear.Charts.AxisCrosses.Maximum:
                        crossingValue = Intervals() + 1;
                        break;
                    case SpreadsheetGear.Charts.AxisCrosses.Automatic:
                    case SpreadsheetGear.Charts.AxisCrosses.Minimum:
                    default:
                        crossingValue = 1.0;
                        break;
                }
                return crossingValue - 1.0;
            }

            internal override double LabelPosition(double value)
            {
                // Between categories, labels sit half a slot after their tick.
                if (betweenCategories)
                {
                    value += 0.5;
                }
                return value / Intervals();
            }

            internal override double TickPosition(double value)
            {
                return value / Intervals();
            }

            internal override double ValuePosition(double value)
            {
                return LabelPosition(value);
            }

            /// <summary>
            /// Between categories is switched on here. ValueScale and DateScale may then switch it
            /// off from the source settings.
            /// </summary>
            protected override void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group)
            {
                tickMarkSpacing = source.GetTickMarkSpacing();
                autoLabelSpacing = source.IsTickLabelSpacingAuto();
                labelSpacing = (autoLabelSpacing ? 1 : source.GetTickLabelSpacing());
                betweenCategories = true;
            }

            private int Intervals()
            {
                return TickSlots() - 1;
            }

            private bool IsAutoLabelSpacing()
            {
                return autoLabelSpacing;
            }

            /// <summary>
            /// Only horizontal axes with automatic orientation rotate their labels.
            /// </summary>
            private bool CanRotateLabels()
            {
                return LabelStyle().IsRotated() && !IsTickAligned();
            }

            /// <summary>
            /// Scale for a series axis. It has three slots, because LoadScale leaves between
            /// categories on, labelled 1, 2 and 3 in the axis number format.
            /// </summary>
            internal class SeriesScale : AxisScale.IntervalScale
            {
                private NumberFormat2 numberFormat;

                internal SeriesScale(AxisLayout layout) : base(layout)
                {
                }

                protected override int BaseTickCount()
                {
                    return 2;
                }

                /// <summary>
                /// Series labels are never rotated or thinned, so the measuring loop in
                /// LayoutLabelItem ends after its first remeasure.
                /// </summary>
                internal override bool AdjustLayout(ChartUpdateContext context, Toggle pass)
                {
                    return true;
                }

                internal override double MinorValueAt(int index)
                {
                    return 0.0;
                }

                internal override double MajorValueAt(int index)
                {
                    return index;
                }

                protected override void GetLabelValue(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format)
                {
                    value = new FormulaNodes.ResultSink(false);
                    value.SetNumber(index + 1);
                    format = numberFormat;
                }

                protected override void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group)
                {
                    base.LoadScale(groupInfo, group);
                    numberFormat = TickLabels().GetNumberFormat();
                }

                protected override void PublishScale()
                {
                }
            }

            /// <summary>
            /// Category axis scale: one slot per category, labels resolved by LabelPlacement, and
            /// optional extra label rows.
            /// </summary>
            internal class ValueScale : AxisScale.IntervalScale
            {
                private readonly LabelPlacement labelPlacement;
                private int labelRows;
                private int categoryCount;

                internal ValueScale(AxisLayout layout) : base(layout)
                {
                    labelPlacement = new LabelPlacement();
                }

                protected override int BaseTickCount()
                {
                    return categoryCount;
                }

                protected override int LabelRowCount()
                {
                    return labelRows;
                }

                /// <summary>
                /// Minor ticks fall on every half slot: 4 intervals give 9 minor slots at 0, 0.5,
                /// …, 4.
                /// </summary>
                protected override int MinorTickCount()
                {
                    return Intervals() * 2 + 1;
                }

                protected override int TickInterval()
                {
                    return tickMarkSpacing;
                }

                /// <summary>
                /// Raises labelSpacing until the row 0 labels fit. Example: 20 data slots and a fit
                /// of 6 go from spacing 1 to 3 (7 labels), then to 4 (5 labels), and stop. It never
                /// lowers the spacing.
                /// </summary>
                protected override void AdjustTickSpacing(int fit)
                {
                    fit = Math.Max(fit, 1);
                    while (LabelCount(0) > fit)
                    {
                        int spacing = DataSlots() / fit;
                        if (labelSpacing >= spacing)
                        {
                            labelSpacing++;
                        }
                        else
                        {
                            labelSpacing = spacing;
                        }
                    }
                }

                internal override int ClampCount(int count)
                {
                    return Math.Min(count, categoryCount);
                }

                protected override int LabelCount(int row)
                {
                    // For row 0 with a spacing above 1, this is the slot count divided by the
                    // spacing and rounded up. Example: 20 slots with spacing 3 give 7. Other rows
                    // label every slot.
                    int count = DataSlots();
                    if (row == 0 && labelSpacing > 1)
                    {
                        int labels = count / labelSpacing;
                        if ((labels - 1) * labelSpacing + labelSpacing < count)
                        {
                            labels++;
                        }
                        count = labels;
                    }
                    return count;
                }

                protected override int LabelStep(int row)
                {
                    if (row == 0)
                    {
                        return labelSpacing;
                    }
                    return 1;
                }

                /// <summary>
                /// Integer division makes odd indexes land half-way: index 3 gives 1 + 0.5 = 1.5.
                /// </summary>
                internal override double MinorValueAt(int index)
                {
                    return index / 2 + index % 2 * 0.5;
                }

                internal override double MajorValueAt(int index)
                {
                    return index;
                }

                protected override void GetLabelValue(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format)
                {
                    labelPlacement.ResolveLabel(level, index, out value, out format);
                }

                /// <summary>
                /// Multi-level labels force tick and label spacing to 1. Between categories comes
                /// from the source only when the group allows it and has no category binding.
                /// </summary>
                protected override void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group)
                {
                    base.LoadScale(groupInfo, group);
                    labelPlacement.ConfigureLabels(OwnerAxis());
                    labelRows = 1;
                    if (labelPlacement.IsLabelBackground())
                    {
                        tickMarkSpacing = (labelSpacing = 1);
                    }
                    if (groupInfo.SupportsBetweenCategories() && group.HasNoCategoryBinding())
                    {
                        betweenCategories = source.IsBetweenCategories();
                    }
                    categoryCount = group.GetRoundedMaxValue();
                }

                /// <summary>
                /// Writes back the label spacing, the current rotation and the 1-based crossing
                /// value. It requires the source to be a CategoryAxisScale.
                /// </summary>
                protected override void PublishScale()
                {
                    ((AxisAdapter.AxisScale.CategoryScaleBase.CategoryAxisScale)source).ApplyCategoryScale(labelSpacing, LabelStyle().Rotation(), crossingValue);
                }

                /// <summary>
                /// The slots that hold data: the tick slots less the extra slot added between
                /// categories.
                /// </summary>
                private int DataSlots()
                {
                    int count = TickSlots();
                    if (betweenCategories)
                    {
                        count--;
                    }
                    return count;
                }
            }

            /// <summary>
            /// Date axis scale. Ticks are dates built by the group's DateAxisScaler for a time unit
            /// and step, and positions come from each date's index.
            /// </summary>
            internal class DateScale : AxisScale.IntervalScale
            {
                private readonly System.Collections.Generic.List<FormulaNodes.ResultSink> tickValues;
                private DateAxisScaler dateScaler;
                private NumberFormat2 numberFormat;
                private SpreadsheetGear.Charts.TimeUnit unit;
                private SpreadsheetGear.Charts.TimeUnit majorUnitScale;
                private int step;
                private int majorUnit;
                private bool autoMajorUnit;

                internal DateScale(AxisLayout layout) : base(layout)
                {
                    tickValues = new System.Collections.Generic.List<FormulaNodes.ResultSink>();
                }

                protected override int BaseTickCount()
                {
                    return dateScaler.BucketCount();
                }

                protected override int MajorTickCount()
                {
                    return tickValues.Count;
                }

                /// <summary>
                /// Rebuilds the ticks until at least one exists and, with an automatic major unit,
                /// until they fit. Days step 1, 2, 7, 14, 21 and then move to the next TimeUnit at
                /// step 1. Months step up to 11, and years grow by one. A fixed major unit uses
                /// that unit and step directly.
                /// </summary>
                protected override void AdjustTickSpacing(int fit)
                {
                    fit = Math.Max(fit, 1);
                    while (MajorTickCount() == 0 || (autoMajorUnit && MajorTickCount() > fit))
                    {
                        if (autoMajorUnit)
                        {
                            if (MajorTickCount() > fit)
                            {
                                switch (unit)
                                {
                                    case SpreadsheetGear.Charts.TimeUnit.Days:
                                        if (step == 1)
                                        {
                                            step++;
                                        }
                                        else if (step == 2)
                                        {
                                            step = 7;
                                        }
                                        else if (step == 7 || step == 14)
                                        {
                                            step += 7;
                                        }
                                        else
                                        {
                                            step = 1;
                                            unit++;
                                        }
                                        break;
                                    case SpreadsheetGear.Charts.TimeUnit.Months:
                                        if (step < 11)
                                        {
                                            step++;
                                        }
                                        else
                                        {
                                            step = 1;
                                            unit++;
                                        }
                                        break;
                                    case SpreadsheetGear.Charts.TimeUnit.Years:
                                        step++;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            step = majorUnit;
                            unit = majorUnitScale;
                        }
                        dateScaler.BuildTicks(tickValues, unit, step);
                    }
                }

                internal override bool AdjustLayout(ChartUpdateContext context, Toggle pass)
                {
                    // The Off pass starts from the scaler's base unit with step 1 and no ticks, so
                    // the base pass (fit 100) builds the first ticks from there.
                    if (pass == Toggle.Off)
                    {
                        step = 1;
                        unit = BaseUnit();
                        tickValues.Clear();
                    }
                    return base.AdjustLayout(context, pass);
                }

                /// <summary>
                /// Maximum adds one slot to the index of the maximum date. The result is clamped to
                /// 0..intervals.
                /// </summary>
                internal override double CrossingPosition()
                {
                    SpreadsheetGear.Charts.AxisCrosses crosses = source.GetCrosses();
                    switch (crosses)
                    {
                        case SpreadsheetGear.Charts.AxisCrosses.Custom:
                            crossingValue = source.GetCrossesAt();
                            break;
                        case SpreadsheetGear.Charts.AxisCrosses.Maximum:
                            crossingValue = Maximum();
                            break;
                        case SpreadsheetGear.Charts.AxisCrosses.Automatic:
                        case SpreadsheetGear.Charts.AxisCrosses.Minimum:
                        default:
                            crossingValue = Minimum();
                            break;
                    }
                    double index = ToIndex(crossingValue);
                    if (crosses == SpreadsheetGear.Charts.AxisCrosses.Maximum)
                    {
                        index += 1.0;
                    }
                    index = Math.Max(index, 0.0);
                    index = Math.Min(index, Intervals());
                    return index;
                }

                internal override double MinorValueAt(int index)
                {
                    return 0.0;
                }

                internal override double MajorValueAt(int index)
                {
                    double value = tickValues[index].method_14();
                    return ToIndex(value);
                }

                protected override void GetLabelValue(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format)
                {
                    value = tickValues[index];
                    format = numberFormat;
                }

                /// <summary>
                /// Label spacing and tick spacing are 1, because thinning is done by coarser time
                /// units. Spacing counts as automatic only when the major unit is automatic.
                /// </summary>
                protected override void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group)
                {
                    base.LoadScale(groupInfo, group);
                    numberFormat = TickLabels().GetNumberFormat();
                    dateScaler = group.GetTrendlineFit();
                    autoMajorUnit = source.IsMajorUnitAuto();
                    majorUnit = (int)source.GetMajorUnit();
                    majorUnitScale = source.GetBaseUnit();
                    labelSpacing = (tickMarkSpacing = 1);
                    autoLabelSpacing = autoMajorUnit;
                    if (groupInfo.SupportsBetweenCategories() && group.HasNoCategoryBinding())
                    {
                        betweenCategories = source.IsBetweenCategories();
                    }
                }

                /// <summary>
                /// Writes back the date range, the chosen step and unit, the crossing value and the
                /// base unit. It requires the source to be a CategoryAxisScale.
                /// </summary>
                protected override void PublishScale()
                {
                    ((AxisAdapter.AxisScale.CategoryScaleBase.CategoryAxisScale)source).ApplyDateScale(Minimum(), Maximum(), step, crossingValue, unit, BaseUnit());
                }

                private SpreadsheetGear.Charts.TimeUnit BaseUnit()
                {
                    return dateScaler.BaseUnit();
                }

                private double Maximum()
                {
                    return dateScaler.Maximum();
                }

                private double Minimum()
                {
                    return dateScaler.Minimum();
                }

                private double ToIndex(double value)
                {
                    return dateScaler.ToIndex(value);
                }
            }
        }

        /// <summary>
        /// Scales driven by numbers. The minimum, maximum and units are kept in scale units, and
        /// values normalise linearly between the minimum and maximum. Major values are stored as
        /// ResultSink objects so they can be formatted as labels directly.
        /// </summary>
        internal abstract class NumericScale : AxisScale
        {
            private readonly System.Collections.Generic.List<FormulaNodes.ResultSink> majorValues;
            private readonly System.Collections.Generic.List<double> minorValues;
            private Tier tier;
            private NumberFormat2 numberFormat;
            private double dataMin;
            private double dataMax;
            private double fixedMin;
            private double fixedMax;
            private double fixedMajor;
            private double fixedMinor;
            private double minimum;
            private double maximum;
            private double majorUnit;
            private double minorUnit;
            private bool autoMin;
            private bool autoMax;
            private bool autoMajor;
            private bool autoMinor;
            /// <summary>
            /// Multiplier on the automatic major unit. AdjustLayout raises it while labels are
            /// crowded.
            /// </summary>
            private int density;
            /// <summary>
            /// Padding fraction from the group's bubble scale times 0.165 / 100. A bubble scale of
            /// 100 gives 0.00165.
            /// </summary>
            private double padding;

            protected abstract int MaxTickDensity();

            protected abstract int NextDensity(int current);

            protected abstract void ComputeScale();

            internal NumericScale(AxisLayout layout) : base(layout)
            {
                majorValues = new System.Collections.Generic.List<FormulaNodes.ResultSink>();
                minorValues = new System.Collections.Generic.List<double>();
            }

            protected override int MinorTickCount()
            {
                return minorValues.Count;
            }

            protected override int TickSlots()
            {
                return majorValues.Count;
            }

            /// <summary>
            /// Only an automatic major unit adapts, and only while the density is below the
            /// subclass maximum. Crowding raises the density, recomputes the scale and returns
            /// false.
            /// </summary>
            internal override bool AdjustLayout(ChartUpdateContext context, Toggle pass)
            {
                switch (pass)
                {
                    case Toggle.On:
                        if (autoMajor && AxisLayoutOwner().CellGrid().HasRows())
                        {
                            LabelCell.LabelRow row = AxisLayoutOwner().CellGrid().FirstRow();
                            int count = row.Count();
                            if (density < MaxTickDensity())
                            {
                                int labelSize, available;
                                int boxHeight = (int)LabelStyle().LabelBoxHeight();
                                if (IsTickAligned())
                                {
                                    available = AxisLayoutOwner().AxisHeight();
                                    int maxHeight = row.MaxHeight();
                                    if (LabelStyle().IsTextRotated())
                                    {
                                        if (LabelStyle().IsReversedRotation())
                                        {
                                            labelSize = LabelStyle().RotationSpan();
                                        }
                                        else
                                        {
                                            labelSize = Math.Max(maxHeight, boxHeight);
                                        }
                                    }
                                    else
                                    {
                                        // For an unrotated vertical, non-radar axis, one label
                                        // height is taken off the available length before
                                        // comparing.
                                        if (!AxisLayoutOwner().IsRadarGroup())
                                        {
                                            available -= maxHeight;
                                        }
                                        labelSize = maxHeight;
                                    }
                                }
                                else
                                {
                                    available = AxisLayoutOwner().AxisWidth();
                                    int maxWidth = row.MaxWidth();
                                    if (LabelStyle().IsTextRotated())
                                    {
                                        if (LabelStyle().IsReversedRotation())
                                        {
                                            labelSize = LabelStyle().RotationSpan();
                                        }
                                        else
                                        {
                                            available -= maxWidth;
                                            labelSize = maxWidth;
                                        }
                                    }
                                    else
                                    {
                                        labelSize = Math.Max(maxWidth, boxHeight);
                                    }
                                }
                                if (available > 0 && labelSize * count > available)
                                {
                                    density = NextDensity(density);
                                    ComputeScale();
                                    return false;
                                }
                            }
                        }
                        break;
                    case Toggle.Off:
                        density = 1;
                        ComputeScale();
                        break;
                }
                return true;
            }

            /// <summary>
            /// Automatic uses 0. The chosen value is clamped into minimum..maximum, so with a range
            /// of 10..50 automatic crosses at 10. Custom values go through ToScale first.
            /// </summary>
            internal override double CrossingPosition()
            {
                switch (source.GetCrosses())
                {
                    case SpreadsheetGear.Charts.AxisCrosses.Custom:
                        crossingValue = ToScale(source.GetCrossesAt());
                        break;
                    case SpreadsheetGear.Charts.AxisCrosses.Maximum:
                        crossingValue = maximum;
                        break;
                    case SpreadsheetGear.Charts.AxisCrosses.Minimum:
                        crossingValue = minimum;
                        break;
                    case SpreadsheetGear.Charts.AxisCrosses.Automatic:
                    default:
                        crossingValue = 0.0;
                        break;
                }
                if (crossingValue < minimum)
                {
                    crossingValue = minimum;
                }
                else if (crossingValue > maximum)
                {
                    crossingValue = maximum;
                }
                return crossingValue;
            }

            internal override double MinorValueAt(int index)
            {
                return minorValues[index];
            }

            internal override double LabelPosition(double value)
            {
                return Normalize(value);
            }

            internal override double TickPosition(double value)
            {
                return Normalize(value);
            }

            internal override double ValuePosition(double value)
            {
                return Normalize(value);
            }

            internal override double MajorValueAt(int index)
            {
                return majorValues[index].method_14();
            }

            internal override void ClampRange(ref double low, ref double high)
            {
                low = Math.Max(low, FromScale(minimum));
                high = Math.Min(high, FromScale(maximum));
            }

            internal override bool IsWithinBounds(double value, bool checkLow, bool checkHigh)
            {
                return IsInScale(value, checkLow, checkHigh);
            }

            protected override void GetLabelValue(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format)
            {
                value = majorValues[index];
                format = numberFormat;
            }

            /// <summary>
            /// For value axes the range comes from the group's category extremes, and for category
            /// axes from its value extremes, widened by a linked hidden axis's group when that
            /// group has data. Other axis types use 0..0.
            /// </summary>
            protected override void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group)
            {
                AxisScale linked = AxisLayoutOwner().LinkedScale();
                ChartLayout.AxisGroup2 linkedGroup = (linked != null) ? linked.AxisTextStyle() : null;
                SpreadsheetGear.Charts.AxisType axisType = source.GetAxisType();
                switch (axisType)
                {
                    case SpreadsheetGear.Charts.AxisType.Value:
                        dataMin = group.GetMinCategory();
                        dataMax = group.GetMaxCategory();
                        if (linkedGroup != null && linkedGroup.HasData())
                        {
                            dataMin = Math.Min(dataMin, linkedGroup.GetMinCategory());
                            dataMax = Math.Max(dataMax, linkedGroup.GetMaxCategory());
                        }
                        break;
                    case SpreadsheetGear.Charts.AxisType.Category:
                        dataMin = group.GetMinValue();
                        dataMax = group.GetMaxValue();
                        if (linkedGroup != null && linkedGroup.HasData())
                        {
                            dataMin = Math.Min(dataMin, linkedGroup.GetMinValue());
                            dataMax = Math.Max(dataMax, linkedGroup.GetMaxValue());
                        }
                        break;
                    default:
                        dataMax = 0.0;
                        dataMin = 0.0;
                        break;
                }
                numberFormat = TickLabels().GetNumberFormat();
                autoMin = source.IsMinimumAuto();
                autoMax = source.IsMaximumAuto();
                autoMajor = source.IsMajorUnitAuto();
                autoMinor = source.IsMinorUnitAuto();
                fixedMin = source.GetMinimum();
                fixedMax = source.GetMaximum();
                fixedMajor = source.GetMajorUnit();
                fixedMinor = source.GetMinorUnit();
                padding = group.GetBubbleScale() * 0.165 / 100.0;
                tier = groupInfo.GetTier();
            }

            protected virtual double ToScale(double value)
            {
                return value;
            }

            protected virtual double FromScale(double value)
            {
                return value;
            }

            /// <summary>
            /// Writes back the range, units and crossing value, each mapped through FromScale. It
            /// requires the source to be a NumericAxisScale.
            /// </summary>
            protected override void PublishScale()
            {
                ((AxisAdapter.AxisScale.NumericAxisScale)source).ApplyValueScale(FromScale(minimum), FromScale(maximum), FromScale(majorUnit), FromScale(minorUnit), FromScale(crossingValue));
            }

            private double Range()
            {
                return maximum - minimum;
            }

            private void AddMajorValue(double value)
            {
                FormulaNodes.ResultSink entry = new FormulaNodes.ResultSink(false);
                entry.SetNumber(value);
                majorValues.Add(entry);
            }

            private void AddMinorValue(double value)
            {
                minorValues.Add(value);
            }

            /// <summary>
            /// Adds values from the minimum by majorUnit while they stay within the maximum. It
            /// stops when a step does not increase the value, which happens when NextMajor returns
            /// its input on overflow.
            /// </summary>
            private void BuildMajorValues()
            {
                ClearMajorValues();
                double value = minimum;
                double next;
                for (; value <= maximum; value = next)
                {
                    AddMajorValue(value);
                    next = NextMajor(value);
                    if (!(next > value))
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// Any non-finite end, span or unit resets the whole scale to 0..1 with a major unit of
            /// 0.2, or 1 for LogScale, and a minor unit equal to the major one.
            /// </summary>
            private void ValidateScale(ref double low, ref double high, ref double major, ref double minor, bool logarithmic)
            {
                if (!MathHelper.IsFinite(low) || !MathHelper.IsFinite(high) || !MathHelper.IsFinite(high - low) || !MathHelper.IsFinite(major) || !MathHelper.IsFinite(minor))
                {
                    low = 0.0;
                    high = 1.0;
                    major = (logarithmic ? 1.0 : 0.2);
                    minor = major;
                }
            }

            private void ClearMajorValues()
            {
                majorValues.Clear();
            }

            private void ClearMinorValues()
            {
                minorValues.Clear();
            }

            /// <summary>
            /// The new value is rounded with RoundSignificant so that repeated adding does not
            /// drift. A non-finite result returns the input unchanged.
            /// </summary>
            private double NextMajor(double value)
            {
                double next = value + majorUnit;
                if (MathHelper.IsFinite(next))
                {
                    return MathHelper.RoundSignificant(next);
                }
                return value;
            }

            private double NextMinor(double value)
            {
                double next = value + minorUnit;
                if (MathHelper.IsFinite(next))
                {
                    return MathHelper.RoundSignificant(next);
                }
                return value;
            }

            private bool IsInScale(double value, bool checkLow, bool checkHigh)
            {
                value = MathHelper.RoundSignificant(value);
                if (checkLow && value < minimum)
                {
                    return false;
                }
                return !checkHigh || value <= maximum;
            }

            /// <summary>
            /// Example: a range of 0..90 maps 45 to 0.5. A zero range is ruled out by the
            /// degenerate-range step in ComputeScale.
            /// </summary>
            private double Normalize(double value)
            {
                return (value - minimum) / Range();
            }

            /// <summary>
            /// Linear numeric scale. Automatic ends are padded by tier and snapped to multiples of
            /// a 1-2-5 major unit.
            /// </summary>
            internal class LinearScale : AxisScale.NumericScale
            {
                internal LinearScale(AxisLayout layout) : base(layout)
                {
                }

                protected override int MaxTickDensity()
                {
                    return 10;
                }

                /// <summary>
                /// Because AdjustLayout only calls this while the density is below 10, the sequence
                /// runs 1, 2, 3, 5, 10 and never divides by zero.
                /// </summary>
                protected override int NextDensity(int current)
                {
                    return 10 / (10 / (current + 1));
                }

                protected override void ComputeScale()
                {
                    double low = autoMin ? dataMin : fixedMin;
                    double high = autoMax ? dataMax : fixedMax;
                    bool swapped;
                    if (swapped = (high < low))
                    {
                        double swap = high;
                        high = low;
                        low = swap;
                    }
                    // Automatic ends start from the data and are padded in one of three ways:
                    // all-zero data, a narrow range away from zero, or a range that reaches to
                    // zero.
                    if (autoMin || autoMax)
                    {
                        bool allNegative = low < 0.0 && high < 0.0;
                        bool allPositive = low > 0.0 && high > 0.0;
                        bool allZero = low == 0.0 && high == 0.0;
                        double spread = Math.Abs(high - low);
                        double magnitude = Math.Max(Math.Abs(low), Math.Abs(high));
                        double extent = Math.Max(spread, magnitude);
                        bool padEnds = tier == Tier.Zero;
                        double newLow = low;
                        double newHigh = high;
                        // All-zero data gives a maximum of 1. The minimum becomes −padding when
                        // both ends are automatic and the tier is Zero, or −1 when only the
                        // minimum is automatic.
                        if (allZero)
                        {
                            if (autoMax)
                            {
                                newHigh = 1.0;
                            }
                            if (autoMin)
                            {
                                if (autoMax)
                                {
                                    if (padEnds)
                                    {
                                        newLow = -padding;
                                    }
                                }
                                else
                                {
                                    newLow = -1.0;
                                }
                            }
                        }
                        else if ((allPositive || allNegative) && !swapped && spread > 0.0 && spread <= magnitude / 6.0)
                        {
                            if (allNegative)
                            {
                                newLow = Math.Abs(high);
                                newHigh = Math.Abs(low);
                            }
                            if (padEnds)
                            {
                                newLow -= spread * padding;
                            }
                            newLow = PadBound(newLow, newHigh, false);
                            if (padEnds)
                            {
                                newHigh += spread * padding;
                            }
                            newHigh = PadBound(newLow, newHigh, true);
                            if (allNegative)
                            {
                                double flipped = newHigh;
                                newHigh = -newLow;
                                newLow = -flipped;
                            }
                        }
                        else
                        {
                            // Otherwise the range includes zero. A negative end is pushed out by
                            // the tier fraction of the extent and a positive end likewise, while
                            // an end on the wrong side of zero becomes 0.
                            if (padEnds)
                            {
                                newLow -= extent * padding;
                            }
                            if (newLow < 0.0)
                            {
                                newLow = -PadBound(newLow - extent, newLow, true);
                            }
                            else
                            {
                                newLow = 0.0;
                            }
                            if (padEnds)
                            {
                                newHigh += extent * padding;
                            }
                            if (newHigh > 0.0)
                            {
                                newHigh = PadBound(newHigh - extent, newHigh, true);
                            }
                            else
                            {
                                newHigh = 0.0;
                            }
                        }
                        if (autoMin)
                        {
                            low = newLow;
                        }
                        if (autoMax)
                        {
                            high = newHigh;
                        }
                    }
                    double major;
                    if (autoMajor)
                    {
                        // The major unit takes the leading digits of the span times the density,
                        // rounds them up to 0.01, 0.02, 0.05 … 10, and rescales them. Example: a
                        // span of 87 at density 1 gives 8.7, then 1, then 10; at density 2 it
                        // gives 17.4, then 2, then 20.
                        double exponent = MathHelper.Log(Math.Abs(high - low)) / MathHelper.Log(10.0);
                        major = MathHelper.Power(10.0, exponent - (int)exponent);
                        major *= density;
                        if (major <= 0.1)
                        {
                            major = 0.01;
                        }
                        else if (major <= 0.2)
                        {
                            major = 0.02;
                        }
                        else if (major <= 0.5)
                        {
                            major = 0.05;
                        }
                        else if (major <= 1.0)
                        {
                            major = 0.1;
                        }
                        else if (major <= 2.0)
                        {
                            major = 0.2;
                        }
                        else if (major <= 5.0)
                        {
                            major = 0.5;
                        }
                        else if (major <= 10.0)
                        {
                            major = 1.0;
                        }
                        else if (major <= 20.0)
                        {
                            major = 2.0;
                        }
                        else if (major <= 50.0)
                        {
                            major = 5.0;
                        }
                        else
                        {
                            major = 10.0;
                        }
                        major *= MathHelper.Power(10.0, (int)exponent);
                    }
                    else
                    {
                        major = fixedMajor;
                    }
                    double minor;
                    if (autoMinor)
                    {
                        minor = major * 20.0 / 100.0;
                    }
                    else
                    {
                        minor = fixedMinor;
                    }
                    // A fixed minor unit larger than the automatic major unit raises the major
                    // unit to match it.
                    if (autoMajor && !autoMinor && major < minor)
                    {
                        major = minor;
                    }
                    ValidateScale(ref low, ref high, ref major, ref minor, false);
                    // Automatic ends snap outward to multiples of the major unit. Example: data
                    // 0..87 with unit 10 gives 0..90. Fixed ends are restored exactly.
                    if (autoMin)
                    {
                        low = major * (long)Math.Floor(low / major);
                    }
                    else
                    {
                        low = fixedMin;
                    }
                    if (autoMax)
                    {
                        high = major * (long)Math.Ceiling(high / major);
                    }
                    else
                    {
                        high = fixedMax;
                    }
                    minimum = MathHelper.RoundSignificant(low);
                    maximum = MathHelper.RoundSignificant(high);
                    majorUnit = MathHelper.RoundSignificant(major);
                    minorUnit = MathHelper.RoundSignificant(minor);
                    // With only the minimum automatic, it is set a whole number of major units
                    // below the fixed maximum, with one more unit when it would still be above the
                    // data. Example: maximum 100, unit 20, data from 33 give 4 steps and a minimum
                    // of 20.
                    if (autoMin && !autoMax)
                    {
                        int steps = (int)((maximum - minimum) / majorUnit + 0.5);
                        steps = Math.Max(steps, 1);
                        double start = MathHelper.RoundSignificant(maximum - steps * majorUnit);
                        if (start > dataMin)
                        {
                            start = MathHelper.RoundSignificant(maximum - ++steps * majorUnit);
                        }
                        minimum = start;
                    }
                    else if (autoMax && !autoMin)
                    {
                        int steps = (int)((maximum - minimum) / majorUnit + 0.5);
                        steps = Math.Max(steps, 1);
                        double end = MathHelper.RoundSignificant(minimum + steps * majorUnit);
                        if (end < dataMax)
                        {
                            end = MathHelper.RoundSignificant(minimum + (++steps) * majorUnit);
                        }
                        maximum = end;
                    }
                    // Caps each unit so that the range holds about 500 of them at most. Example: a
                    // range of 1000 with unit 1 becomes unit 2.
                    LimitTickCount(ref majorUnit);
                    LimitTickCount(ref minorUnit);
                    // A range that is empty or cannot be stepped becomes one major unit around the
                    // minimum. Example: 50..50 gives a margin of 0.085, a unit of 0.17 and
                    // 49.915..50.085.
                    if (minimum >= maximum || (autoMajor && minimum >= NextMajor(minimum)) || (autoMinor && minimum >= NextMinor(minimum)))
                    {
                        double margin = Math.Abs(maximum * 0.0017);
                        double lowEdge = minimum - margin;
                        double highEdge = maximum + margin;
                        majorUnit = MathHelper.RoundSignificant(Math.Abs(highEdge - lowEdge));
                        minorUnit = majorUnit;
                        minimum = MathHelper.RoundSignificant(minimum - majorUnit / 2.0);
                        maximum = NextMajor(minimum);
                    }
                    ValidateScale(ref minimum, ref maximum, ref majorUnit, ref minorUnit, false);
                    BuildMajorValues();
                    BuildMinorValues();
                }

                /// <summary>
                /// Minor values are only built when minor ticks or minor gridlines are shown, and
                /// they use the same stepping rule as the major values.
                /// </summary>
                private void BuildMinorValues()
                {
                    ClearMinorValues();
                    if (AxisLayoutOwner().ShowsMinorTicks() || AxisLayoutOwner().HasMinorGridlines())
                    {
                        double value = minimum;
                        double next;
                        for (; value <= maximum; value = next)
                        {
                            AddMinorValue(value);
                            next = NextMinor(value);
                            if (!(next > value))
                            {
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns a magnitude. The lower end subtracts and the upper end adds the span
                /// times a tier fraction: 0 for Zero; 0.5 below and 0 above for One and Two; 0.05
                /// for Three; and 0.5 below and 0.05 above for the others.
                /// </summary>
                private double PadBound(double low, double high, bool upper)
                {
                    double small = 0.05;
                    double half = 0.5;
                    double fraction;
                    switch (tier)
                    {
                        case Tier.Zero:
                            fraction = 0.0;
                            break;
                        case Tier.One:
                        case Tier.Two:
                            fraction = (upper ? 0.0 : half);
                            break;
                        case Tier.Three:
                            fraction = small;
                            break;
                        default:
                            fraction = (upper ? small : half);
                            break;
                    }
                    double pad = Math.Abs(high - low) * fraction;
                    if (!upper)
                    {
                        return Math.Abs(low) - pad;
                    }
                    return Math.Abs(high) + pad;
                }

                private void LimitTickCount(ref double unit)
                {
                    double range = maximum - minimum;
                    if (range / unit + 0.5 > 500.0)
                    {
                        unit = MathHelper.RoundSignificant(range / 500.0);
                    }
                }
            }

            /// <summary>
            /// Numeric scale whose values are mapped through ToScale and FromScale with logBase
            /// before normalising. Labels show values mapped back through FromScale.
            /// </summary>
            internal class LogScale : AxisScale.NumericScale
            {
                /// <summary>
                /// Reused by every GetLabelValue call. Each returned value is overwritten by the
                /// next call, so callers format it right away, as PaintScale does.
                /// </summary>
                private readonly FormulaNodes.ResultSink scratchValue;
                private double logBase;

                internal LogScale(AxisLayout layout) : base(layout)
                {
                    scratchValue = new FormulaNodes.ResultSink(false);
                }

                internal override double CrossingValue(bool atMinimum)
                {
                    double value = atMinimum ? minimum : crossingValue;
                    return FromScale(value);
                }

                protected override int MaxTickDensity()
                {
                    return 100;
                }

                /// <summary>
                /// The density grows by one scale unit per crowded pass, up to 100.
                /// </summary>
                protected override int NextDensity(int current)
                {
                    return current + 1;
                }

                /// <summary>
                /// Data values are mapped to scale units before normalising, whereas tick and label
                /// positions are already in scale units.
                /// </summary>
                internal override double ValuePosition(double value)
                {
                    return Normalize(ToScale(value));
                }

                internal override bool IsPlottable(double value)
                {
                    return value > 0.0;
                }

                internal override bool IsWithinBounds(double value, bool checkLow, bool checkHigh)
                {
                    return IsInScale(ToScale(value), checkLow, checkHigh);
                }

                protected override void GetLabelValue(int level, int index, out FormulaNodes.ResultSink value, out NumberFormat2 format)
                {
                    base.GetLabelValue(level, index, out value, out format);
                    scratchValue.SetNumber(FromScale(value.method_14()));
                    value = scratchValue;
                }

                protected override void LoadScale(ChartAdapter.ChartLayout.SeriesGroupInfo groupInfo, ChartLayout.AxisGroup2 group)
                {
                    base.LoadScale(groupInfo, group);
                    logBase = source.GetLogBase();
                }

                /// <summary>
                /// Automatic ends snap to whole scale units and always include 0. A major unit of
                /// density is cut to the whole span (at least 1) when one step would pass the
                /// maximum.
                /// </summary>
                protected override void ComputeScale()
                {
                    double low = ToScale(autoMin ? dataMin : fixedMin);
                    double high = ToScale(autoMax ? dataMax : fixedMax);
                    if (high < low)
                    {
                        double swap = high;
                        high = low;
                        low = swap;
                    }
                    if (autoMin)
                    {
                        low = (int)Math.Floor(low);
                        low = Math.Min(0.0, low);
                    }
                    if (autoMax)
                    {
                        high = (int)Math.Ceiling(high);
                        high = Math.Max(0.0, high);
                    }
                    double major;
                    if (autoMajor)
                    {
                        major = density;
                        if (low + major > high)
                        {
                            major = Math.Max((int)(high - low), 1);
                        }
                    }
                    else
                    {
                        major = Math.Max(fixedMajor, logBase);
                        major = ToScale(major);
                    }
                    // Only for an automatic maximum at Tier.Zero. The spread is taken as at least
                    // 1 before the maximum is recomputed from the data maximum and the padding.
                    if (autoMax && tier == Tier.Zero)
                    {
                        double spread = Math.Abs(high - low);
                        spread = Math.Max(spread, 1.0);
                        double top = FromScale(high);
                        double padded = (dataMax - high + spread * padding) * top;
                        high = ToScale(padded);
                    }
                    minimum = MathHelper.RoundSignificant(low);
                    maximum = MathHelper.RoundSignificant(high);
                    majorUnit = MathHelper.RoundSignificant(major);
                    // An empty or inverted range falls back to 0..1 with a unit of 1.
                    if (minimum >= maximum)
                    {
                        minimum = 0.0;
                        maximum = 1.0;
                        majorUnit = 1.0;
                    }
                    double minor;
                    if (autoMinor)
                    {
                        minor = majorUnit;
                    }
                    else
                    {
                        minor = Math.Max(fixedMinor, logBase);
                        minor = ToScale(minor);
                    }
                    minorUnit = MathHelper.RoundSignificant(minor);
                    ValidateScale(ref minimum, ref maximum, ref majorUnit, ref minorUnit, true);
                    BuildMajorValues();
                    BuildMinorValues();
                }

                /// <summary>
                /// Values at or below zero map to 0 instead of being passed to ChartPositionHelper.
                /// </summary>
                protected override double ToScale(double value)
                {
                    if (value > 0.0)
                    {
                        return ChartPositionHelper.RoundToStep(value, logBase);
                    }
                    return 0.0;
                }

                protected override double FromScale(double value)
                {
                    return ChartPositionHelper.RoundToStepReverse(logBase, value);
                }

                /// <summary>
                /// For each pair of consecutive major values, logBase candidates are added after
                /// the last minor value (or the major value when there is none yet). Only those
                /// from that major value up to the maximum are kept.
                /// </summary>
                private void BuildMinorValues()
                {
                    ClearMinorValues();
                    if (AxisLayoutOwner().ShowsMinorTicks() || AxisLayoutOwner().HasMinorGridlines())
                    {
                        int last = majorValues.Count - 1;
                        double minorStep = FromScale(minorUnit);
                        double majorStep = FromScale(majorUnit);
                        double ratio = MathHelper.RoundSignificant(minorStep / majorStep);
                        for (int i = 0; i < last; i++)
                        {
                            double major = majorValues[i].method_14();
                            double start;
                            int count = minorValues.Count;
                            if (count > 0)
                            {
                                start = minorValues[count - 1];
                            }
                            else
                            {
                                start = major;
                            }
                            int steps = (int)logBase;
                            for (int j = 1; j <= steps; j++)
                            {
                                double value = start + ToScale(ratio * j);
                                value = MathHelper.RoundSignificant(value);
                                if (value >= major && value <= maximum)
                                {
                                    AddMinorValue(value);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Span lists for one axis line: major and minor ticks, major and minor gridlines, and the axis
    /// line itself. Its getters use odd names: TickMarkCount is the line's end Y and TickMarkOffset
    /// its absolute height.
    /// </summary>
    internal class GridlineSet
    {
        private readonly Span.SpanList majorTicks;
        private readonly Span.SpanList minorTicks;
        private readonly Span.SpanList majorGridlines;
        private readonly Span.SpanList minorGridlines;
        /// <summary>
        /// The axis line whose endpoints the layout stages write and ToPixel reads. The accessors
        /// below read and write it directly.
        /// </summary>
        private Span axisLine;

        internal GridlineSet()
        {
            majorTicks = new Span.SpanList();
            minorTicks = new Span.SpanList();
            majorGridlines = new Span.SpanList();
            minorGridlines = new Span.SpanList();
        }

        internal int TickMarkCount()
        {
            return axisLine.GetY2();
        }

        internal void SetAxisY2(int value)
        {
            axisLine.SetY2(value);
        }

        internal int TickMarkOffset()
        {
            return ArrayUtil.SafeAbs(this.TickMarkCount() - this.AxisY1());
        }

        internal int AxisX1()
        {
            return axisLine.GetX1();
        }

        internal void SetAxisX1(int value)
        {
            axisLine.SetX1(value);
        }

        internal int AxisX2()
        {
            return axisLine.GetX2();
        }

        internal void SetAxisX2(int value)
        {
            axisLine.SetX2(value);
        }

        internal int AxisY1()
        {
            return axisLine.GetY1();
        }

        internal void SetAxisY1(int value)
        {
            axisLine.SetY1(value);
        }

        internal int TickMarkSpan()
        {
            return ArrayUtil.SafeAbs(this.AxisX2() - this.AxisX1());
        }

        internal Span.SpanList MajorGridlines()
        {
            return majorGridlines;
        }

        internal Span.SpanList MajorTicks()
        {
            return majorTicks;
        }

        internal Span.SpanList MinorGridlines()
        {
            return minorGridlines;
        }

        internal Span.SpanList MinorTicks()
        {
            return minorTicks;
        }

        /// <summary>
        /// Ticks are drawn before the axis line, so the line is drawn over them.
        /// </summary>
        internal void ApplyGridlineFormat(RenderContext renderer, LineStyle2 line)
        {
            minorTicks.DrawAll(renderer, line);
            majorTicks.DrawAll(renderer, line);
            renderer.StrokeShape(line, axisLine);
        }

        /// <summary>
        /// Draws the major gridline list. AxisLayout calls it with the major gridline format.
        /// </summary>
        internal void ApplyMinorGridlineFormat(RenderContext renderer, LineStyle2 line)
        {
            majorGridlines.DrawAll(renderer, line);
        }

        /// <summary>
        /// Draws the minor gridline list. AxisLayout calls it with the minor gridline format.
        /// </summary>
        internal void ApplyMajorGridlineFormat(RenderContext renderer, LineStyle2 line)
        {
            minorGridlines.DrawAll(renderer, line);
        }

        /// <summary>
        /// One GridlineSet per radar spoke, indexed by spoke.
        /// </summary>
        internal class GridlineSetList
        {
            private System.Collections.Generic.List<GridlineSet> sets;

            internal GridlineSetList()
            {
                sets = new System.Collections.Generic.List<GridlineSet>();
            }

            internal GridlineSet At(int index)
            {
                return sets[index];
            }

            internal int Count()
            {
                return sets.Count;
            }

            internal GridlineSet AddGridlineSet()
            {
                GridlineSet set = new GridlineSet();
                sets.Add(set);
                return set;
            }

            internal void ClearGridlineSets()
            {
                sets.Clear();
            }

            /// <summary>
            /// A null line style draws nothing for any spoke. The two methods below follow the same
            /// rule.
            /// </summary>
            internal void ApplyFormatToAll(RenderContext renderer, LineStyle2 line)
            {
                if (line != null)
                {
                    for (int count = sets.Count, i = 0; i < count; i++)
                    {
                        sets[i].ApplyGridlineFormat(renderer, line);
                    }
                }
            }

            internal void ApplyMinorFormatToAll(RenderContext renderer, LineStyle2 line)
            {
                if (line != null)
                {
                    for (int count = sets.Count, i = 0; i < count; i++)
                    {
                        sets[i].ApplyMinorGridlineFormat(renderer, line);
                    }
                }
            }

            internal void ApplyMajorFormatToAll(RenderContext renderer, LineStyle2 line)
            {
                if (line != null)
                {
                    for (int count = sets.Count, i = 0; i < count; i++)
                    {
                        sets[i].ApplyMajorGridlineFormat(renderer, line);
                    }
                }
            }

            internal void ResetCapacity(int capacity)
            {
                ClearGridlineSets();
                sets.Capacity = capacity;
            }
        }
    }

    /// <summary>
    /// Layout and painting of an axis title. It reserves padding beside the axis, computes the
    /// title bounds, and applies its text frame.
    /// </summary>
    internal class AxisTitleLayout : LayoutElement
    {
        private readonly AxisLayout owner;

        internal AxisTitleLayout(AxisLayout layout)
        {
            owner = layout;
        }

        internal override ElementKind GetElementKind()
        {
            return ElementKind.AxisTitle;
        }

        /// <summary>
        /// Reserves room only when the title is included in the layout: the gap plus the title
        /// size, on the side chosen by orientation and crossing (right or top for vertical axes,
        /// bottom or left for horizontal ones).
        /// </summary>
        internal void LayoutTitleText(ChartUpdateContext context)
        {
            AxisAdapter.AxisTitleWrapper title = TitleWrapper();
            title.GetTextOptions().LoadLayout();
            if (title.IncludeInLayout)
            {
                int gap = LabelGap(context);
                if (IsVerticalTitle())
                {
                    int width = gap + Width();
                    if (IsCrossedAtMax())
                    {
                        context.EnsureMinRightPadding(width);
                        return;
                    }
                    context.EnsureMinTopPadding(width);
                    return;
                }
                else
                {
                    int height = gap + Height();
                    if (IsCrossedAtMax())
                    {
                        context.EnsureMinBottomPadding(height);
                        return;
                    }
                    context.EnsureMinLeftPadding(height);
                }
            }
        }

        internal void PaintTitleText(ChartUpdateContext context, YesNo phase)
        {
            switch (phase)
            {
                case YesNo.Yes:
                    {
                        RenderContext renderer = context.GetRenderer();
                        AxisAdapter.AxisTitleWrapper title = TitleWrapper();
                        int orientation = title.Orientation;
                        bool vertical = IsVerticalTitle();
                        int halfInset = context.GetHalfInset(vertical);
                        int inset = context.GetBoundsInset(vertical);
                        ITextFrame frame = title.GetBodyProperties();
                        ApplyTextFrameLayout(renderer, frame, orientation, halfInset, inset, TitleFlags.WordWrap);
                        return;
                    }
                case YesNo.No:
                    {
                        // An automatic layout places the title beside an edge of the end
                        // rectangle, centred on the start rectangle. A manual layout takes the
                        // controller's rectangle resized to the title. Both are clamped to the
                        // plot bounds.
                        ChartLayoutController controller = Controller();
                        ChartBuilder builder = Builder();
                        IntRectangle endRect = context.GetEndRect();
                        IntRectangle startRect = context.GetStartRect();
                        AxisAdapter.AxisTitleWrapper title = TitleWrapper();
                        ElementLayout layout = title.GetTextOptions();
                        layout.LoadLayout();
                        float width = Width();
                        float height = Height();
                        FloatRectangle bounds;
                        if (layout.IsAutomatic())
                        {
                            bool outward;
                            float gap;
                            // When the title is included in the layout, or the chart layout is
                            // manual, the title sits outside the edge after a label gap. Otherwise
                            // it sits inside the edge with no gap.
                            if (outward = title.IncludeInLayout || !builder.GetLayoutData().GetLayout().IsAutomatic())
                            {
                                gap = LabelGap(context);
                            }
                            else
                            {
                                gap = 0f;
                            }
                            float top, left;
                            // Example: a vertical title, no crossing at maximum, placed outside,
                            // with edge 80, width 20 and gap 4 gives left = 80 − 20 − 4 = 56.
                            if (IsVerticalTitle())
                            {
                                bool after;
                                float edge;
                                if (IsCrossedAtMax())
                                {
                                    after = outward;
                                    edge = endRect.GetRight();
                                }
                                else
                                {
                                    after = !outward;
                                    edge = endRect.GetLeft();
                                }
                                if (after)
                                {
                                    left = edge + gap;
                                }
                                else
                                {
                                    left = edge - width - gap;
                                }
                                top = startRect.GetTop() + (startRect.GetHeight() - height) / 2f;
                            }
                            else
                            {
                                bool below;
                                float edge;
                                if (IsCrossedAtMax())
                                {
                                    below = !outward;
                                    edge = endRect.GetTop();
                                }
                                else
                                {
                                    below = outward;
                                    edge = endRect.GetBottom();
                                }
                                if (below)
                                {
                                    top = edge + gap;
                                }
                                else
                                {
                                    top = edge - height - gap;
                                }
                                left = startRect.GetLeft() + (startRect.GetWidth() - width) / 2f;
                            }
                            float right = left + width;
                            float bottom = top + height;
                            bounds = FloatRectangle.FromLTRB(left, top, right, bottom);
                            controller.SaveLayout(layout, bounds);
                        }
                        else
                        {
                            bounds = controller.CreateRect(layout);
                            bounds.SetWidth(width);
                            bounds.SetHeight(height);
                        }
                        controller.ClampPlotBounds(ref bounds);
                        AssignBoundsFrom(bounds);
                        return;
                    }
            }
        }

        protected override SpreadsheetGear.Charts.IChartFormat GetChartFormat()
        {
            return GetAxisTitle().Format;
        }

        protected override ChartElementKind GetKind()
        {
            return ChartElementKind.AxisTitle;
        }

        private AxisAdapter TitleAxis()
        {
            return Owner().Axis();
        }

        private AxisLayout Owner()
        {
            return owner;
        }

        private SpreadsheetGear.Charts.IAxisTitle GetAxisTitle()
        {
            return TitleAxis().AxisTitle;
        }

        private AxisAdapter.AxisTitleWrapper TitleWrapper()
        {
            return (AxisAdapter.AxisTitleWrapper)GetAxisTitle();
        }

        private ChartLayoutController Controller()
        {
            return Owner().Controller();
        }

        private bool LabelsFlipped()
        {
            return Owner().LabelsOnFarSide();
        }

        private bool IsCrossedAtMax()
        {
            return Owner().CrossesAtMaximum();
        }

        private bool IsVerticalTitle()
        {
            return Owner().IsVertical();
        }

        private ChartBuilder Builder()
        {
            return Owner().Builder();
        }

        /// <summary>
        /// The border width is used as the gap only when tick labels are shown and lie on the same
        /// side as the crossing flag. Otherwise the gap is 0.
        /// </summary>
        private int LabelGap(ChartUpdateContext context)
        {
            if (Owner().ShowsTickLabels() && IsCrossedAtMax() == LabelsFlipped())
            {
                return context.GetBorderWidth();
            }
            return 0;
        }
    }
}
