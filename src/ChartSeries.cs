/*
 * Lays out and draws a chart legend. ChartSeries owns the legend rectangle, and its SeriesLayout
 * holds one LabelItem per legend entry. Each LabelItem pairs a text DataLabel with a LeaderLine
 * that draws the entry's symbol. ApplyLayoutMode runs in stages: Portrait measures the labels and
 * stores span and row sizes, Auto turns those into the legend size and a placement mode, and
 * Landscape positions the items inside that size. Draw shifts into legend-local coordinates and
 * renders the items that overlap the legend. Marker is a value type for one point marker that can
 * draw its shape, and MarkerList collects a series' markers and draws connecting lines and marker
 * shapes.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;

#pragma warning disable 1591

internal class ChartSeries : UIElement.ElementBase.ChartElementBase, IEnumSource
{
    /// <summary>
    /// The chart, plot-area view and legend objects returned by GetChart, GetPlotArea, GetLegend
    /// and GetSeriesGroup all come from this controller.
    /// </summary>
    private readonly ChartLayoutController controller;
    /// <summary>
    /// Created once in the constructor and kept for the element's lifetime; it holds the per-entry
    /// items and the measurements that the Auto stage reads.
    /// </summary>
    private readonly ChartSeries.LabelItem.SeriesLayout layout;
    /// <summary>
    /// Placement mode last chosen by ApplyLayoutMode. Auto sets it to Letter, Legal or A4, and
    /// Landscape may replace it with Tabloid before passing it to ApplyPlacement. Until Auto has
    /// run it holds default(PaperSize2).
    /// </summary>
    private PaperSize2 placement;
    /// <summary>
    /// Legend rectangle in chart coordinates. Auto sets only its width and height, with the
    /// position at zero, while SetBounds replaces it whole. When the width or height is not
    /// positive, Draw does nothing.
    /// </summary>
    private IntRectangle bounds;

    internal ChartSeries(ChartLayoutController controller)
    {
        this.controller = controller;
        this.layout = new ChartSeries.LabelItem.SeriesLayout(this);
    }

    internal IChart GetChart()
    {
        return this.controller.GetChart();
    }

    internal ChartAdapter GetPlotArea()
    {
        return this.controller.GetChartView();
    }

    internal ChartLayoutController GetOwner()
    {
        return this.controller;
    }

    internal ChartSeries.LabelItem.SeriesLayout GetLayout()
    {
        return this.layout;
    }

    internal int GetHeight()
    {
        return this.bounds.GetHeight();
    }

    internal ILegend GetLegend()
    {
        return this.controller.GetLegend();
    }

    internal ChartLegend GetSeriesGroup()
    {
        return this.controller.GetLegendView();
    }

    internal IntRectangle GetBounds()
    {
        return this.bounds;
    }

    internal override ElementKind GetElementKind()
    {
        return ElementKind.const_7;
    }

    internal int GetWidth()
    {
        return this.bounds.GetWidth();
    }

    internal int GetX()
    {
        return this.bounds.GetX();
    }

    internal int GetY()
    {
        return this.bounds.GetY();
    }

    /// <summary>
    /// Rebuilds the item list from the plot area's legend entries. The new items have no size until
    /// LayoutLabels runs in the Portrait stage.
    /// </summary>
    internal void OnLegendChanged(ILegend legend)
    {
        this.layout.LoadItems(this.GetPlotArea().GetLegendEntries(true));
    }

    /// <summary>
    /// Runs the layout stage chosen by mode. Auto reads the count, widest span, total span and row
    /// height that Portrait stored through LayoutLabels, and Landscape places items within the size
    /// that Auto produced. Current results therefore need Portrait before Auto and Auto before
    /// Landscape.
    /// </summary>
    internal void ApplyLayoutMode(ChartUpdateContext context, Orientation2 mode)
    {
        RenderContext renderContext = context.GetRenderer();
        // The two calls bracket the layout work with the same RenderContext; DetachFrom at the end
        // must pair with this call. Draw uses the same pair with true.
        this.CompleteFrom(renderContext, false);
        switch (mode)
        {
            case Orientation2.Portrait:
                this.GetPlotArea().GetLegendEntries(true);
                this.layout.LayoutLabels(context);
                break;
            case Orientation2.Landscape:
                // A legend with a fixed, non-auto layout gets the evenly spaced Tabloid grid;
                // otherwise the placement picked by the last Auto pass is kept.
                if (!this.GetSeriesGroup().Layout().IsAutoSize())
                {
                    this.placement = PaperSize2.Tabloid;
                }
                this.layout.ApplyPlacement(this.placement);
                break;
            case Orientation2.Auto:
                // Resetting to Empty also zeroes the position. Placement starts as Letter, a
                // single row, and changes to Legal for a vertical legend or to A4 when a
                // horizontal row must wrap. If either available size is not positive, the bounds
                // stay empty and Draw skips the legend.
                this.bounds = IntRectangle.Empty;
                this.placement = PaperSize2.Letter;
                int count = this.layout.GetCount();
                int itemWidth = this.layout.GetMaxSpan();
                int itemHeight = this.layout.GetStackSize();
                int availableWidth = context.GetInnerPlotHeight();
                int availableHeight = context.GetInnerPlotWidth();
                if (availableWidth > 0 && availableHeight > 0)
                {
                    if (this.GetSeriesGroup().IsVertical())
                    {
                        // Vertical legend: one item per row, with as many rows as fit. Example:
                        // available height 100 and item height 30 give fitRows 3; with 5 items,
                        // rows is 3 and the legend is itemWidth wide and 90 high. itemHeight must
                        // be nonzero here, or the integer division throws DivideByZeroException.
                        int fitRows = availableHeight / itemHeight;
                        int rows = Math.Min(count, fitRows);
                        this.bounds.SetWidth(itemWidth);
                        this.bounds.SetHeight(itemHeight * rows);
                        this.placement = PaperSize2.Legal;
                    }
                    else
                    {
                        // Horizontal legend: if all spans summed fit across, the legend is a
                        // single row, totalWidth by itemHeight, with Letter placement. Otherwise a
                        // grid of cells, each itemWidth wide, is built.
                        int totalWidth = this.layout.GetSumSpan();
                        if (totalWidth > availableWidth)
                        {
                            // Example: available width 300, itemWidth 120 and 5 items give
                            // fitColumns 2 and columns 2. neededRows is 5/2 = 2, plus 1 for the
                            // remainder, so 3. With available height 100 and itemHeight 30,
                            // fitRows is 3, so the legend is 240 by 90 with A4 placement.
                            int fitColumns = availableWidth / itemWidth;
                            int columns = Math.Min(count, fitColumns);
                            int rows;
                            if (columns > 0)
                            {
                                int neededRows = count / columns;
                                if (count % columns > 0)
                                {
                                    neededRows++;
                                }
                                int fitRows = availableHeight / itemHeight;
                                rows = Math.Min(neededRows, fitRows);
                            }
                            else
                            {
                                // An item wider than the available width gives zero columns. Rows
                                // is then set to zero without dividing by columns, and the
                                // resulting empty size makes Draw skip the legend.
                                rows = 0;
                            }
                            this.bounds.SetWidth(itemWidth * columns);
                            this.bounds.SetHeight(itemHeight * rows);
                            this.placement = PaperSize2.A4;
                        }
                        else
                        {
                            this.bounds.SetWidth(totalWidth);
                            this.bounds.SetHeight(itemHeight);
                        }
                    }
                }
                break;
        }
        this.DetachFrom(renderContext, false);
    }

    /// <summary>
    /// Draws only when the legend has positive width and height. With an active renderer it fills
    /// the background with the legend format first and strokes the border last, so the outline lies
    /// over the items. Without one, the items are still handed the context and check its edit stage
    /// themselves.
    /// </summary>
    internal void Draw(ChartUpdateContext context)
    {
        if (this.GetWidth() > 0 && this.GetHeight() > 0)
        {
            RenderContext renderContext = null;
            IChartFormat chartFormat = null;
            bool drawFrame = context.HasActiveRenderer();
            if (drawFrame)
            {
                renderContext = context.GetRenderer();
                chartFormat = this.GetLegend().Format;
                BorderStyle2 fill = context.CreateChartFillStyle(chartFormat, this.bounds);
                renderContext.FillRectangle(fill, this.bounds);
                this.CompleteFrom(renderContext, true);
                renderContext.Begin();
                context.PrepareSelectionRect();
            }
            // ApplyPlacement positioned the items relative to the legend's top-left corner, so the
            // context is shifted by the legend position for RenderItems; the second call undoes
            // the first.
            context.MoveSelection(this.GetX(), this.GetY());
            this.layout.RenderItems(context);
            context.MoveSelection(-this.GetX(), -this.GetY());
            if (drawFrame)
            {
                context.ReportRectReset();
                this.DetachFrom(renderContext, true);
                LineStyle2 line = context.GetChartLineStyle(chartFormat);
                renderContext.StrokeRectangle(line, this.bounds);
            }
        }
    }

    /// <summary>
    /// Sets position and size from a float rectangle rounded by IntRectangle.Round; nothing else in
    /// this class gives the legend a nonzero position.
    /// </summary>
    internal void SetBounds(FloatRectangle rectangle)
    {
        this.bounds = IntRectangle.Round(rectangle);
    }

    /// <summary>
    /// For selection, the whole legend rectangle counts as one Legend element: handles go on the
    /// bounds, and HitTest is a plain containment check in the same coordinates as the bounds.
    /// </summary>
    ChartElementKind IEnumSource.GetElementKind()
    {
        return ChartElementKind.Legend;
    }

    void IEnumSource.AddHandles(SelectionHandles handles)
    {
        handles.AddHandles(this.bounds, DrawFlags.flag_9);
    }

    bool IEnumSource.HitTest(int x, int y)
    {
        return this.bounds.Contains(x, y);
    }

    #region Nested type: LabelItem

    /// <summary>
    /// One legend entry. It holds the entry it shows, the entry's series mode copied at SetSeries
    /// time, and a rectangle whose size comes from LayoutLabels and whose position comes from
    /// ApplyPlacement. Its label and leader keep coordinates relative to the item's own origin.
    /// </summary>
    internal class LabelItem
    {
        private readonly ChartSeries.LabelItem.SeriesLayout owner;

        private readonly ChartSeries.LabelItem.DataLabel label;

        private readonly ChartSeries.LabelItem.LeaderLine leader;

        /// <summary>
        /// Null until SetSeries runs; layout and the leader's drawing both read it.
        /// </summary>
        private ChartLayout.LegendEntries.LegendEntry series;

        /// <summary>
        /// Copied from the entry's legend item when SetSeries runs. Being an enum value, it does
        /// not follow later changes to that legend item until SetSeries is called again.
        /// </summary>
        private Month2 kind;

        private IntRectangle bounds;

        internal LabelItem(ChartSeries.LabelItem.SeriesLayout owner)
        {
            this.owner = owner;
            this.label = new ChartSeries.LabelItem.DataLabel();
            this.leader = new ChartSeries.LabelItem.LeaderLine(this);
        }

        internal ChartLayout.LegendEntries.LegendEntry GetSeries()
        {
            return this.series;
        }

        internal Month2 GetKind()
        {
            return this.kind;
        }

        internal int GetHeight()
        {
            return this.bounds.GetHeight();
        }

        internal IntRectangle GetBounds()
        {
            return this.bounds;
        }

        internal int GetWidth()
        {
            return this.bounds.GetWidth();
        }

        internal int GetX()
        {
            return this.bounds.GetX();
        }

        internal int GetY()
        {
            return this.bounds.GetY();
        }

        /// <summary>
        /// Must run before LayoutLabels or Render, since both read the entry and the kind.
        /// </summary>
        internal void SetSeries(ChartLayout.LegendEntries.LegendEntry series)
        {
            this.series = series;
            this.kind = this.series.GetLegendItem().GetSeriesMode();
        }

        internal void Render(ChartUpdateContext context)
        {
            // The label and leader hold item-relative coordinates. They are shifted by the item
            // position for drawing and shifted back afterwards, so later renders and a new
            // ApplyPlacement start from the same relative layout.
            this.label.Offset(this.GetX(), this.GetY());
            this.leader.SetOffset(this.GetX(), this.GetY());
            FormatKind formatKind = context.GetEditStage();
            // Only the Currency edit stage draws anything; in any other stage the offsets are
            // still applied and undone.
            switch (formatKind)
            {
                case FormatKind.Currency:
                    {
                        RenderContext renderContext = context.GetRenderer();
                        this.label.Render(renderContext);
                        this.leader.DrawLeader(context);
                        break;
                    }
            }
            this.label.Offset(-this.GetX(), -this.GetY());
            this.leader.SetOffset(-this.GetX(), -this.GetY());
        }

        /// <summary>
        /// Moves the item without changing its size; ApplyPlacement calls it after LayoutLabels has
        /// set the size.
        /// </summary>
        internal void SetPosition(int x, int y)
        {
            this.bounds.SetX(x);
            this.bounds.SetY(y);
        }

        internal void SetBounds(IntRectangle bounds)
        {
            this.bounds = bounds;
        }

        #region Nested type: LeaderLine

        /// <summary>
        /// Draws an entry's symbol from two stored item-relative rectangles: the whole symbol area
        /// and the smaller symbol box that is actually painted.
        /// </summary>
        internal class LeaderLine
        {
            private readonly ChartSeries.LabelItem item;

            private IntRectangle areaBounds;

            /// <summary>
            /// The box DrawLeader paints into, computed in LayoutLabels: a horizontal strip in line
            /// mode, otherwise a centered square.
            /// </summary>
            private IntRectangle symbolBounds;

            internal LeaderLine(ChartSeries.LabelItem item)
            {
                this.item = item;
            }

            internal ChartLayout.LegendEntries.LegendEntry GetSeries()
            {
                return this.item.GetSeries();
            }

            internal void SetOffset(int dx, int dy)
            {
                this.areaBounds.Offset(dx, dy);
                this.symbolBounds.Offset(dx, dy);
            }

            internal void DrawLeader(ChartUpdateContext context)
            {
                FormatKind formatKind = context.GetEditStage();
                if (formatKind != FormatKind.Currency)
                {
                    return;
                }
                RenderContext renderContext = context.GetRenderer();
                SeriesStyle seriesFormat = this.GetSeries().GetLegendItem();
                IChartFormat chartFormat = seriesFormat.GetShapeFormat();
                Month2 kind = this.item.GetKind();
                if (kind == Month2.April || kind == Month2.June)
                {
                    LineStyle2 line = context.CreateLineStyleFull(chartFormat.Line, 1.5f, LineCap2.Flat, LineJoin2.Bevel);
                    int left = this.symbolBounds.GetX();
                    int right = this.symbolBounds.GetRight();
                    int middleY = (this.symbolBounds.GetY() + this.symbolBounds.GetBottom()) / 2;
                    renderContext.StrokeLine(line, left, middleY, right, middleY);
                    if (kind == Month2.April)
                    {
                        SeriesStyle.MarkerSettings markerFormat = seriesFormat.GetMarker();
                        MarkerStyle markerStyle = markerFormat.GetRawStyle();
                        if (markerStyle != default(MarkerStyle))
                        {
                            int middleX = (this.symbolBounds.GetX() + this.symbolBounds.GetRight()) / 2;
                            // The marker is no taller than the symbol box and no larger than the
                            // context's grip size. It is drawn with the marker's own fill and a
                            // 2-wide outline, and the method returns right after.
                            int size = Math.Min(this.symbolBounds.GetHeight(), context.GetGripSize());
                            Marker marker = Marker.Empty;
                            marker.Initialize(middleX, middleY, size, markerStyle, 0, LinkFlags.NoneLink);
                            IChartFormat markerChartFormat = markerFormat.GetFormat();
                            BorderStyle2 fill = context.CreateFillStyleFull(markerChartFormat.Fill, marker.GetBounds(), false, false, false);
                            LineStyle2 outline = context.CreateLineStyleFull(markerChartFormat.Line, 2f, LineCap2.Flat, LineJoin2.Bevel);
                            marker.Draw(renderContext, fill, outline);
                            return;
                        }
                    }
                }
                else
                {
                    BorderStyle2 fill = context.CreateChartFillStyle(chartFormat, this.symbolBounds);
                    LineStyle2 outline = context.CreateLineStyleFull(chartFormat.Line, 2f, LineCap2.Flat, LineJoin2.Bevel);
                    renderContext.OutlineRectangle(fill, outline, this.symbolBounds);
                }
            }

            internal void SetBounds(IntRectangle areaBounds, IntRectangle symbolBounds)
            {
                this.areaBounds = areaBounds;
                this.symbolBounds = symbolBounds;
            }
        }

        #endregion
        #region Nested type: DataLabel

        /// <summary>
        /// Text part of a legend entry; it reports the LegendEntry element kind.
        /// </summary>
        internal class DataLabel : LayoutElement
        {
            internal override ElementKind GetElementKind()
            {
                return ElementKind.const_23;
            }

            protected override ChartElementKind GetKind()
            {
                return ChartElementKind.LegendEntry;
            }
        }

        #endregion
        #region Nested type: SeriesLayout

        /// <summary>
        /// Measures and positions the legend items. LayoutLabels applies the same size rules to
        /// every item and writes maxSpan, stackSize and sumSpan. ApplyPlacement then uses those
        /// values and the owner's size to position each item, and RenderItems draws the items that
        /// overlap the owner rectangle.
        /// </summary>
        internal class SeriesLayout
        {
            private readonly ChartSeries owner;

            private readonly List<ChartSeries.LabelItem> items;

            /// <summary>
            /// True when at least one April or June item has a non-default line format. It switches
            /// the symbol to a fixed indent width and a short horizontal strip.
            /// </summary>
            private bool needsOffset;

            /// <summary>
            /// Widest item span from the last LayoutLabels pass. The A4 and Tabloid placements use
            /// it as the cell width, and the Auto stage uses it as the item width.
            /// </summary>
            private int maxSpan;

            /// <summary>
            /// Height shared by every item from the last LayoutLabels pass, the tallest text plus
            /// twice the padding; it serves as the row height.
            /// </summary>
            private int stackSize;

            /// <summary>
            /// Sum of all item spans; the Auto stage compares it with the available width to decide
            /// whether a single row fits.
            /// </summary>
            private int sumSpan;

            internal SeriesLayout(ChartSeries owner)
            {
                this.owner = owner;
                this.items = new List<ChartSeries.LabelItem>();
            }

            internal int GetCount()
            {
                return this.items.Count;
            }

            internal int GetStackSize()
            {
                return this.stackSize;
            }

            internal int GetMaxSpan()
            {
                return this.maxSpan;
            }

            internal int GetSumSpan()
            {
                return this.sumSpan;
            }

            internal bool GetNeedsOffset()
            {
                return this.needsOffset;
            }

            /// <summary>
            /// Clears the items and rebuilds them from the source collection: one LabelItem for
            /// each entry that passes the visibility test, in source order. Old items are
            /// discarded, so LayoutLabels must run again.
            /// </summary>
            internal void LoadItems(ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection source)
            {
                this.items.Clear();
                List<ChartLayout.LegendEntries.LegendEntry> list = source.GetEntries();
                int count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    ChartLayout.LegendEntries.LegendEntry series = list[i];
                    // Deleted legend entries get no item. The item order
                    // follows the source list.
                    if (!series.IsVisible())
                    {
                        ChartSeries.LabelItem item = new ChartSeries.LabelItem(this);
                        item.SetSeries(series);
                        this.items.Add(item);
                    }
                }
            }

            /// <summary>
            /// Computes item sizes in three passes. The first measures each entry's name unwrapped
            /// and finds the widest text. The second wraps each label to the allowed box and finds
            /// the tallest label and the tallest line. The third builds one shared symbol geometry
            /// and gives each item its bounds, symbol rectangles and text position, all relative to
            /// the item origin.
            /// </summary>
            internal void LayoutLabels(ChartUpdateContext context)
            {
                ChartLegend legend = this.owner.GetSeriesGroup();
                ElementLayout legendLayout = legend.Layout();
                ChartLayoutController controller = this.owner.GetOwner();
                RenderContext renderContext = context.GetRenderer();
                ViewMetrics metrics = context.GetRenderOptions();
                // Reset so that only the current items decide the symbol style.
                this.needsOffset = false;
                int padding = context.GetLineWidthThin();
                int doublePadding = padding*2;
                int maxTextWidth = 0;
                int count = this.GetCount();
                for (int i = 0; i < count; i++)
                {
                    ChartSeries.LabelItem item = this.items[i];
                    ChartLayout.LegendEntries.LegendEntry series = item.GetSeries();
                    IFont font = series.GetFormat().GetFont();
                    string name = series.GetName();
                    ChartSeries.LabelItem.DataLabel label = item.label;
                    label.ApplyFont(font, name, 0, TitleFlags.flag_2 | TitleFlags.flag_6);
                    label.set_HorizontalAlign(HAlign.Left);
                    int textWidth = (int) renderContext.MeasureObject(label);
                    maxTextWidth = Math.Max(maxTextWidth, textWidth);
                    Month2 kind = item.GetKind();
                    switch (kind)
                    {
                        case Month2.April:
                        case Month2.June:
                            // Only April and June items can turn needsOffset on, and only when
                            // their series line is not the default; once set, it stays on for the
                            // rest of the pass.
                            this.needsOffset |= !series.GetLegendItem().GetShapeFormat().get_LineIsDefault();
                            break;
                    }
                }
                int symbolWidth;
                // Symbol width is a fixed indent converted from 20.0 by the view metrics in line
                // mode, otherwise three quarters of the widest text. Example: a widest text of 20
                // gives 15.
                if (this.needsOffset)
                {
                    symbolWidth = metrics.GetIndentFromPosition(20.0);
                }
                else
                {
                    symbolWidth = maxTextWidth*75/100;
                }
                int maxWidth;
                int maxHeight;
                // Text limits. For an auto-sized legend they come from the inner plot size: a
                // vertical legend may use 36% of the width, a horizontal one the full width but
                // half the height. Example: vertical, available width 500, symbol 15 and padding 2
                // give 180 - 15 - 4 = 161. A fixed layout uses its own rectangle after clamping it
                // to the plot.
                if (legendLayout.IsAutoSize())
                {
                    int availableWidth = context.GetInnerPlotHeight();
                    int availableHeight = context.GetInnerPlotWidth();
                    if (legend.IsVertical())
                    {
                        maxWidth = availableWidth*36/100 - symbolWidth - doublePadding;
                        maxHeight = availableHeight - doublePadding;
                    }
                    else
                    {
                        maxWidth = availableWidth - symbolWidth - doublePadding;
                        maxHeight = availableHeight*50/100 - doublePadding;
                    }
                }
                else
                {
                    FloatRectangle rectangle = controller.CreateRect(legendLayout);
                    controller.ClampPlotBounds(ref rectangle);
                    maxWidth = (int) rectangle.GetWidth() - symbolWidth - doublePadding;
                    maxHeight = (int) rectangle.GetHeight() - doublePadding;
                }
                // Both limits are kept at least 1, so ApplyLayout always gets a positive box even
                // when the symbol and padding take all the space.
                maxWidth = Math.Max(maxWidth, 1);
                maxHeight = Math.Max(maxHeight, 1);
                int textHeight = 0;
                int lineHeight = 0;
                for (int j = 0; j < count; j++)
                {
                    ChartSeries.LabelItem.DataLabel label = this.items[j].label;
                    label.ApplyLayout(renderContext, maxWidth, maxHeight);
                    int height = label.Height();
                    // The value from get_Padding serves as the label's line count when computing
                    // the per-line height; when it is zero, the line height counts as 0 and no
                    // division happens.
                    int lines = label.get_Padding();
                    int heightPerLine;
                    if (lines > 0)
                    {
                        heightPerLine = height/lines;
                    }
                    else
                    {
                        heightPerLine = 0;
                    }
                    textHeight = Math.Max(textHeight, height);
                    lineHeight = Math.Max(lineHeight, heightPerLine);
                }
                // When every wrapped label has zero height, the widest text width stands in for
                // both the text height and the line height.
                if (textHeight == 0)
                {
                    textHeight = maxTextWidth;
                    lineHeight = maxTextWidth;
                }
                // Every item is laid out at the origin (0,0); left and top never change in the
                // loop below, and ApplyPlacement moves the items afterwards.
                int left = 0;
                int top = 0;
                int itemHeight = textHeight + doublePadding;
                int bottom = 0 + itemHeight;
                int rowHeight = lineHeight;
                // The gap is 10% of the widest text and moves the symbol inward past the padding.
                // Example: padding 2 and widest text 20 give gap 2, symbolLeft 4, symbolWidth 15
                // and symbolRight 19; with a row height of 16, symbolBottom is 18.
                int gap = maxTextWidth*10/100;
                int symbolLeft = 0 + padding + gap;
                int symbolTop = 0 + padding;
                int symbolRight = symbolLeft + symbolWidth;
                int symbolBottom = symbolTop + rowHeight;
                IntRectangle symbolArea = IntRectangle.FromLTRB(symbolLeft, symbolTop, symbolRight, symbolBottom);
                int boxX;
                int boxY;
                int boxWidth;
                int boxHeight;
                // Line mode: a strip the full symbol width and 45% of the row height, centered
                // vertically, plus one. Example: a row height of 16 gives height 7 and boxY 2 + 4
                // + 1 = 7.
                if (this.needsOffset)
                {
                    boxHeight = rowHeight*45/100;
                    boxY = symbolTop + (rowHeight - boxHeight)/2 + 1;
                    boxX = symbolLeft;
                    boxWidth = symbolWidth;
                }
                else
                {
                    // Otherwise, a square 60% of the symbol width, centered both ways, plus one.
                    // Example: symbol width 15 and row height 16 give side 9, boxX 4 + 3 + 1 = 8
                    // and boxY 2 + 3 + 1 = 6. A square taller than the row makes boxY smaller than
                    // symbolTop.
                    boxWidth = boxHeight = symbolWidth*60/100;
                    boxX = symbolLeft + (symbolWidth - boxWidth)/2 + 1;
                    boxY = symbolTop + (rowHeight - boxHeight)/2 + 1;
                }
                IntRectangle symbolBox = new IntRectangle(boxX, boxY, boxWidth, boxHeight);
                // Text starts one gap to the left of the symbol area's right edge; with the
                // numbers above, 19 - 2 = 17.
                int textLeft = symbolRight - gap;
                this.maxSpan = 0;
                this.stackSize = itemHeight;
                this.sumSpan = 0;
                for (int k = 0; k < count; k++)
                {
                    ChartSeries.LabelItem item = this.items[k];
                    ChartSeries.LabelItem.DataLabel label = item.label;
                    ChartSeries.LabelItem.LeaderLine leader = item.leader;
                    int labelWidth = label.Width();
                    int labelHeight = label.Height();
                    // Each item is as wide as the symbol plus its own label plus twice the
                    // padding, and as tall as itemHeight, which all items share.
                    int span = symbolWidth + labelWidth + doublePadding;
                    int right = left + span;
                    IntRectangle itemBounds = IntRectangle.FromLTRB(left, top, right, bottom);
                    item.SetBounds(itemBounds);
                    leader.SetBounds(symbolArea, symbolBox);
                    int textTop = top + padding;
                    // A label shorter than a text row is centered in the symbol row; any other
                    // label starts one padding below the item top.
                    if (labelHeight < rowHeight)
                    {
                        textTop = symbolTop + (rowHeight - labelHeight)/2;
                    }
                    label.SetLeft(textLeft);
                    label.SetTop(textTop);
                    this.maxSpan = Math.Max(this.maxSpan, span);
                    this.sumSpan += span;
                }
            }

            /// <summary>
            /// The visible rectangle sits at (0,0) with the owner's size because items use
            /// legend-local positions. An item that does not intersect it is skipped entirely.
            /// </summary>
            internal void RenderItems(ChartUpdateContext context)
            {
                IntRectangle visible = IntRectangle.Empty;
                visible.SetWidth(this.owner.GetWidth());
                visible.SetHeight(this.owner.GetHeight());
                int count = this.GetCount();
                for (int i = 0; i < count; i++)
                {
                    ChartSeries.LabelItem item = this.items[i];
                    if (visible.IntersectsWith(item.GetBounds()))
                    {
                        item.Render(context);
                    }
                }
            }

            /// <summary>
            /// Sets item positions within the owner rectangle. Letter makes one row, advancing by
            /// each item's own width, and Legal one column, advancing by each item's height. A4
            /// uses cells maxSpan wide and wraps by stackSize once x reaches the owner width.
            /// Tabloid spreads an even grid over the owner, and any other placement leaves
            /// positions unchanged.
            /// </summary>
            internal void ApplyPlacement(PaperSize2 placement)
            {
                int count = this.GetCount();
                // An empty list returns here, which also keeps Tabloid's row count from being zero
                // when it divides the height.
                if (count == 0)
                {
                    return;
                }
                int start = 0;
                int x = 0;
                int y = 0;
                switch (placement)
                {
                    case PaperSize2.Letter:
                    {
                        for (int i = 0; i < count; i++)
                        {
                            ChartSeries.LabelItem item = this.items[i];
                            item.SetPosition(x, y);
                            x += item.GetWidth();
                        }
                        return;
                    }
                    case PaperSize2.Legal:
                    {
                        for (int j = 0; j < count; j++)
                        {
                            ChartSeries.LabelItem item = this.items[j];
                            item.SetPosition(x, y);
                            y += item.GetHeight();
                        }
                        return;
                    }
                    case PaperSize2.A4:
                    {
                        // Example: owner width 240 and maxSpan 120 put item 0 at x 0 and item 1 at
                        // x 120. x is then 240, so item 2 starts the next row at (0, stackSize).
                        int limit = start + this.owner.GetWidth();
                        for (int k = 0; k < count; k++)
                        {
                            this.items[k].SetPosition(x, y);
                            x += this.maxSpan;
                            if (x >= limit)
                            {
                                x = start;
                                y += this.stackSize;
                            }
                        }
                        return;
                    }
                    case PaperSize2.Tabloid:
                    {
                        // Columns is the number of maxSpan cells that fit, at least 1 and at most
                        // the item count; maxSpan must be nonzero for the division. Example: width
                        // 400, maxSpan 120 and 5 items give 3 columns and 2 rows, cellWidth 133
                        // and offsetX (133 - 120) / 2 = 6.
                        int width = this.owner.GetWidth();
                        int height = this.owner.GetHeight();
                        int columns = width/this.maxSpan;
                        columns = Math.Max(columns, 1);
                        columns = Math.Min(count, columns);
                        int rows = count/columns;
                        if (count%columns > 0)
                        {
                            rows++;
                        }
                        int cellWidth = width/columns;
                        int cellHeight = height/rows;
                        int offsetX = (cellWidth - this.maxSpan)/2;
                        int offsetY = (cellHeight - this.stackSize)/2;
                        // Each item is centered in its cell, then its y is clamped between 0 and
                        // height - stackSize, so no item extends below the legend when cells are
                        // shorter than an item.
                        int minY = 0;
                        int maxY = height - this.stackSize;
                        int column = 0;
                        for (int index = 0; index < count; index++)
                        {
                            ChartSeries.LabelItem item = this.items[index];
                            int itemX = x + offsetX;
                            int itemY = y + offsetY;
                            itemY = Math.Min(itemY, maxY);
                            itemY = Math.Max(itemY, minY);
                            item.SetPosition(itemX, itemY);
                            x += cellWidth;
                            // The column counter, not x, triggers the wrap, so rounding in
                            // cellWidth cannot push an extra item onto a row.
                            if ((column = column + 1) == columns)
                            {
                                x = start;
                                y += cellHeight;
                                column = 0;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }

        #endregion
    }

    #endregion
}

/// <summary>
/// Value type for one plotted marker: center, size, style, data-point index and flags. Copies are
/// independent, so a marker read from MarkerList's indexer is a copy, and changes to it do not
/// reach the list.
/// </summary>
internal struct Marker
{
    private int centerX;

    private int centerY;

    private int size;

    private int dataIndex;

    private MarkerStyle style;

    private LinkFlags flags;

    /// <summary>
    /// Holds only default field values; AddMarker and DrawLeader copy it into a local and call
    /// Initialize on that copy.
    /// </summary>
    internal static readonly Marker Empty;

    internal int GetCenterX()
    {
        return this.centerX;
    }

    internal int GetCenterY()
    {
        return this.centerY;
    }

    /// <summary>
    /// A square of side size around the center, offset by half rounded down. Example: center
    /// (10,10) and size 7 give half 3 and a 7 by 7 rectangle at (7,7).
    /// </summary>
    internal IntRectangle GetBounds()
    {
        int half = this.size/2;
        return new IntRectangle(this.centerX - half, this.centerY - half, this.size, this.size);
    }

    internal bool HasSize()
    {
        return this.size > 0;
    }

    internal bool HasStyle()
    {
        return this.style != default(MarkerStyle);
    }

    /// <summary>
    /// The External bit is passed to CreateFillStyleFull by MarkerList. The Internal bit marks a
    /// marker that DrawMarkers joins to the previous one with a line segment.
    /// </summary>
    internal bool HasOutline()
    {
        return (this.flags & LinkFlags.External) != 0;
    }

    internal bool IsFlagged()
    {
        return (this.flags & LinkFlags.Internal) != 0;
    }

    internal void SetFlagged(bool value)
    {
        if (value)
        {
            this.flags |= LinkFlags.Internal;
            return;
        }
        this.flags &= ~LinkFlags.Internal;
    }

    /// <summary>
    /// A marker draws only with a positive size and a non-default style; MarkerList tests this both
    /// before drawing and when setting its fill flag.
    /// </summary>
    internal bool IsDrawable()
    {
        return this.HasSize() && this.HasStyle();
    }

    internal GridPoint GetCenter()
    {
        return new GridPoint(this.GetCenterX(), this.GetCenterY());
    }

    internal int GetDataIndex()
    {
        return this.dataIndex;
    }

    /// <summary>
    /// Draws the shape for the style around the center with the given fill and line; a style
    /// without a case below draws nothing. Square and Circle use the GetBounds square, and Diamond
    /// joins the four edge midpoints.
    /// </summary>
    internal void Draw(RenderContext context, BorderStyle2 fill, LineStyle2 line)
    {
        int half = this.size/2;
        MarkerStyle markerStyle = this.style;
        switch (markerStyle)
        {
            case MarkerStyle.Square:
            {
                int x = this.centerX - half;
                int y = this.centerY - half;
                context.OutlineIntRect(fill, line, x, y, this.size, this.size);
                break;
            }
            case MarkerStyle.Diamond:
            {
                int left = this.centerX - half;
                int top = this.centerY - half;
                int right = this.centerX + half;
                int bottom = this.centerY + half;
                GridPoint[] points = new GridPoint[4];
                points[0].SetX(left);
                points[0].SetY(this.centerY);
                points[1].SetX(this.centerX);
                points[1].SetY(top);
                points[2].SetX(right);
                points[2].SetY(this.centerY);
                points[3].SetX(this.centerX);
                points[3].SetY(bottom);
                context.OutlinePolygon(fill, line, points);
                break;
            }
            case MarkerStyle.Triangle:
            {
                // Forcing half to be odd can widen the triangle: half 4 becomes 5, so size 8 spans
                // 10 wide, while half 3 stays 3.
                half |= 1;
                int left = this.centerX - half;
                int top = this.centerY - half;
                int right = this.centerX + half;
                int bottom = this.centerY + half;
                GridPoint[] points = new GridPoint[3];
                points[0].SetX(left);
                points[0].SetY(bottom);
                points[1].SetX(this.centerX);
                points[1].SetY(top);
                points[2].SetX(right);
                points[2].SetY(bottom);
                context.OutlinePolygon(fill, line, points);
                break;
            }
            case MarkerStyle.Dot:
            {
                // Dot: a bar half the size wide, rounded up, starting at the center and extending
                // right, and at least 2 high. Example: size 8 gives width 4 and height 2.
                int width = (this.size + 1)/2;
                int height = Math.Max(2, this.size/5);
                int x = this.centerX;
                int y = this.centerY - height/2;
                context.OutlineIntRect(fill, line, x, y, width, height);
                break;
            }
            case MarkerStyle.Dash:
            {
                // Dash: size + 1 wide and centered, at least 2 high. Example: size 8 gives 9 by 2,
                // starting at center x - 4.
                int width = this.size + 1;
                int height = Math.Max(2, this.size/4);
                int x = this.centerX - width/2;
                int y = this.centerY - height/2;
                context.OutlineIntRect(fill, line, x, y, width, height);
                break;
            }
            case MarkerStyle.Circle:
            {
                int x = this.centerX - half;
                int y = this.centerY - half;
                context.FillOutlineBox(fill, line, x, y, this.size, this.size);
                break;
            }
            case MarkerStyle.X:
            case MarkerStyle.Star:
            case MarkerStyle.Plus:
            {
                int left = this.centerX - half;
                int top = this.centerY - half;
                int right = this.centerX + half;
                int bottom = this.centerY + half;
                // A null fill skips the background, which is the glyph square grown by 2 on each
                // side; a null line skips the strokes. Star draws both the X diagonals and the
                // plus bars.
                if (fill != null)
                {
                    IntRectangle background = IntRectangle.FromLTRB(left, top, right, bottom);
                    background.Inflate(2, 2);
                    context.FillRectangle(fill, background);
                }
                if (line != null)
                {
                    bool isX = this.style == MarkerStyle.X;
                    bool isPlus = this.style == MarkerStyle.Plus;
                    bool isStar = this.style == MarkerStyle.Star;
                    if (isX || isStar)
                    {
                        context.StrokeLine(line, left, top, right, bottom);
                        context.StrokeLine(line, left, bottom, right, top);
                    }
                    if (isPlus || isStar)
                    {
                        context.StrokeLine(line, this.centerX, top, this.centerX, bottom);
                        context.StrokeLine(line, left, this.centerY, right, this.centerY);
                    }
                }
                break;
            }
        }
    }

    internal void Initialize(int centerX, int centerY, int size, MarkerStyle style, int dataIndex, LinkFlags flags)
    {
        this.centerX = centerX;
        this.centerY = centerY;
        this.size = size;
        this.style = style;
        this.dataIndex = dataIndex;
        this.flags = flags;
    }

    #region Nested Types

    #region Nested type: MarkerList

    /// <summary>
    /// Collects markers for one series renderer and draws them. Reset starts a batch and sets the
    /// connector and marker-line flags, AddMarker records the other two flags as markers arrive,
    /// and DrawMarkers reads all four.
    /// </summary>
    internal class MarkerList
    {
        private readonly SeriesRenderer.CartesianRenderer renderer;

        private readonly List<Marker> markers;

        /// <summary>
        /// Four bits used under the names of the methods below: Locked for HasConnectors and Hidden
        /// for HasMarkerLines, both set only by Reset; Formulas once a flagged marker is added;
        /// Structure once a drawable one is added. Only Reset clears them, so ClearMarkers alone
        /// leaves them set.
        /// </summary>
        private ProtectFlags flags;

        internal MarkerList(SeriesRenderer.CartesianRenderer renderer)
        {
            this.renderer = renderer;
            this.markers = new List<Marker>();
        }

        internal Marker this[int index]
        {
            get { return this.markers[index]; }
        }

        internal int GetCount()
        {
            return this.markers.Count;
        }

        internal bool HasConnectors()
        {
            return (this.flags & ProtectFlags.Locked) != 0;
        }

        internal bool HasSelectedMarkers()
        {
            return (this.flags & ProtectFlags.Formulas) != 0;
        }

        internal bool HasMarkerFills()
        {
            return (this.flags & ProtectFlags.Structure) != 0;
        }

        internal bool HasMarkerLines()
        {
            return (this.flags & ProtectFlags.Hidden) != 0;
        }

        internal void AddMarker(int centerX, int centerY, int size, MarkerStyle style, int dataIndex, LinkFlags linkFlags)
        {
            Marker marker = Marker.Empty;
            marker.Initialize(centerX, centerY, size, style, dataIndex, linkFlags);
            // The first marker has no earlier marker to connect to, so its flag is cleared; in
            // DrawMarkers a flagged marker adds a segment to the run started by earlier markers.
            if (this.GetCount() == 0)
            {
                marker.SetFlagged(false);
            }
            if (marker.IsFlagged())
            {
                this.flags |= ProtectFlags.Formulas;
            }
            if (marker.IsDrawable())
            {
                this.flags |= ProtectFlags.Structure;
            }
            this.markers.Add(marker);
        }

        internal void ClearMarkers()
        {
            this.markers.Clear();
        }

        /// <summary>
        /// Works in two parts. The first draws polylines through marker centers when some marker is
        /// flagged, the drawing target is Wednesday and there are at least two markers. The second
        /// draws marker shapes when some marker is drawable, using a per-point format where one
        /// exists and the series format otherwise.
        /// </summary>
        internal void DrawMarkers(ChartUpdateContext context)
        {
            bool isActive = context.GetDrawingTarget() == Weekday2.Wednesday;
            RenderContext renderContext = context.GetRenderer();
            int count = this.GetCount();
            ChartRecords.ChartRecord.DataPoint.DataPointCollection record = this.renderer.ChartFormat().GetPoints();
            SeriesStyle seriesFormat = record.GetPointLabelPosition();
            IChartFormat chartFormat = record.GetPointLabelSet();
            ILineFormat line = chartFormat.Line;
            // Built from the series format's line, this style is used for segments without their
            // own point format and also decides the branch without connectors below.
            LineStyle2 defaultLine = context.CreateLineStyleFull(line, 1584f, LineCap2.Round, LineJoin2.Round);
            if (this.HasSelectedMarkers() && isActive && count > 1)
            {
                List<GridPoint> points = context.GetPooledShapeList(0, count);
                PolylineRun.PolylineRunBuilder builder = context.GetScratchBuffer();
                // Segments are 0.5 wide when HasMarkerLines is set, otherwise 0.
                float lineWidth = this.HasMarkerLines() ? 0.5f : 0f;
                // A flagged marker adds its segment style before its center is appended; an
                // unflagged one flushes the run so far and starts a new run with its own center.
                // Example: flags F,T,T,F,T give one run through markers 0, 1 and 2 and another
                // through 3 and 4.
                for (int i = 0; i < count; i++)
                {
                    Marker marker = this.markers[i];
                    if (marker.IsFlagged())
                    {
                        LineStyle2 segmentLine = null;
                        IChartFormat pointFormat = record.GetPointWidth(marker.GetDataIndex(), false, true, false);
                        if (pointFormat != null)
                        {
                            ILineFormat pointLine = pointFormat.Line;
                            segmentLine = context.CreateLineStyleFull(pointLine, 1584f, LineCap2.Round, LineJoin2.Round);
                        }
                        else
                        {
                            segmentLine = defaultLine;
                        }
                        builder.AddSegment(segmentLine, lineWidth);
                    }
                    else
                    {
                        builder.Flush(points);
                        points.Clear();
                    }
                    points.Add(marker.GetCenter());
                }
                // Flushes the last run; RenderAll then draws everything the builder collected.
                builder.Flush(points);
                builder.RenderAll(renderContext);
            }
            if (this.HasMarkerFills() && count > 0)
            {
                // With connectors, shapes are drawn only in the Wednesday pass, and the method
                // returns afterwards, so this branch never reaches the inline-edit calls below.
                if (this.HasConnectors())
                {
                    if (!isActive)
                    {
                        return;
                    }
                    IFillFormat fill = chartFormat.Fill;
                    for (int j = 0; j < count; j++)
                    {
                        Marker marker = this.markers[j];
                        if (marker.IsDrawable())
                        {
                            // The per-point format comes from GetPointWidth; when it is null, the
                            // series chart format's fill and line are used.
                            IChartFormat pointFormat = record.GetPointWidth(marker.GetDataIndex(), true, false, false);
                            IFillFormat pointFill;
                            ILineFormat pointLine;
                            if (pointFormat != null)
                            {
                                pointFill = pointFormat.Fill;
                                pointLine = pointFormat.Line;
                            }
                            else
                            {
                                pointFill = fill;
                                pointLine = line;
                            }
                            BorderStyle2 fillStyle = context.CreateFillStyleFull(pointFill, marker.GetBounds(), false, false, marker.HasOutline());
                            LineStyle2 lineStyle = context.CreateLineStyle(pointLine);
                            marker.Draw(renderContext, fillStyle, lineStyle);
                        }
                    }
                    return;
                }
                // Without connectors, the series markers draw only when exactly one holds: the
                // pass is active, or a default line exists. The draw is wrapped between EndInlineEdit
                // and BeginInlineEdit.
                if (isActive ? defaultLine == null : defaultLine != null)
                {
                    return;
                }
                context.EndInlineEdit();
                ChartFormat seriesChartFormat = seriesFormat.GetMarker().GetFormat();
                IFillFormat seriesFill = ((IChartFormat) seriesChartFormat).Fill;
                ILineFormat seriesLine = ((IChartFormat) seriesChartFormat).Line;
                for (int k = 0; k < count; k++)
                {
                    Marker marker = this.markers[k];
                    if (marker.IsDrawable())
                    {
                        IFillFormat pointFill;
                        ILineFormat pointLine;
                        // Here the per-point override comes from GetPointLine and its marker
                        // format; without one, the series marker format's fill and line are used.
                        SeriesStyle pointSeriesFormat = record.GetPointLine(marker.GetDataIndex(), false, true, true);
                        if (pointSeriesFormat != null)
                        {
                            ChartFormat pointChartFormat = pointSeriesFormat.GetMarker().GetFormat();
                            pointFill = ((IChartFormat) pointChartFormat).Fill;
                            pointLine = ((IChartFormat) pointChartFormat).Line;
                        }
                        else
                        {
                            pointFill = seriesFill;
                            pointLine = seriesLine;
                        }
                        BorderStyle2 fillStyle = context.CreateFillStyleFull(pointFill, marker.GetBounds(), false, false, marker.HasOutline());
                        LineStyle2 lineStyle = context.CreateLineStyle(pointLine);
                        marker.Draw(renderContext, fillStyle, lineStyle);
                    }
                }
                context.BeginInlineEdit(0, 0);
            }
        }

        /// <summary>
        /// Starts a new batch: it clears the markers, sets the list capacity, clears all four
        /// flags, then sets Locked and Hidden from the arguments. A negative capacity makes
        /// List&lt;T&gt;.Capacity throw ArgumentOutOfRangeException.
        /// </summary>
        internal void Reset(int capacity, bool hasConnectors, bool hasMarkerLines)
        {
            this.ClearMarkers();
            this.markers.Capacity = capacity;
            this.flags = ProtectFlags.NoneProtect;
            if (hasConnectors)
            {
                this.flags |= ProtectFlags.Locked;
            }
            if (hasMarkerLines)
            {
                this.flags |= ProtectFlags.Hidden;
            }
        }
    }

    #endregion

    #endregion
}

#pragma warning restore 1591
