/*
 * Turns each laid-out chart series into drawable pieces. A RendererGroup builds one SeriesRenderer
 * per series item, or only the first for pie kinds. Each renderer's DrawPoints maps point values
 * to pixels through the axes and fills its own shape batch, data-label list and error-bar
 * segments, then trendlines are fitted and measured. Drawing runs in two stages: a measuring pass
 * (RendererGroup.DrawAll) and then phased passes (RendererGroup.ProcessAll), where the phase
 * stored on the shared context picks what gets drawn. Later phases read state built in DrawPoints,
 * so DrawAll must run before ProcessAll for a given context.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

/// <summary>
/// Base for every per-series renderer. It holds the series item bound by Initialize and the label,
/// error-bar and trendline collections built for it. Subclasses supply DrawPoints, which lays out
/// the points, and ProcessEvent, which renders what was collected in a later phase.
/// </summary>
internal abstract class SeriesRenderer

{
  /// <summary>
  /// Shared group that owns this renderer; most accessors below forward through it to the plot, the
  /// chart group and the series layout.
  /// </summary>
  private readonly SeriesRenderer.RendererGroup group;

  /// <summary>
  /// Created in the constructor, so it is never null; each DrawPoints implementation empties and
  /// refills it through Reserve.
  /// </summary>
  private readonly SeriesRenderer.DataLabel.DataLabelCollection labels;

  /// <summary>
  /// Stays null unless the bound series has error bars; HasErrorBars tests exactly this, and every
  /// use in this class is guarded by it.
  /// </summary>
  private SeriesRenderer.ErrorBar.ErrorBarCollection errorBars;

  /// <summary>
  /// Stays null unless the bound series has trendlines; every use goes through HasTrendLines first.
  /// </summary>
  private SeriesRenderer.TrendLine.TrendLineCollection trendLines;

  /// <summary>
  /// Set only by Initialize. Points, SeriesData, ChartFormat and SeriesFormatInfo all read through
  /// it, so they can only be used after Initialize has run.
  /// </summary>
  private ChartLayout.SeriesItemLayout series;

  /// <summary>
  /// Lays out the series in pixel space and collects labels, shapes and error-bar segments; Draw
  /// calls it during the measuring pass.
  /// </summary>
  internal abstract void DrawPoints(ChartUpdateContext context);

  /// <summary>
  /// Renders the shapes collected by DrawPoints. Process calls it for the Wednesday and Thursday
  /// phases, and the phase can still be read from the context.
  /// </summary>
  internal abstract void ProcessEvent(ChartUpdateContext context);

  internal SeriesRenderer(SeriesRenderer.RendererGroup group)

  {
    this.group = group;
    labels = new SeriesRenderer.DataLabel.DataLabelCollection(this);
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartContext ChartGroup()

  {
    return group.ChartGroup();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal SeriesRenderer2 Plot()

  {
    return group.Plot();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartLayoutController Owner()

  {
    // Resolves the layout controller through the group's chart builder; labels and trendlines
    // apply their final layouts through it.
    return Options().GetChartHost();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartLayout.SeriesLayout Layout()

  {
    return group.Layout();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartRecords.ChartRecord ChartFormat()

  {
    return SeriesData().GetSeriesDataRef();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal SeriesRenderer.DataLabel.DataLabelCollection Labels()

  {
    return labels;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal bool IsBlanksNotPlotted()

  {
    // Both blank checks read the same chart-group setting, so at most one of IsBlanksNotPlotted
    // and IsBlanksZero is true at a time.
    return ChartGroup().GetDisplayBlanksAs() == DisplayBlanksAs.NotPlotted;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal bool IsBlanksZero()

  {
    return ChartGroup().GetDisplayBlanksAs() == DisplayBlanksAs.Zero;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal SeriesRenderer.ErrorBar.ErrorBarCollection ErrorBars()

  {
    return errorBars;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartBuilder Options()

  {
    return group.Options();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal Position2.PositionList Points()

  {
    // Positions come from the bound series item, so this depends on Initialize having run.
    return Series().GetValues();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartRecords.ChartRecord.DataPoint.DataPointCollection SeriesFormatInfo()

  {
    return ChartFormat().GetPoints();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal int RendererCount()

  {
    // Number of renderers in the group; BarRenderer uses it as the number of bar slots inside each
    // category.
    return group.Count();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartRecords SeriesData()

  {
    return Series().GetSeries();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartLayout.SeriesItemLayout Series()

  {
    return series;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal SeriesRenderer.TrendLine.TrendLineCollection TrendLines()

  {
    return trendLines;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal bool HasErrorBars()

  {
    return errorBars != null;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal bool HasTrendLines()

  {
    return trendLines != null;
  }

  /// <summary>
  /// Maps a category value to the x value actually drawn for it. The base returns it unchanged,
  /// while BarRenderer returns the centre of this series' bar when the group has more than one
  /// series.
  /// </summary>
  internal virtual double ScaleValue(double value)

  {
    return value;
  }

  /// <summary>
  /// Binds the series item and builds the optional collections. RendererGroup.Build calls it right
  /// after creating the renderer, before any draw call. The error-bar and trendline collections are
  /// created and built only when the series reports them, which keeps the null checks in
  /// HasErrorBars and HasTrendLines meaningful.
  /// </summary>
  private void Initialize(ChartLayout.SeriesItemLayout series)

  {
    this.series = series;
    if (series.HasErrorBars())
    {
      this.errorBars = new SeriesRenderer.ErrorBar.ErrorBarCollection(this);
      this.errorBars.Build();
    }
    if (series.HasTrendlines())
    {
      this.trendLines = new SeriesRenderer.TrendLine.TrendLineCollection(this);
      this.trendLines.Build();
    }
  }

  /// <summary>
  /// Measuring pass for one series. DrawPoints must come first, because trendline curves call
  /// ScaleValue and, on bars, that reads the geometry DrawPoints stores.
  /// </summary>
  private void Draw(ChartUpdateContext context)

  {
    this.DrawPoints(context);
    if (this.HasTrendLines())
    {
      this.trendLines.DrawLines(context);
    }
  }

  /// <summary>
  /// Forwards one plotted point, with its source index and pixel position, to every error bar.
  /// Callers invoke it only when HasErrorBars is true, since errorBars is null otherwise.
  /// </summary>
  private void AddErrorBarPoint(ChartUpdateContext context, int index, int x, int y)

  {
    this.errorBars.DrawAll(context, index, x, y);
  }

  /// <summary>
  /// Dispatches one phased pass on the drawing target set by RendererGroup.ProcessAll. Sunday
  /// formats the data labels. Monday and Tuesday hand the phase to every error bar, and each bar
  /// draws only in its own direction. Wednesday and Thursday render the series shapes, Friday
  /// strokes trendline curves and Saturday formats trendline labels. A phase whose collection is
  /// absent does nothing.
  /// </summary>
  private void Process(ChartUpdateContext context)

  {
    switch (context.GetDrawingTarget())
    {
      case Weekday2.Sunday:
      this.Labels().ApplyFormatting(context);
      return;
      case Weekday2.Monday:
      case Weekday2.Tuesday:
      if (this.HasErrorBars())
      {
        this.errorBars.DrawCaps(context);
        return;
      }
      break;
      case Weekday2.Wednesday:
      case Weekday2.Thursday:
      this.ProcessEvent(context);
      return;
      case Weekday2.Friday:
      if (this.HasTrendLines())
      {
        this.trendLines.DrawLabels(context);
        return;
      }
      break;
      case Weekday2.Saturday:
      if (this.HasTrendLines())
      {
        this.trendLines.DrawFills(context);
        return;
      }
      break;
    }
  }

  /// <summary>
  /// Loads the text layout of every shown point label without placing anything; renderers that draw
  /// no shapes use this as their whole DrawPoints. Null entries in the point list are skipped.
  /// </summary>
  private void RefreshLabelLayouts()

  {
    List<ChartRecords.ChartRecord.DataPoint> list = this.SeriesFormatInfo().GetPointList();
    int count = list.Count;
    int i = 0;
    while (i < count)
    {
      if (list[i] != null)
      {
        ChartRecords.DataLabelBase labelInfo = list[i].GetLabel();
        if (labelInfo != null)
        {
          if (labelInfo.IsShown())
          {
            labelInfo.GetTextOptions().LoadLayout();
          }
        }
      }
      i++;
    }
  }

  /// <summary>
  /// Base for renderers that map values through a category axis and a value axis, or through the
  /// radar value axis.
  /// </summary>
  internal abstract class CartesianRenderer : SeriesRenderer

  {
    internal CartesianRenderer(SeriesRenderer.RendererGroup group) : base(group)

    {
    }

    /// <summary>
    /// Draws an area series as filled bands between the value line and a baseline, split into
    /// separate polygons wherever a point is not plotted.
    /// </summary>
    internal class AreaRenderer : SeriesRenderer.CartesianRenderer

    {
      /// <summary>
      /// Batch of area polygons; DrawPoints fills it and ProcessEvent renders it.
      /// </summary>
      private readonly AreaPolygon.PolygonBatch drawer;

      internal AreaRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
        drawer = new AreaPolygon.PolygonBatch(this);
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal AreaPolygon.PolygonBatch Drawer()

      {
        return drawer;
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        ChartContext chartGroup = ChartGroup();
        AxisLayout categoryAxis = context.GetAxisByType(AxisType.Category);
        AxisLayout valueAxis = context.GetAxisByType(AxisType.Value);
        Position2.PositionList points = Points();
        bool blanksZero = IsBlanksZero();
        // Stacked groups get a different axis offset as the shared baseline, which is used for any
        // point that has no limit of its own.
        bool baseOption = chartGroup.IsStackedAny();
        bool hasErrorBars = HasErrorBars();
        // When the category axis is of the series kind, only points whose kind is Start are
        // plotted; every other point breaks the area.
        bool filterKinds = categoryAxis.IsSeriesKind();
        double baseValue = valueAxis.GetAxisOffset(baseOption);
        int count = points.GetCount();
        // The count passes through the category axis, so it can be smaller than the number of
        // points in the series.
        count = categoryAxis.GetScaledValue(count);
        // Pooled lists 0 and 1 hold the top edge and the base edge of the current band. Both are
        // cleared at each break, so each AddArea call receives one contiguous run.
        List<GridPoint> upper = context.GetPooledShapeList(0, count);
        List<GridPoint> lower = context.GetPooledShapeList(1, count);
        drawer.ResetCapacity(1);
        // Drops the labels from the previous pass and sizes the list for this one.
        labels.Reserve(count);
        if (hasErrorBars)
        {
          errorBars.ResetAll(count);
        }
        // The int.MinValue sentinels ensure the first plotted point never matches a previous one.
        int lastX = int.MinValue;
        int lastY = int.MinValue;
        int lastBaseY = int.MinValue;
        for (int i = 0; i < count; i++)
        {
          Position2 point = points.GetAt(i);
          // A point that fails this filter, or is neither closed nor a blank drawn as zero, falls
          // through to the AddArea below and ends the current band.
          if (!filterKinds || point.GetKind() == Alignment2.Start)
          {
            if (point.IsClosed() | blanksZero)
            {
              double category = point.GetPrice();
              double value = point.GetMargin();
              // A point with its own limit uses it as its bottom edge; otherwise the shared axis
              // baseline is used.
              double baseLine = point.HasLimit() ? point.GetLimit() : baseValue;
              int x = categoryAxis.ValueToPosition(category);
              int y = valueAxis.ValueToPosition(value);
              int baseY = valueAxis.ValueToPosition(baseLine);
              // A point landing on exactly the same three pixels as the one before is dropped
              // entirely, including its error bars and label, so dense data at a coarse scale adds
              // no repeated vertices.
              if (lastX == x && lastY == y && lastBaseY == baseY)
              {
                continue;
              }
              upper.Add(new GridPoint(x, y));
              lower.Add(new GridPoint(x, baseY));
              lastX = x;
              lastY = y;
              lastBaseY = baseY;
              if (hasErrorBars)
              {
                AddErrorBarPoint(context, i, x, y);
              }
              // A blank point drawn as zero gets a label only when it is also IsBuy.
              if (!point.IsClosed() && !point.IsBuy())
              {
                continue;
              }
              SeriesRenderer.DataLabel label = labels.Create(context, point);
              if (label == null)
              {
                continue;
              }
              int labelWidth = label.Width();
              int labelHeight = label.Height();
              // The label is centred halfway between the top and the base; for y = 100 and baseY =
              // 300 its centre sits at 200.
              int centerY = (y + baseY) / 2;
              int labelX = x - labelWidth / 2;
              int labelY = centerY - labelHeight / 2;
              label.MoveTo(labelX, labelY);
              continue;
            }
          }
          // Reached only for points that are not plotted: the band collected so far is closed and
          // both lists start over.
          drawer.AddArea(upper, lower);
          upper.Clear();
          lower.Clear();
        }
        // Closes the last band after the loop; if the run ended with a break, an empty pair of
        // lists is passed on.
        drawer.AddArea(upper, lower);
      }

      /// <summary>
      /// Renders only in the Wednesday phase, because Thursday is skipped, and only when the edit
      /// stage is Currency.
      /// </summary>
      internal override void ProcessEvent(ChartUpdateContext context)

      {
        if (context.GetDrawingTarget() == Weekday2.Thursday)
        {
          return;
        }
        FormatKind kind = context.GetEditStage();
        if (kind != FormatKind.Currency)
        {
          return;
        }
        drawer.Render(context);
      }
    }

    /// <summary>
    /// Draws clustered bars or columns. Each category gets a slot one unit wide, split into one bar
    /// per series in the group, with the gap and overlap taken from the chart group.
    /// </summary>
    internal class BarRenderer : SeriesRenderer.CartesianRenderer

    {
      private readonly ValueStyle.ValueStyleCollection bars;

      /// <summary>
      /// The geometry fields below are set at the start of DrawPoints and read by GetBarRange and
      /// ScaleValue, so ScaleValue gives a meaningful result only after DrawPoints has run.
      /// </summary>
      private int seriesCount;

      private int seriesIndex;

      /// <summary>
      /// Gap width as a fraction of a bar: a chart value of 150 becomes 1.5.
      /// </summary>
      private double gapWidth;

      /// <summary>
      /// Overlap negated and as a fraction, so a chart overlap of 50 is stored as -0.5 and pulls
      /// bars toward each other.
      /// </summary>
      private double overlap;

      /// <summary>
      /// Width of one bar in category units.
      /// </summary>
      private double barWidth;

      /// <summary>
      /// Half the gap, which is placed before the first bar of each slot.
      /// </summary>
      private double gapOffset;

      /// <summary>
      /// Shift added for each earlier series; it is negative when bars overlap.
      /// </summary>
      private double overlapOffset;

      internal BarRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
        bars = new ValueStyle.ValueStyleCollection(this);
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal ValueStyle.ValueStyleCollection Drawer()

      {
        return bars;
      }

      /// <summary>
      /// Returns the midpoint of this series' bar at the given category. With a single series the
      /// bar is already centred on the category, so the value is returned as is.
      /// </summary>
      internal override double ScaleValue(double value)

      {
        if (seriesCount > 1)
        {
          double start;
          double end;
          GetBarRange(value, out start, out end);
          value = (start + end) / 2.0;
        }
        return value;
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        ChartContext chartGroup = this.ChartGroup();
        AxisLayout categoryAxis = context.GetAxisByType(AxisType.Category);
        AxisLayout valueAxis = context.GetAxisByType(AxisType.Value);
        Position2.PositionList points = this.Points();
        bool blanksZero = this.IsBlanksZero();
        bool baseOption = chartGroup.IsStackedAny();
        bool isHorizontal = chartGroup.IsHorizontalBar();
        bool categoryReversed = categoryAxis.HasRadarLabels();
        bool valueReversed = valueAxis.HasRadarLabels();
        bool hasErrorBars = this.HasErrorBars();
        double baseValue = valueAxis.GetAxisOffset(baseOption);
        this.seriesCount = this.RendererCount();
        this.seriesIndex = this.Series().GetIndex();
        this.gapWidth = chartGroup.GapWidth / 100.0;
        this.overlap = -this.ChartGroup().Overlap / 100.0;
        // A slot holds seriesCount bars, one gap and seriesCount - 1 overlaps, all measured in bar
        // widths. With 2 series, GapWidth 150 and Overlap 0, total is 2 + 1.5 + 0 = 3.5, so
        // barWidth is 1 / 3.5 ≈ 0.286 and gapOffset ≈ 0.214.
        double slots = this.seriesCount;
        double gaps = this.gapWidth;
        double overlaps = this.overlap * (this.seriesCount - 1);
        double total = slots + gaps + overlaps;
        this.barWidth = 1.0 / total;
        this.gapOffset = this.gapWidth * this.barWidth / 2.0;
        this.overlapOffset = this.overlap * this.barWidth;
        int count = points.GetCount();
        count = categoryAxis.GetScaledValue(count);
        // Clears the bars collected in the previous pass and reserves room for this one.
        this.bars.ClearAndReserve(count);
        this.labels.Reserve(count);
        if (hasErrorBars)
        {
          this.errorBars.ResetAll(count);
        }
        // Medium line width is the pixel gap between a bar edge and a label placed outside or
        // inside it.
        int spacing = context.GetLineWidthMedium();
        for (int i = 0; i < count; i++)
        {
          Position2 point = points.GetAt(i);
          // Bars are drawn for closed points and, when blanks count as zero, also for IsBuy
          // points.
          if (point.IsClosed() || (point.IsBuy() && blanksZero))
          {
            double category = point.GetPrice();
            double value = point.GetMargin();
            double baseLine = point.HasLimit() ? point.GetLimit() : baseValue;
            double start;
            double end;
            this.GetBarRange(category, out start, out end);
            int startX = categoryAxis.ValueToPosition(start);
            int endX = categoryAxis.ValueToPosition(end);
            int valueY = valueAxis.ValueToPosition(value);
            int baseY = valueAxis.ValueToPosition(baseLine);
            // A bar narrower than a pixel would map both edges to the same x; widening it by one
            // pixel keeps it visible.
            if (startX == endX)
            {
              endX++;
            }
            int x1;
            int x2;
            int y1;
            int y2;
            // Horizontal bars swap roles: the value axis runs along screen x and the category
            // range along screen y.
            if (isHorizontal)
            {
              x1 = valueY;
              x2 = baseY;
              y1 = startX;
              y2 = endX;
            }
            else
            {
              x1 = startX;
              x2 = endX;
              y1 = valueY;
              y2 = baseY;
            }
            int left = Math.Min(x1, x2);
            int top = Math.Min(y1, y2);
            // SafeAbs keeps the size non-negative whichever edge is larger, so bars below the
            // baseline are handled the same way as bars above it.
            int width = ArrayUtil.SafeAbs(x2 - x1);
            int height = ArrayUtil.SafeAbs(y2 - y1);
            // The source index travels with the bar so later formatting can find the point's own
            // style.
            this.bars.Add(left, top, width, height, i);
            if (hasErrorBars)
            {
              // Error bars attach at the middle of the bar across its width and at its value end.
              this.AddErrorBarPoint(context, i, (startX + endX) / 2, valueY);
            }
            SeriesRenderer.DataLabel label = this.labels.Create(context, point);
            if (label != null)
            {
              DataLabelPosition position = label.Position();
              int labelWidth = label.Width();
              int labelHeight = label.Height();
              int centerX = left + width / 2;
              int centerY = top + height / 2;
              int labelX = centerX - labelWidth / 2;
              int labelY = centerY - labelHeight / 2;
              // Center keeps the label on the middle of the bar. Other positions anchor it to the
              // value end or the base, and after means the label goes on the larger-coordinate
              // side of the anchor. For a column with valueY 100 and baseY 300, OutsideEnd gives
              // after = false and labelY = 100 - spacing - labelHeight, above the bar, while
              // InsideEnd gives after = true and labelY = 100 + spacing.
              if (position != DataLabelPosition.Center)
              {
                int anchor;
                bool after;
                switch (position)
                {
                  case DataLabelPosition.OutsideEnd:
                  anchor = valueY;
                  // For horizontal bars the comparisons include equality, so a bar of zero length
                  // puts the label on the larger-x side.
                  after = (isHorizontal ? (valueY >= baseY) : (valueY > baseY));
                  break;
                  case DataLabelPosition.InsideEnd:
                  anchor = valueY;
                  after = (isHorizontal ? (valueY <= baseY) : (valueY < baseY));
                  break;
                  case DataLabelPosition.InsideBase:
                  anchor = baseY;
                  after = (isHorizontal ? (valueY >= baseY) : (valueY > baseY));
                  break;
                  default:
                  anchor = 0;
                  after = false;
                  break;
                }
                if (isHorizontal)
                {
                  if (after)
                  {
                    labelX = anchor + spacing;
                  }
                  else
                  {
                    labelX = anchor - spacing - labelWidth;
                  }
                }
                else if (after)
                {
                  labelY = anchor + spacing;
                }
                else
                {
                  labelY = anchor - spacing - labelHeight;
                }
              }
              // Each axis's HasRadarLabels flag is mapped to screen x or y according to the
              // orientation, so SetPosition negates manual label offsets along the matching screen
              // axis.
              bool flipX = isHorizontal ? valueReversed : categoryReversed;
              bool flipY = isHorizontal ? categoryReversed : valueReversed;
              label.SetPosition(labelX, labelY, flipX, flipY);
            }
          }
        }
      }

      /// <summary>
      /// Uses the same gating as AreaRenderer: only the Wednesday phase at the Currency edit stage
      /// applies the collected bars.
      /// </summary>
      internal override void ProcessEvent(ChartUpdateContext context)

      {
        if (context.GetDrawingTarget() == Weekday2.Thursday)
        {
          return;
        }
        FormatKind kind = context.GetEditStage();
        if (kind != FormatKind.Currency)
        {
          return;
        }
        bars.ApplyTo(context);
      }

      /// <summary>
      /// Computes the start and end of this series' bar in category units. The bar begins after
      /// half the gap plus one bar width and one overlap shift for each earlier series. Continuing
      /// the two-series example at category 3, series 0 spans 2.714 to 3.0 and series 1 spans 3.0
      /// to 3.286.
      /// </summary>
      private void GetBarRange(double category, out double start, out double end)

      {
        double slotStart = category - 0.5 + this.gapOffset;
        double offset = (this.barWidth + this.overlapOffset) * this.seriesIndex;
        start = slotStart + offset;
        end = start + this.barWidth;
        // For the last series, the end is capped at the slot end, or set to it outright when there
        // is no gap, so a zero gap fills the slot exactly.
        if (this.seriesIndex == this.seriesCount - 1)
        {
          double slotEnd = slotStart + 1.0;
          if (this.gapWidth == 0.0)
          {
            end = slotEnd;
            return;
          }
          end = Math.Min(slotEnd, end);
          return;
        }
        else
        {
          double nextOffset = (this.barWidth + this.overlapOffset) * (this.seriesIndex + 1);
          double nextStart = slotStart + nextOffset;
          // For other series with zero overlap, the end is snapped to the next bar's start so no
          // seam appears from rounding. With negative overlap the later of the two ends is kept,
          // and with positive overlap the earlier.
          if (this.overlap == 0.0)
          {
            end = nextStart;
            return;
          }
          if (this.overlap < 0.0)
          {
            end = Math.Max(nextStart, end);
            return;
          }
          end = Math.Min(nextStart, end);
          return;
        }
      }
    }

    /// <summary>
    /// Places no shapes: DrawPoints only loads the layouts of shown labels, and ProcessEvent draws
    /// nothing.
    /// </summary>
    internal class DataLabelsRenderer : SeriesRenderer.CartesianRenderer

    {
      internal DataLabelsRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    /// <summary>
    /// Same behaviour as DataLabelsRenderer: label layouts are loaded and nothing is rendered.
    /// </summary>
    internal class DataLabelsOnlyRenderer : SeriesRenderer.CartesianRenderer

    {
      internal DataLabelsOnlyRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    /// <summary>
    /// Draws marker series, either as bubbles sized by each point's limit value or as plain markers
    /// that may be linked from point to point.
    /// </summary>
    internal class BubbleRenderer : SeriesRenderer.CartesianRenderer

    {
      private readonly Marker.MarkerList markers;

      internal BubbleRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
        markers = new Marker.MarkerList(this);
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal Marker.MarkerList Drawer()

      {
        return markers;
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        ChartContext chartGroup = ChartGroup();
        ViewMetrics metrics = context.GetRenderOptions();
        ChartLayout.SeriesLayout layout = Layout();
        AxisLayout xAxis = context.GetAxisByType(AxisType.Category);
        AxisLayout yAxis = context.GetAxisByType(AxisType.Value);
        ChartRecords data = SeriesData();
        Position2.PositionList points = Points();
        ChartRecords.ChartRecord.DataPoint.DataPointCollection formatInfo = SeriesFormatInfo();
        bool blanksZero = IsBlanksZero();
        // When the group is not a bubble-series group, the count is reduced through the category
        // axis, as in the other renderers.
        bool allPoints = chartGroup.IsBubbleSeries();
        bool isBubble = chartGroup.IsBubble();
        bool smooth = data.Smooth;
        bool hasErrorBars = HasErrorBars();
        int count = points.GetCount();
        if (!allPoints)
        {
          count = xAxis.GetScaledValue(count);
        }
        bool sizeIsArea = chartGroup.SizeRepresents == SizeRepresents.Area;
        bool showNegativeBubbles = chartGroup.ShowNegativeBubbles;
        double bubbleScale = chartGroup.BubbleScale;
        // Reference size that counts as 100 percent: the layout's maximum when negative bubbles
        // are shown, its minimum otherwise. A reference of zero or less suppresses every bubble.
        double maxSize = showNegativeBubbles ? layout.GetBubbleMax() : layout.GetBubbleMin();
        // Pixel diameter that a bubble of reference size gets before any scaling.
        double baseSize = context.GetQuarterMinSize();
        int lastX = int.MinValue;
        int lastY = int.MinValue;
        int spacing = context.GetLineWidthMedium();
        SeriesStyle lastFormat = null;
        SeriesStyle.MarkerSettings defaultMarker = formatInfo.GetPointLabelPosition().GetMarker();
        LinkFlags firstFlags;
        LinkFlags gapFlags;
        LinkFlags nextFlags;
        // Bubbles are never linked. Other marker series link consecutive points, and a gap is
        // linked across only when blanks are not set to not-plotted.
        if (isBubble)
        {
          firstFlags = LinkFlags.NoneLink;
          gapFlags = LinkFlags.NoneLink;
          nextFlags = LinkFlags.NoneLink;
        }
        else
        {
          firstFlags = LinkFlags.Internal;
          gapFlags = (IsBlanksNotPlotted() ? LinkFlags.NoneLink : LinkFlags.Internal);
          nextFlags = LinkFlags.Internal;
        }
        // Carries the link state into the next plotted point: points that are not drawn set it,
        // and each drawn point resets it to firstFlags.
        LinkFlags flags = firstFlags;
        // Resets the marker list for this pass with the point count and the bubble and smoothing
        // settings.
        markers.Reset(count, isBubble, smooth);
        labels.Reserve(count);
        if (hasErrorBars)
        {
          errorBars.ResetAll(count);
        }
        for (int i = 0; i < count; i++)
        {
          Position2 point = points.GetAt(i);
          // IsSell, IsHold and blank points are not drawn; they only set how the next plotted
          // point connects to the one before.
          if (point.IsSell())
          {
            flags = nextFlags;
          }
          else if (point.IsHold())
          {
            flags = gapFlags;
          }
          else if (point.IsBuy() && !blanksZero)
          {
            flags = gapFlags;
          }
          else
          {
            bool add = false;
            bool visible = false;
            double xValue = point.GetPrice();
            double yValue = point.GetMargin();
            int x = xAxis.ValueToPosition(xValue);
            int y = yAxis.ValueToPosition(yValue);
            int size = 0;
            MarkerStyle marker = MarkerStyle.None;
            if (isBubble)
            {
              marker = MarkerStyle.Circle;
              if (maxSize > 0.0)
              {
                double bubbleSize = point.GetLimit();
                // A negative size is drawn by its magnitude, with the External flag added, only
                // when negative bubbles are shown; otherwise it stays negative and no bubble is
                // added.
                if (bubbleSize < 0.0 & showNegativeBubbles)
                {
                  bubbleSize = Math.Abs(bubbleSize);
                  flags |= LinkFlags.External;
                }
                if (bubbleSize > 0.0)
                {
                  add = true;
                  visible = true;
                  // Size as a percentage of the reference: a bubble size of 5 against a reference
                  // of 10 gives 50.
                  double percent = bubbleSize * 100.0 / maxSize;
                  double diameter = baseSize;
                  // When size stands for area, the diameter grows with the square root of the
                  // percentage, so 50 percent of a 40-pixel base gives about 28 pixels; otherwise
                  // it scales linearly to 20. The chart's bubble scale is then applied in the same
                  // area-based way.
                  if (sizeIsArea)
                  {
                    diameter = ScaleBubble(diameter, percent);
                  }
                  else
                  {
                    diameter = diameter * percent / 100.0;
                  }
                  diameter = ScaleBubble(diameter, bubbleScale);
                  size = (int)diameter;
                }
              }
            }
            else
            {
              SeriesStyle format = formatInfo.GetPointLine(i, false, true, true);
              // A marker is added only when it moves to a new pixel or its format object changes,
              // so a run of coinciding points produces one marker; the skipped points still get
              // error bars.
              if (lastX != x || lastY != y || !ReferenceEquals(lastFormat, format))
              {
                add = true;
                SeriesStyle.MarkerSettings markerFormat;
                if (format != null)
                {
                  markerFormat = format.GetMarker();
                }
                else
                {
                  markerFormat = defaultMarker;
                }
                int markerSize = markerFormat.GetRawSize();
                size = metrics.ToIndent(markerSize);
                marker = markerFormat.GetRawStyle();
                // A marker counts as visible only when both of its values lie within the visible
                // range of their axes.
                visible = (xAxis.IsTickVisible(xValue, true, true) && yAxis.IsTickVisible(yValue, true, true));
                lastX = x;
                lastY = y;
                lastFormat = format;
              }
            }
            if (add)
            {
              // Points outside the axes still enter the list, with no marker style, so links
              // through them are kept, but they get no label.
              if (!visible)
              {
                marker = MarkerStyle.None;
              }
              markers.AddMarker(x, y, size, marker, i, flags);
              if (visible)
              {
                SeriesRenderer.DataLabel label = labels.Create(context, point);
                if (label != null)
                {
                  DataLabelPosition position = label.Position();
                  int labelWidth = label.Width();
                  int labelHeight = label.Height();
                  int labelX = x - labelWidth / 2;
                  int labelY = y - labelHeight / 2;
                  // Labels beside the marker sit half the marker size plus the medium line width
                  // away from its centre; any other position keeps the label centred on the point.
                  int distance = size / 2 + spacing;
                  switch (position)
                  {
                    case DataLabelPosition.Above:
                    labelY = y - distance - labelHeight;
                    break;
                    case DataLabelPosition.Below:
                    labelY = y + distance;
                    break;
                    case DataLabelPosition.Left:
                    labelX = x - distance - labelWidth;
                    break;
                    case DataLabelPosition.Right:
                    labelX = x + distance;
                    break;
                  }
                  label.MoveTo(labelX, labelY);
                }
              }
            }
            if (hasErrorBars)
            {
              AddErrorBarPoint(context, i, x, y);
            }
            // A drawn point restores the normal link state, so a gap affects only the connection
            // into the next drawn point.
            flags = firstFlags;
          }
        }
      }

      /// <summary>
      /// Unlike the other shape renderers, this does not skip the Thursday phase, so at the
      /// Currency edit stage markers are drawn in both the Wednesday and Thursday passes.
      /// </summary>
      internal override void ProcessEvent(ChartUpdateContext context)

      {
        FormatKind kind = context.GetEditStage();
        if (kind != FormatKind.Currency)
        {
          return;
        }
        markers.DrawMarkers(context);
      }

      /// <summary>
      /// Scales a diameter so that the circle's area changes by the given percentage; the result is
      /// the truncated input times the square root of percent / 100. For 40 and 25 percent, a
      /// radius of 20 gives sqrt(400 × 25 / 100) × 2 = 20. At exactly 100 the input is returned
      /// untouched and not truncated.
      /// </summary>
      private double ScaleBubble(double size, double percent)

      {
        if (percent != 100.0)
        {
          size = (int)size;
          double radius = size / 2.0;
          size = Math.Sqrt(3.141592653589793 * MathHelper.Power(radius, 2.0) * percent / 100.0 / 3.141592653589793) * 2.0;
        }
        return size;
      }
    }

    /// <summary>
    /// Draws a single pie from the series values, giving each slice a sweep proportional to its
    /// absolute value's share of the series' absolute total.
    /// </summary>
    internal class PieRenderer : SeriesRenderer.CartesianRenderer

    {
      private readonly ShapeDrawItem.ShapeBatch slices;

      internal PieRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
        slices = new ShapeDrawItem.ShapeBatch(this);
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal ShapeDrawItem.ShapeBatch Drawer()

      {
        return slices;
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        ChartContext chartGroup = this.ChartGroup();
        ChartRecords data = this.SeriesData();
        Position2.PositionList points = this.Points();
        ChartRecords.ChartRecord.DataPoint.DataPointCollection formatInfo = this.SeriesFormatInfo();
        bool blanksZero = this.IsBlanksZero();
        // The pie is centred in the builder's secondary bounds, and its radius is half their
        // width.
        IntRectangle bounds = this.Options().GetSecondaryBounds();
        int centerX = (bounds.GetX() + bounds.GetRight()) / 2;
        int centerY = (bounds.GetY() + bounds.GetBottom()) / 2;
        int radius = ArrayUtil.SafeAbs(centerX - bounds.GetX());
        // Series explosion shrinks the pie so exploded slices still fit: with explosion 25, scale
        // is 1 / 1.25 = 0.8 and a 100-pixel radius becomes 80.
        double explosion = data.Explosion;
        double whole = 1.0;
        double extra = explosion * 0.01;
        double total = whole + extra;
        double scale = 1.0 / total;
        int pieRadius = (int)(radius * scale);
        int diameter = pieRadius * 2;
        int count = points.GetCount();
        double sum = 0.0;
        // A zero or negative absolute sum sets count to zero, so no slices or labels are produced
        // and the sum is never used as a divisor.
        if (count > 0)
        {
          sum = this.Series().GetCategorySource().AbsSum();
          if (sum <= 0.0)
          {
            count = 0;
          }
        }
        // Slices start at the chart's first-slice angle minus 90 degrees, and each slice begins
        // where the previous one ended.
        float angle = (float)((double)chartGroup.FirstSliceAngle - 90.0);
        this.slices.ResetCapacity(count);
        this.labels.Reserve(count);
        for (int i = 0; i < count; i++)
        {
          Position2 point = points.GetAt(i);
          if (point.IsClosed() || (point.IsBuy() && blanksZero))
          {
            // With values 25 and 75 the sum is 100, so the sweeps are 90 and 270 degrees; negative
            // values count by their magnitude.
            float sweep = (float)(Math.Abs(point.GetMargin()) / sum * 360.0);
            int sliceX;
            int sliceY;
            // A per-point explosion moves the slice centre outward along the slice's middle angle,
            // by explodePercent percent of the scaled radius.
            int explodePercent = formatInfo.GetPointLineSet(i).GetExplosion().GetAmount();
            if (explodePercent > 0)
            {
              double distance = explodePercent / 100.0 * scale;
              this.GetPointOnArc(distance, radius, angle, (double)sweep, centerX, centerY, out sliceX, out sliceY);
            }
            else
            {
              sliceX = centerX;
              sliceY = centerY;
            }
            int left = sliceX - pieRadius;
            int top = sliceY - pieRadius;
            // A zero diameter adds no shape, but a label is still created for the slice.
            if (diameter > 0)
            {
              this.slices.AddShape(left, top, diameter, diameter, angle, sweep, i);
            }
            SeriesRenderer.DataLabel label = this.labels.Create(context, point);
            if (label != null)
            {
              label.Position();
              int labelWidth = label.Width();
              int labelHeight = label.Height();
              // Labels sit halfway out along the middle of the slice, measured from the slice's
              // own centre, which may be exploded.
              double labelDistance = 0.5 * scale;
              int labelCenterX;
              int labelCenterY;
              this.GetPointOnArc(labelDistance, radius, (double)angle, (double)sweep, sliceX, sliceY, out labelCenterX, out labelCenterY);
              int labelX = labelCenterX - labelWidth / 2;
              int labelY = labelCenterY - labelHeight / 2;
              label.MoveTo(labelX, labelY);
            }
            // Only plotted points advance the angle, so skipped points leave no empty wedge.
            angle += sweep;
          }
        }
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
        if (context.GetDrawingTarget() == Weekday2.Thursday)
        {
          return;
        }
        FormatKind kind = context.GetEditStage();
        if (kind != FormatKind.Currency)
        {
          return;
        }
        slices.RenderShapes(context);
      }

      /// <summary>
      /// Returns the point at fraction × radius from the centre, in the direction of the arc's
      /// middle. The angle is mirrored as 360 minus the mid-angle and y is subtracted. With start
      /// -90 and sweep 90, the mid-angle is -45 and degrees is 405, so a distance of 50 lands about
      /// 35 pixels right of and 35 pixels above the centre.
      /// </summary>
      private void GetPointOnArc(double fraction, double radius, double startAngle, double sweep, int centerX, int centerY, out int x, out int y)

      {
        double distance = fraction * radius;
        double degrees = 360.0 - (startAngle + sweep / 2.0);
        double radians = 3.141592653589793 * degrees / 180.0;
        double sin = Math.Sin(radians);
        double cos = Math.Cos(radians);
        x = centerX + (int)(distance * cos);
        y = centerY - (int)(distance * sin);
      }
    }

    /// <summary>
    /// Adds a helper that centres a data label on a given point; the radar line renderers below use
    /// it.
    /// </summary>
    internal abstract class LabelPlacingRenderer : SeriesRenderer.CartesianRenderer

    {
      internal LabelPlacingRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      /// <summary>
      /// Creates the label for the point, if it has one, and centres it on (x, y).
      /// </summary>
      private void PlaceLabel(ChartUpdateContext context, Position2 point, int x, int y)

      {
        SeriesRenderer.DataLabel label = this.labels.Create(context, point);
        if (label != null)
        {
          label.Position();
          int labelWidth = label.Width();
          int labelHeight = label.Height();
          int labelX = x - labelWidth / 2;
          int labelY = y - labelHeight / 2;
          label.MoveTo(labelX, labelY);
        }
      }

      /// <summary>
      /// Draws a radar series as one outline through every plotted point; the radar value axis
      /// gives each point's pixel and label positions.
      /// </summary>
      internal class LineRenderer : SeriesRenderer.CartesianRenderer.LabelPlacingRenderer

      {
        private readonly AreaPolygon.PolygonBatch drawer;

        internal LineRenderer(SeriesRenderer.RendererGroup group) : base(group)

        {
          drawer = new AreaPolygon.PolygonBatch(this);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal AreaPolygon.PolygonBatch LineDrawer()

        {
          return drawer;
        }

        internal override void DrawPoints(ChartUpdateContext context)

        {
          this.ChartGroup();
          RenderContext renderContext = context.GetRenderer();
          AxisLayout.RadarAxisLayout axis = context.GetValueAxisData();
          Position2.PositionList points = this.Points();
          bool blanksZero = this.IsBlanksZero();
          int count = points.GetCount();
          // Every plotted point goes into a single list, so points that are not plotted are
          // skipped rather than breaking the outline.
          List<GridPoint> line = context.GetPooledShapeList(0, count);
          this.drawer.ResetCapacity(1);
          this.labels.Reserve(count);
          for (int i = 0; i < count; i++)
          {
            Position2 point = points.GetAt(i);
            if (point.IsClosed() | blanksZero)
            {
              double value = point.GetMargin();
              int x;
              int y;
              int labelX;
              int labelY;
              // The radar axis lays out both the vertex and the label anchor from the point's
              // index and value.
              axis.LayoutRadarLabel(renderContext, i, value, out x, out y, out labelX, out labelY);
              line.Add(new GridPoint(x, y));
              this.PlaceLabel(context, point, labelX, labelY);
            }
          }
          this.drawer.AddOutline(line);
        }

        internal override void ProcessEvent(ChartUpdateContext context)

        {
          if (context.GetDrawingTarget() == Weekday2.Thursday)
          {
            return;
          }
          FormatKind kind = context.GetEditStage();
          if (kind != FormatKind.Currency)
          {
            return;
          }
          drawer.Render(context);
        }
      }

      /// <summary>
      /// Draws a radar series as linked markers, closing the loop back to the first point when the
      /// series has one value per radar category.
      /// </summary>
      internal class LineMarkerRenderer : SeriesRenderer.CartesianRenderer.LabelPlacingRenderer

      {
        private readonly Marker.MarkerList markers;

        internal LineMarkerRenderer(SeriesRenderer.RendererGroup group) : base(group)

        {
          markers = new Marker.MarkerList(this);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Marker.MarkerList MarkerDrawer()

        {
          return markers;
        }

        internal override void DrawPoints(ChartUpdateContext context)

        {
          this.ChartGroup();
          RenderContext renderContext = context.GetRenderer();
          ViewMetrics metrics = context.GetRenderOptions();
          AxisLayout.RadarAxisLayout axis = context.GetValueAxisData();
          ChartRecords data = this.SeriesData();
          Position2.PositionList points = this.Points();
          ChartRecords.ChartRecord.DataPoint.DataPointCollection formatInfo = this.SeriesFormatInfo();
          bool blanksZero = this.IsBlanksZero();
          bool smooth = data.Smooth;
          int count = points.GetCount();
          bool closeLoop;
          // When the point count equals the radar axis' series count, one extra step is added that
          // revisits index 0, so the link returns to the starting vertex.
          if (closeLoop = (count == axis.RadarSeriesCount()))
          {
            count++;
          }
          SeriesStyle.MarkerSettings defaultMarker = formatInfo.GetPointLabelPosition().GetMarker();
          LinkFlags firstFlags = LinkFlags.Internal;
          LinkFlags gapFlags = this.IsBlanksNotPlotted() ? LinkFlags.NoneLink : LinkFlags.Internal;
          LinkFlags nextFlags = LinkFlags.Internal;
          LinkFlags flags = firstFlags;
          this.markers.Reset(count, false, smooth);
          this.labels.Reserve(count);
          for (int i = 0; i < count; i++)
          {
            // The closing step reuses point 0 but gets no marker and no label, so the first vertex
            // is not drawn twice.
            bool isClosing = closeLoop && i == count - 1;
            int index = isClosing ? 0 : i;
            Position2 point = points.GetAt(index);
            if (point.IsSell())
            {
              flags = nextFlags;
            }
            else if (point.IsHold())
            {
              flags = gapFlags;
            }
            else if (point.IsBuy() && !blanksZero)
            {
              flags = gapFlags;
            }
            else
            {
              double value = point.GetMargin();
              int x;
              int y;
              int labelX;
              int labelY;
              axis.LayoutRadarLabel(renderContext, index, value, out x, out y, out labelX, out labelY);
              int size;
              MarkerStyle marker;
              if (isClosing)
              {
                size = 0;
                marker = MarkerStyle.None;
              }
              else
              {
                SeriesStyle format = formatInfo.GetPointLine(index, false, true, true);
                SeriesStyle.MarkerSettings markerFormat;
                if (format != null)
                {
                  markerFormat = format.GetMarker();
                }
                else
                {
                  markerFormat = defaultMarker;
                }
                int markerSize = markerFormat.GetRawSize();
                size = metrics.ToIndent(markerSize);
                marker = markerFormat.GetRawStyle();
                // Points outside the axis' visible range keep their link but lose their marker and
                // label.
                if (axis.IsTickVisible(value, false, true))
                {
                  this.PlaceLabel(context, point, labelX, labelY);
                }
                else
                {
                  marker = MarkerStyle.None;
                }
              }
              // The closing step is added with index 0, so the marker list refers back to the
              // first point.
              markers.AddMarker(x, y, size, marker, index, flags);
              flags = firstFlags;
            }
          }
        }

        internal override void ProcessEvent(ChartUpdateContext context)

        {
          if (context.GetDrawingTarget() == Weekday2.Thursday)
          {
            return;
          }
          FormatKind kind = context.GetEditStage();
          if (kind != FormatKind.Currency)
          {
            return;
          }
          markers.DrawMarkers(context);
        }
      }
    }
  }

  /// <summary>
  /// Base for renderers that do not use cartesian axes; each subclass below only loads label
  /// layouts and renders nothing in ProcessEvent.
  /// </summary>
  internal abstract class NonCartesianRenderer : SeriesRenderer

  {
    internal NonCartesianRenderer(SeriesRenderer.RendererGroup group) : base(group)

    {
    }

    internal class PlainRenderer : SeriesRenderer.NonCartesianRenderer

    {
      internal PlainRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        this.RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    internal class HiddenRenderer : SeriesRenderer.NonCartesianRenderer

    {
      internal HiddenRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        this.RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    internal class ShadowRenderer : SeriesRenderer.NonCartesianRenderer

    {
      internal ShadowRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        this.RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    internal class ContourRenderer : SeriesRenderer.NonCartesianRenderer

    {
      internal ContourRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        this.RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    internal class SurfaceRenderer : SeriesRenderer.NonCartesianRenderer

    {
      internal SurfaceRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        this.RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }

    internal class WireframeRenderer : SeriesRenderer.NonCartesianRenderer

    {
      internal WireframeRenderer(SeriesRenderer.RendererGroup group) : base(group)

      {
      }

      internal override void DrawPoints(ChartUpdateContext context)

      {
        this.RefreshLabelLayouts();
      }

      internal override void ProcessEvent(ChartUpdateContext context)

      {
      }
    }
  }

  /// <summary>
  /// Owns the renderers of one plot. It builds them from the series layout, runs the measuring and
  /// phased passes over them, and records whether any series has plus or minus error bars or
  /// trendlines.
  /// </summary>
  internal class RendererGroup

  {
    private readonly SeriesRenderer2 plot;

    private readonly List<SeriesRenderer> renderers;

    /// <summary>
    /// Summary flags, reset at the start of Build and set as soon as any renderer reports error
    /// bars of that kind or trendlines.
    /// </summary>
    private bool hasPlusErrorBars;

    private bool hasMinusErrorBars;

    private bool hasTrendLines;

    internal RendererGroup(SeriesRenderer2 plot)

    {
      this.plot = plot;
      this.renderers = new List<SeriesRenderer>();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SeriesRenderer GetRenderer(int index)

    {
      return this.renderers[index];
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ChartContext ChartGroup()

    {
      return Plot().GetSeries();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SeriesRenderer2 Plot()

    {
      return this.plot;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ChartKind GetChartKind()

    {
      return Plot().GetChartKind();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ChartLayout.SeriesLayout Layout()

    {
      return Plot().GetSeriesInfo();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Count()

    {
      return this.renderers.Count;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasRenderers()

    {
      return Count() > 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ChartBuilder Options()

    {
      return Plot().GetChart();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasPlusErrorBars()

    {
      return this.hasPlusErrorBars;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasMinusErrorBars()

    {
      return this.hasMinusErrorBars;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasTrendLines()

    {
      return this.hasTrendLines;
    }

    /// <summary>
    /// Rebuilds the renderer list from scratch. Pie and Pie3D stop after the first series item, so
    /// only one pie is drawn however many series the layout holds. Each renderer is initialised
    /// with its series item before its collections are inspected.
    /// </summary>
    internal void Build()

    {
      this.renderers.Clear();
      this.hasMinusErrorBars = false;
      this.hasPlusErrorBars = false;
      this.hasTrendLines = false;
      bool firstOnly = false;
      ChartKind kind = GetChartKind();
      if (kind == ChartKind.Pie || kind == ChartKind.Pie3D)
      {
        firstOnly = true;
      }
      ChartLayout.SeriesItemLayout.SeriesItemCollection seriesList = Layout().GetItems();
      int count = seriesList.GetCount();
      for (int i = 0; i < count; i++)
      {
        ChartLayout.SeriesItemLayout series = seriesList.GetItem(i);
        // The plot decides which renderer subclass is created. Initialize is private to
        // SeriesRenderer, but it is reachable here because RendererGroup is nested inside it.
        SeriesRenderer renderer = Plot().CreatePainter();
        renderer.Initialize(series);
        if (renderer.HasErrorBars())
        {
          if (renderer.ErrorBars().HasPlus())
          {
            this.hasPlusErrorBars = true;
          }
          if (renderer.ErrorBars().HasMinus())
          {
            this.hasMinusErrorBars = true;
          }
        }
        if (renderer.HasTrendLines())
        {
          this.hasTrendLines = true;
        }
        this.renderers.Add(renderer);
        if (firstOnly)
        {
          break;
        }
      }
    }

    /// <summary>
    /// Measuring pass: runs each renderer's Draw in list order.
    /// </summary>
    internal void DrawAll(ChartUpdateContext context)

    {
      int count = this.renderers.Count;
      for (int i = 0; i < count; i++)
      {
        this.renderers[i].Draw(context);
      }
    }

    /// <summary>
    /// Sets the phase on the shared context before the loop, so every renderer's Process, and the
    /// error bars and ProcessEvent it calls, see the same drawing target.
    /// </summary>
    internal void ProcessAll(ChartUpdateContext context, Weekday2 phase)

    {
      context.SetDrawingTarget(phase);
      int count = this.renderers.Count;
      for (int i = 0; i < count; i++)
      {
        this.renderers[i].Process(context);
      }
    }
  }

  /// <summary>
  /// Used by multiple renderers to draw data labels for each series item.
  /// </summary>

  internal class DataLabel: LayoutElement

  {

    /// <summary>
    /// Per-renderer list of the labels created during the current DrawPoints; the Sunday phase
    /// applies fill and line formatting to exactly these.
    /// </summary>
    internal class DataLabelCollection

    {
      private readonly SeriesRenderer owner;

      private readonly List<SeriesRenderer.DataLabel> items;

      internal DataLabelCollection(SeriesRenderer owner)

      {
        this.owner = owner;
        this.items = new List<SeriesRenderer.DataLabel>();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal ChartLayoutController ChartOwner()

      {
        return GetOwner().Owner();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal int Count()

      {
        return this.items.Count;
      }

      /// <summary>
      /// Empties the list and sets its capacity to the expected point count; each DrawPoints calls
      /// it first, so labels from a previous pass are dropped.
      /// </summary>
      internal void Reserve(int capacity)

      {
        Clear();
        this.items.Capacity = capacity;
      }

      /// <summary>
      /// Returns a <see cref="SeriesRenderer.DataLabel"/> that represents a data label for the given series
      /// item and sets up the parent and offsets as appropriate.  Returns 'null' if there
      /// is no data label for the given series item.
      /// </summary>

      internal SeriesRenderer.DataLabel Create(ChartUpdateContext context, Position2 point)

      {
        // The point's GetAsk value, truncated to an int, is the index used to look up its label
        // settings and formatting.
        int index = (int)point.GetAsk();
        SeriesRenderer.DataLabel label = null;
        ChartRecords.ChartRecord.DataPoint.DataPointCollection formatInfo = GetOwner().SeriesFormatInfo();
        ChartRecords.DataLabelBase labelInfo = formatInfo.GetPointLabelAt(index);
        if (labelInfo != null)
        {
          if (labelInfo.IsShown())
          {
            // The layout is loaded for every shown label, even when no label object ends up being
            // created.
            labelInfo.GetTextOptions().LoadLayout();
            global::DataLabel labelFormat = labelInfo.GetContext();
            ITextFrame textFrame = null;
            string text = null;
            Color color = Colors.Empty;
            // Text comes from one of three sources: built from the label format, possibly with a
            // fill color, when IsDeleted is true; a text frame when IsAutoTitle is true; otherwise
            // resolved plain text.
            if (labelInfo.IsDeleted())
            {
              text = formatInfo.BuildPointLabelText(labelFormat, index, out color);
            }
            else
            {
              if (labelInfo.IsAutoTitle())
              {
                textFrame = labelInfo.GetBodyProperties();
              }
              else
              {
                text = labelInfo.ResolveText(false);
              }
            }
            // No label object is made when there is neither text nor a text frame, and callers
            // then receive null.
            if (!string.IsNullOrEmpty(text) || textFrame != null)
            {
              label = new SeriesRenderer.DataLabel(this);
              label.Bind(labelInfo, index);
              RenderContext renderContext = context.GetRenderer();
              int rotation = labelInfo.GetTextRotation();
              // The size limits for the text come from the update context.
              int maxWidth = context.GetMinorHeightShare();
              int maxHeight = context.GetHalfPlotWidth();
              if (textFrame != null)
              {
                label.ApplyTextFrameLayout(renderContext, textFrame, rotation, maxWidth, maxHeight, TitleFlags.flag_6);
              }
              else
              {
                IFont font = labelFormat.GetFont();
                label.ApplyFontLayout(renderContext, font, text, rotation, maxWidth, maxHeight, TitleFlags.flag_6);
                // A color returned by the text builder becomes the label fill; an empty color
                // leaves the fill unchanged.
                if (!color.IsEmpty)
                {
                  label.set_FillColor(color);
                }
              }
              // Only labels that are returned are kept, so ApplyFormatting touches each created
              // label exactly once.
              this.items.Add(label);
            }
          }
        }
        return label;
      }

      /// <summary>
      /// Applies fill and line to each collected label, using the point's own label format when it
      /// has one and the series default otherwise. When there is no default either, null fill and
      /// line formats are passed on.
      /// </summary>
      internal void ApplyFormatting(ChartUpdateContext context)

      {
        int count = this.Count();
        if (count > 0)
        {
          ChartRecords.ChartRecord.DataPoint.DataPointCollection formatInfo = this.owner.SeriesFormatInfo();
          IChartFormat defaultChartFormat = formatInfo.GetPointLabelFormat();
          IFillFormat defaultFill = (defaultChartFormat != null) ? defaultChartFormat.Fill : null;
          ILineFormat defaultLine = (defaultChartFormat != null) ? defaultChartFormat.Line : null;
          int i = 0;
          while (i < count)
          {
            SeriesRenderer.DataLabel label = this.items[i];
            IFillFormat fillFormat;
            ILineFormat lineFormat;
            IChartFormat chartFormat = formatInfo.GetPointLabelFormatAt(label.Index());
            if (chartFormat != null)
            {
              fillFormat = chartFormat.Fill;
              lineFormat = chartFormat.Line;
            }
            else
            {
              fillFormat = defaultFill;
              lineFormat = defaultLine;
            }
            label.ApplyFillAndLine(context, fillFormat, lineFormat);
            i++;
          }
        }
      }

      [System.Runtime.CompilerServices.SpecialName]
      private SeriesRenderer GetOwner()

      {
        return this.owner;
      }

      private void Clear()

      {
        this.items.Clear();
      }
    }

    /// <summary>
    /// The collection links the label back to its renderer and, through it, to the layout
    /// controller.
    /// </summary>
    private readonly SeriesRenderer.DataLabel.DataLabelCollection collection;

    /// <summary>
    /// Set by Bind right after construction; Position, SetPosition and ApplyFormatting read these
    /// two fields.
    /// </summary>
    private ChartRecords.DataLabelBase info;

    private int index;

    internal DataLabel(SeriesRenderer.DataLabel.DataLabelCollection collection)

    {
      this.collection = collection;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal DataLabelPosition Position()

    {
      // Reads the label's effective position from its settings, so it is valid only after Bind.
      return Info().GetEffectivePosition(false);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override ElementKind GetElementKind()

    {
      return ElementKind.const_22;
    }

    internal void MoveTo(int x, int y)

    {
      this.SetPosition(x, y, false, false);
    }

    /// <summary>
    /// Places the label at (x, y) and then adds any manual offset stored in the label's layout.
    /// Offsets are fractions of the plot width and bottom limit: a left of 0.1 on a 500-pixel width
    /// shifts the label by 50 pixels, or by -50 when flipX is set.
    /// </summary>
    internal void SetPosition(int x, int y, bool flipX, bool flipY)

    {
      ChartLayoutController controller = Controller();
      ElementLayout layout = Info().GetTextOptions();
      if (!layout.IsAutoPosition())
      {
        double left = layout.GetLeft();
        double top = layout.GetTop();
        if (flipX)
        {
          left = -left;
        }
        if (flipY)
        {
          top = -top;
        }
        x += (int)(left * controller.PlotWidth());
        y += (int)(top * controller.BottomLimit());
      }
      this.SetLeft(x);
      this.SetTop(y);
      // Applies the final placement through the chart's layout controller.
      controller.ApplyLayout(this);
    }

    internal void Bind(ChartRecords.DataLabelBase info, int index)

    {
      this.info = info;
      this.index = index;
    }

    [System.Runtime.CompilerServices.SpecialName]
    protected override ChartElementKind GetKind()

    {
      return ChartElementKind.DataLabels;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private ChartLayoutController Controller()

    {
      return this.collection.ChartOwner();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private ChartRecords.DataLabelBase Info()

    {
      return this.info;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private int Index()

    {
      return this.index;
    }
  }

  /// <summary>
  /// One error-bar definition of a series; it collects line segments during the measuring pass and
  /// strokes them in its own phase.
  /// </summary>
  internal class ErrorBar

  {

    internal class ErrorBarCollection

    {
      private readonly SeriesRenderer owner;

      private readonly List<SeriesRenderer.ErrorBar> items;

      private bool hasPlus;

      private bool hasMinus;

      internal ErrorBarCollection(SeriesRenderer owner)

      {
        this.owner = owner;
        this.items = new List<SeriesRenderer.ErrorBar>();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal int Count()

      {
        return this.items.Count;
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal List<SeriesRenderer.ErrorBar> Items()

      {
        return this.items;
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal ChartLayout.SeriesItemLayout Info()

      {
        return this.owner.Series();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal SeriesRenderer Owner()

      {
        return this.owner;
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal bool HasPlus()

      {
        return this.hasPlus;
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal bool HasMinus()

      {
        return this.hasMinus;
      }

      /// <summary>
      /// Creates one ErrorBar for each layout entry and records whether any falls in the Monday or
      /// Tuesday phase. HasPlus and HasMinus report those flags, and RendererGroup combines them
      /// into its summary.
      /// </summary>
      internal void Build()

      {
        this.hasMinus = false;
        this.hasPlus = false;
        ChartLayout.SeriesItemLayout.ErrorBarLayout.ErrorBarLayoutCollection infos = this.Info().GetErrorBars();
        int count = infos.GetCount();
        int i = 0;
        while (i < count)
        {
          ChartLayout.SeriesItemLayout.ErrorBarLayout info = infos.GetItem(i);
          SeriesRenderer.ErrorBar errorBar = new SeriesRenderer.ErrorBar(this);
          errorBar.Bind(info);
          switch (errorBar.Direction())
          {
            case Weekday2.Monday:
            this.hasPlus = true;
            break;
            case Weekday2.Tuesday:
            this.hasMinus = true;
            break;
          }
          this.items.Add(errorBar);
          i++;
        }
      }

      /// <summary>
      /// Adds the point to each error bar; each bar appends at most one segment for it.
      /// </summary>
      internal void DrawAll(ChartUpdateContext context, int index, int x, int y)

      {
        int count = this.Count();
        int i = 0;
        while (i < count)
        {
          this.items[i].AddPoint(context, index, x, y);
          i++;
        }
      }

      /// <summary>
      /// Called for both the Monday and Tuesday phases; each bar checks the current phase itself.
      /// </summary>
      internal void DrawCaps(ChartUpdateContext context)

      {
        int count = this.Count();
        int i = 0;
        while (i < count)
        {
          this.items[i].DrawEndCaps(context);
          i++;
        }
      }

      /// <summary>
      /// Clears every bar's segments and sentinels; DrawPoints calls it before adding any points.
      /// </summary>
      internal void ResetAll(int capacity)

      {
        int count = this.Count();
        int i = 0;
        while (i < count)
        {
          this.items[i].Reset(capacity);
          i++;
        }
      }
    }

    private readonly SeriesRenderer.ErrorBar.ErrorBarCollection collection;

    /// <summary>
    /// Pixel-space segments, at most one per plotted point, with consecutive duplicates removed.
    /// </summary>
    private readonly Span.SpanList segments;

    private ChartLayout.SeriesItemLayout.ErrorBarLayout info;

    private Weekday2 direction;

    private bool alongValue;

    private bool swapAxes;

    /// <summary>
    /// End points of the last segment added. Reset sets them to int.MinValue so the first segment
    /// is never taken for a duplicate.
    /// </summary>
    private int lastX1;

    private int lastY1;

    private int lastX2;

    private int lastY2;

    internal ErrorBar(SeriesRenderer.ErrorBar.ErrorBarCollection collection)

    {
      this.collection = collection;
      this.segments = new Span.SpanList();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int SegmentCount()

    {
      return this.segments.GetCount();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal Weekday2 Direction()

    {
      return this.direction;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private ChartRecords.SeriesFormatting Formatting()

    {
      return this.info.GetErrorBarSpec();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private SeriesRenderer Owner()

    {
      return this.collection.Owner();
    }

    /// <summary>
    /// Before and At positions make the bar vary along the category axis, while After and Beyond
    /// make it vary along the value axis. The drawing phase is Tuesday only for value-direction
    /// bars on a chart that is not a horizontal bar chart; every other combination draws in Monday.
    /// </summary>
    private void Bind(ChartLayout.SeriesItemLayout.ErrorBarLayout info)

    {
      this.info = info;
      switch (this.info.GetErrorBarSpec().GetPosition())
      {
        case Position3.Before:
        case Position3.At:
        this.alongValue = false;
        break;
        case Position3.After:
        case Position3.Beyond:
        this.alongValue = true;
        break;
      }
      // Horizontal bar groups swap x and y for every segment this bar produces.
      this.swapAxes = Owner().ChartGroup().IsHorizontalBar();
      if (this.alongValue && !this.swapAxes)
      {
        this.direction = Weekday2.Tuesday;
        return;
      }
      this.direction = Weekday2.Monday;
    }

    /// <summary>
    /// Turns the point's error range into one segment. Only ranges whose alignment is Start produce
    /// one. The varying coordinate is replaced by the pixel positions of low and high, the other
    /// stays at the point, and the pair is swapped for horizontal bar charts.
    /// </summary>
    private void AddPoint(ChartUpdateContext context, int index, int x, int y)

    {
      double low;
      double high;
      Alignment2 alignment;
      // Looks up the low and high ends for this point's index; the alignment decides whether the
      // point has a range at all.
      this.info.GetErrorRange(index, out low, out high, out alignment);
      if (alignment == Alignment2.Start)
      {
        int endX = x;
        int endY = y;
        if (this.alongValue)
        {
          y = context.GetValueIndexAt(low);
          endY = context.GetValueIndexAt(high);
        }
        else
        {
          x = context.GetCategoryIndexAt(low);
          endX = context.GetCategoryIndexAt(high);
        }
        if (this.swapAxes)
        {
          int temp = x;
          x = y;
          y = temp;
          int endTemp = endX;
          endX = endY;
          endY = endTemp;
        }
        // Consecutive identical segments are added once, but the last-segment fields are updated
        // either way.
        if (this.lastX1 != x || this.lastY1 != y || this.lastX2 != endX || this.lastY2 != endY)
        {
          this.segments.Add(x, y, endX, endY);
        }
        this.lastX1 = x;
        this.lastY1 = y;
        this.lastX2 = endX;
        this.lastY2 = endY;
      }
    }

    /// <summary>
    /// Draws only when the current phase matches this bar's direction. The Cap end style draws the
    /// segments with the thin line width passed as a shift; any other style draws them plainly.
    /// </summary>
    internal void DrawEndCaps(ChartUpdateContext context)

    {
      if (context.GetDrawingTarget() == this.Direction())
      {
        RenderContext renderContext = context.GetRenderer();
        ChartRecords.SeriesFormatting formatting = this.Formatting();
        LineStyle2 line = context.GetChartLineStyle(formatting.GetFormat());
        if (formatting.GetEndStyle() == EndStyleCap.Cap)
        {
          this.segments.DrawShifted(renderContext, line, context.GetLineWidthThin());
          return;
        }
        else
        {
          this.segments.DrawAll(renderContext, line);
        }
      }
    }

    private void Reset(int capacity)

    {
      this.segments.ClearAndSetCapacity(capacity);
      this.lastX1 = int.MinValue;
      this.lastY1 = int.MinValue;
      this.lastX2 = int.MinValue;
      this.lastY2 = int.MinValue;
    }
  }

  /// <summary>
  /// One fitted trendline of a series. BuildCurve samples the fit into pixel points and places the
  /// optional label, then the Friday and Saturday phases stroke the curve and format the label.
  /// </summary>
  internal class TrendLine

  {

    internal class TrendLineCollection

    {
      private readonly SeriesRenderer owner;

      private readonly List<SeriesRenderer.TrendLine> items;

      internal TrendLineCollection(SeriesRenderer owner)

      {
        this.owner = owner;
        this.items = new List<SeriesRenderer.TrendLine>();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal ChartLayoutController Sheet()

      {
        return this.Owner().Owner();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal int Count()

      {
        return this.items.Count;
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal ChartLayout.SeriesItemLayout Info()

      {
        return this.owner.Series();
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal SeriesRenderer Owner()

      {
        return this.owner;
      }

      /// <summary>
      /// Only layouts that report a fit get a TrendLine; the rest are skipped without a
      /// placeholder.
      /// </summary>
      internal void Build()

      {
        ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection infos = this.Info().GetTrendlines();
        int count = infos.GetCount();
        int i = 0;
        while (i < count)
        {
          ChartLayout.SeriesItemLayout.TrendlineLayout info = infos.GetItem(i);
          if (info.HasFit())
          {
            SeriesRenderer.TrendLine trendLine = new SeriesRenderer.TrendLine(this);
            trendLine.Bind(info);
            this.items.Add(trendLine);
          }
          i++;
        }
      }

      /// <summary>
      /// Measuring pass: rebuilds each curve and label from the current axes.
      /// </summary>
      internal void DrawLines(ChartUpdateContext context)

      {
        int count = this.Count();
        int i = 0;
        while (i < count)
        {
          this.items[i].BuildCurve(context);
          i++;
        }
      }

      /// <summary>
      /// Friday phase: strokes each curve built by DrawLines.
      /// </summary>
      internal void DrawLabels(ChartUpdateContext context)

      {
        int count = this.Count();
        int i = 0;
        while (i < count)
        {
          this.items[i].DrawLine(context);
          i++;
        }
      }

      /// <summary>
      /// Saturday phase: applies fill and line to each trendline label that BuildCurve kept.
      /// </summary>
      internal void DrawFills(ChartUpdateContext context)

      {
        int count = this.Count();
        int i = 0;
        while (i < count)
        {
          this.items[i].DrawLabelFill(context);
          i++;
        }
      }
    }

    /// <summary>
    /// Layout element for a trendline's text label; it is reused across builds, and only its info
    /// is replaced.
    /// </summary>
    private class TrendLabel: LayoutElement

    {
      private readonly SeriesRenderer.TrendLine owner;

      private ChartRecords.DataLabelBase info;

      internal TrendLabel(SeriesRenderer.TrendLine owner)

      {
        this.owner = owner;
      }

      [System.Runtime.CompilerServices.SpecialName]
      internal override ElementKind GetElementKind()

      {
        return ElementKind.const_22;
      }

      internal void SetInfo(ChartRecords.DataLabelBase info)

      {
        this.info = info;
      }

      [System.Runtime.CompilerServices.SpecialName]
      protected override ChartElementKind GetKind()

      {
        return ChartElementKind.TrendlineLabel;
      }
    }

    private readonly SeriesRenderer.TrendLine.TrendLineCollection collection;

    private ChartLayout.SeriesItemLayout.TrendlineLayout info;

    private SeriesRenderer.TrendLine.TrendLabel label;

    /// <summary>
    /// xAxis, yAxis and curve are valid only while BuildCurve runs, because its finally block
    /// clears them; TryGetPoint must not be called outside it.
    /// </summary>
    private AxisLayout xAxis;

    private AxisLayout yAxis;

    private Matrix2 curve;

    /// <summary>
    /// Pixel polyline kept for DrawLine; it is null when the last build produced fewer than two
    /// distinct points.
    /// </summary>
    private GridPoint[] points;

    /// <summary>
    /// Last in-range x value seen by TryGetPoint, after any scaling; label placement falls back to
    /// it.
    /// </summary>
    private double lastX;

    private bool swapAxes;

    /// <summary>
    /// True for moving-average trendlines, whose x values pass through the owner's ScaleValue.
    /// </summary>
    private bool scaleX;

    internal TrendLine(SeriesRenderer.TrendLine.TrendLineCollection collection)

    {
      this.collection = collection;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ChartLayoutController Sheet()

    {
      return this.collection.Sheet();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private bool HasLabel()

    {
      return this.label != null;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private bool HasPoints()

    {
      return this.points != null && this.points.Length != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private SeriesRenderer Owner()

    {
      return this.collection.Owner();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private ChartRecords.ITrendlineLimits Limits()

    {
      return Info().GetTrendlineSpec();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private ChartLayout.SeriesItemLayout.TrendlineLayout Info()

    {
      return info;
    }

    /// <summary>
    /// Converts one row of the fitted matrix to pixels. A row with NaN in either column, or with
    /// values outside either axis' range, returns false with zeros. Otherwise the x value is
    /// remembered in lastX and the pixel pair is swapped for horizontal bars.
    /// </summary>
    private bool TryGetPoint(int row, out int pointX, out int pointY)

    {
      double x = curve[row, 0];
      double y = curve[row, 1];
      if (!double.IsNaN(x) && !double.IsNaN(y))
      {
        if (this.scaleX)
        {
          x = Owner().ScaleValue(x);
        }
        if (xAxis.IsInRange(x) && yAxis.IsInRange(y))
        {
          pointX = xAxis.ValueToPosition(lastX = x);
          pointY = yAxis.ValueToPosition(y);
          if (this.swapAxes)
          {
            int temp = pointX;
            pointX = pointY;
            pointY = temp;
          }
          return true;
        }
      }
      pointY = 0;
      pointX = 0;
      return false;
    }

    private void Bind(ChartLayout.SeriesItemLayout.TrendlineLayout info)

    {
      this.info = info;
    }

    /// <summary>
    /// Measuring pass for one trendline. The text-style cache mark pushed at the start is released
    /// in the finally block even if the build throws, and the axis and curve fields are cleared
    /// there too.
    /// </summary>
    private void BuildCurve(ChartUpdateContext context)

    {
      context.GetTextStyleCache().PushMark();
      try
      {
        ChartRecords.ITrendlineLimits limits = Limits();
        ChartLayoutController controller = Sheet();
        ChartBuilder builder = controller.GetBuilder();
        SeriesRenderer owner = Owner();
        RenderContext renderContext = context.GetRenderer();
        ViewMetrics metrics = context.GetRenderOptions();
        this.xAxis = context.GetAxisByType(AxisType.Category);
        this.yAxis = context.GetAxisByType(AxisType.Value);
        // Moving averages get x scaling, so on multi-series bar charts they follow bar centres
        // rather than category centres.
        this.scaleX = this.info.IsMovingAverage();
        this.swapAxes = Owner().ChartGroup().IsHorizontalBar();
        // Without an explicit range, the fit is sampled at only two points.
        int steps = 2;
        double start = Info().GetStartX();
        double end = Info().GetEndX();
        double rangeStart = start;
        double rangeEnd = end;
        // With a range, the sample count follows the on-screen length of the range. When the
        // render width is at most 144, the pixel distance itself is used; otherwise it is
        // converted through the view metrics. The count is never below 2.
        if (Info().HasRange())
        {
          double from = Info().GetPlotStart();
          double to = Info().GetPlotEnd();
          // For value-kind axes the range is rescaled by the axis first; the result replaces the
          // plot start and end and is also what gets sampled.
          if (xAxis.IsValueKind())
          {
            xAxis.ScaleRange(ref rangeStart, ref rangeEnd);
            from = rangeStart;
            to = rangeEnd;
          }
          int fromX = xAxis.ValueToPosition(from);
          int distance = Math.Abs(xAxis.ValueToPosition(to) - fromX);
          int pixels = Math.Max(0, distance);
          if (renderContext.Width() <= 144f)
          {
            steps = pixels;
          }
          else
          {
            steps = (int)metrics.GetColumnPoints(pixels);
          }
          steps = Math.Max(steps, 2);
        }
        // Samples the fit over the range into a matrix whose rows hold x in column 0 and y in
        // column 1.
        this.curve = Info().BuildFitValues(context.GetTextStyleCache(), steps, rangeStart, rangeEnd);
        int rows = this.curve.Rows;
        List<GridPoint> list = context.GetPooledShapeList(0, rows);
        int prevX;
        int prevY;
        prevX = (prevY = int.MinValue);
        // Only in-range samples that differ from the previous kept pixel are added, so
        // out-of-range samples are dropped rather than drawn at zero.
        for (int i = 0; i < rows; i++)
        {
          int x;
          int y;
          if (this.TryGetPoint(i, out x, out y))
          {
            if (prevX != x || prevY != y)
            {
              list.Add(new GridPoint(x, y));
            }
            prevX = x;
            prevY = y;
          }
        }
        // A curve needs at least two pixels; otherwise points is cleared and no label is placed.
        if (list.Count > 1)
        {
          this.points = list.ToArray();
          bool hasText = false;
          if (Info().HasLabel())
          {
            ChartRecords.DataLabelBase labelInfo = limits.GetLabel();
            if (labelInfo != null && labelInfo.IsShown())
            {
              labelInfo.GetTextOptions().LoadLayout();
              Color color;
              global::DataLabel labelFormat = labelInfo.GetContext();
              string text;
              // When the format has leader lines, the text is built by the layout and may carry a
              // fill color; otherwise it is resolved plain text with no color.
              if (labelFormat.HasLeaderLines())
              {
                text = Info().BuildLabelText(labelFormat, out color);
              }
              else
              {
                text = labelInfo.ResolveText(false);
                color = Colors.Empty;
              }
              if (!string.IsNullOrEmpty(text))
              {
                hasText = true;
                // The label object is created once and reused on later builds.
                if (this.label == null)
                {
                  this.label = new SeriesRenderer.TrendLine.TrendLabel(this);
                }
                this.label.SetInfo(labelInfo);
                IFont font = labelFormat.GetFont();
                // The plot's secondary bounds limit the label's size and bound its vertical
                // position.
                IntRectangle bounds = builder.GetSecondaryBounds();
                int top = bounds.GetY();
                int width = bounds.GetWidth();
                int height = bounds.GetHeight();
                int bottom = bounds.GetBottom();
                int rotation = labelInfo.GetTextRotation();
                int maxWidth = width;
                int maxHeight = height;
                this.label.ApplyFontLayout(renderContext, font, text, rotation, maxWidth, maxHeight, TitleFlags.flag_6);
                if (!color.IsEmpty)
                {
                  this.label.set_FillColor(color);
                }
                // To find the anchor, the fit is re-sampled at two points from the start to the
                // scaled end, and the second row is used. If that end is out of range, the fit is
                // sampled again up to lastX, the last x the main curve kept in range.
                double labelStart = start;
                double labelEnd = owner.ScaleValue(end);
                this.curve = Info().BuildFitValues(context.GetTextStyleCache(), 2, labelStart, labelEnd);
                int anchorX;
                int anchorY;
                if (!this.TryGetPoint(1, out anchorX, out anchorY))
                {
                  labelEnd = owner.ScaleValue(this.lastX);
                  this.curve = Info().BuildFitValues(context.GetTextStyleCache(), 2, labelStart, labelEnd);
                  this.TryGetPoint(1, out anchorX, out anchorY);
                }
                int spacing = context.GetBorderWidth();
                int labelWidth = this.label.Width();
                int labelHeight = this.label.Height();
                // The label sits to the left of the anchor, separated by the border width, and is
                // centred on it vertically.
                int labelX = anchorX - spacing - labelWidth;
                int labelY = anchorY - labelHeight / 2;
                // The label is kept below the top plus spacing and above the bottom; when both
                // cannot hold, the bottom wins because it is applied last. For example, with top
                // 0, spacing 2, bottom 100, height 30 and anchorY 95, labelY 80 is moved to 70.
                labelY = Math.Max(labelY, top + spacing);
                if (labelY + labelHeight > bottom)
                {
                  labelY = bottom - labelHeight;
                }
                this.label.SetLeft(labelX);
                this.label.SetTop(labelY);
                controller.ApplyLayout(this.label);
                ElementLayout layout = labelInfo.GetTextOptions();
                // A manual layout offset is added after the automatic placement, as a fraction of
                // plot width and bottom limit, and the layout is applied again.
                if (!layout.IsAutoPosition())
                {
                  double left = layout.GetLeft();
                  double offsetTop = layout.GetTop();
                  this.label.SetLeft(this.label.Left() + (int)(left * controller.PlotWidth()));
                  this.label.SetTop(this.label.Top() + (int)(offsetTop * controller.BottomLimit()));
                  controller.ApplyLayout(this.label);
                }
              }
            }
          }
          // Without text the label is dropped, so DrawLabelFill skips it.
          if (!hasText)
          {
            this.label = null;
          }
        }
        else
        {
          this.points = null;
        }
      }
      finally
      {
        this.xAxis = null;
        this.yAxis = null;
        this.curve = null;
        context.GetTextStyleCache().ReleaseMark();
      }
    }

    /// <summary>
    /// Strokes the stored polyline with round caps and joins, using the trendline's line format;
    /// nothing is drawn when the last build kept fewer than two points.
    /// </summary>
    private void DrawLine(ChartUpdateContext context)

    {
      if (HasPoints())
      {
        RenderContext renderContext = context.GetRenderer();
        LineStyle2 line = context.CreateLineStyleFull(this.Limits().Format.Line, 1584f, LineCap2.Round, LineJoin2.Round);
        renderContext.StrokePolygon(line, this.points);
      }
    }

    /// <summary>
    /// Applies fill and line from the label's chart-group format; runs only when BuildCurve kept a
    /// label.
    /// </summary>
    private void DrawLabelFill(ChartUpdateContext context)

    {
      if (HasLabel())
      {
        IChartFormat defaultChartFormat = Limits().GetLabel().GetChartGroup();
        this.label.ApplyFillAndLine(context, defaultChartFormat.Fill, defaultChartFormat.Line);
      }
    }
  }
}
