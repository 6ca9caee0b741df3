/*
 * Gathers axes, bar groups, series and data points while a chart is read, then pushes the gathered
 * settings onto the chart in one pass. Callers add axes with AddAxis and groups with AddBarGroup,
 * record axis ids on each group, and call Apply once reading is done. Apply links each group to
 * its axes by id, picks an axis-group index for every group, applies each axis and then each
 * group's series. Nested builders record a flag bit for every value they are given, so only values
 * that were read get written. Reset empties all state so one instance can gather another chart.
 */
using SpreadsheetGear.Charts;
using System;
using System.Collections.Generic;

internal class ChartBuilder2
{
    /// <summary>
    /// Kept in the order groups were added; each loop in Apply walks them in that order, which
    /// decides the last axis number seen and which group's IsMarked value an axis keeps.
    /// </summary>
    private readonly List<BarGroupBuilder> barGroups;
    private readonly List<AxisBuilder> axes;
    /// <summary>
    /// The axis most recently returned by AddAxis. FinishCurrentAxis commits its label, and
    /// AxisBuilder.Detach clears it.
    /// </summary>
    private AxisBuilder currentAxis;
    /// <summary>
    /// Turned on as soon as any added group reports IsBubbleSeries, and only Reset turns it off
    /// again.
    /// </summary>
    private bool isStacked;
    private int categoryAxisCount;
    private int valueAxisCount;
    private short axisGroup;

    internal ChartBuilder2()
    {
        this.barGroups = new List<BarGroupBuilder>();
        this.axes = new List<AxisBuilder>();
    }

    internal List<AxisBuilder> Axes()
    {
        return this.axes;
    }

    internal int CategoryAxisCount()
    {
        return this.categoryAxisCount;
    }

    internal int ValueAxisCount()
    {
        return this.valueAxisCount;
    }

    /// <summary>
    /// Reset stores -1, and only that value reads as no axis group here; the constructor leaves the
    /// field at 0, which counts as set.
    /// </summary>
    internal bool HasAxisGroup()
    {
        return this.axisGroup != -1;
    }

    internal bool IsStacked()
    {
        return this.isStacked;
    }

    internal short AxisGroup()
    {
        return this.axisGroup;
    }

    internal AxisBuilder AddAxis(AxisAdapter axis)
    {
        this.currentAxis = new AxisBuilder(this, axis);
        // Only Value and Category axes are counted; an axis of any other type is still listed and
        // becomes current, but neither counter changes.
        switch (axis.Type)
        {
            case AxisType.Value:
                this.valueAxisCount++;
                break;

            case AxisType.Category:
                this.categoryAxisCount++;
                break;
        }
        this.axes.Add(this.currentAxis);
        return this.currentAxis;
    }

    internal BarGroupBuilder AddBarGroup(ChartContext group)
    {
        BarGroupBuilder item = new BarGroupBuilder(this, group);
        // OR-ing means one bubble group keeps the flag on, whatever groups are added after it.
        this.isStacked |= group.IsBubbleSeries();
        this.barGroups.Add(item);
        return item;
    }

    internal void SetAxisGroup(short axisGroup)
    {
        this.axisGroup = axisGroup;
    }

    /// <summary>
    /// An empty group list is reported to the reader, but the method carries on; the group loops
    /// then do nothing and only the axes are applied.
    /// </summary>
    internal void Apply(ElementReader reader)
    {
        int count = this.barGroups.Count;
        if (count < 1)
        {
            reader.ReportError();
        }
        // Ends up holding the axis number of the last group in list order that resolved at least
        // one axis, or -1 when none did.
        int lastAxisNumber = -1;
        for (int i = 0; i < count; i++)
        {
            BarGroupBuilder barGroup = this.barGroups[i];
            barGroup.ResolveAxes();
            if (barGroup.HasAxes())
            {
                int axisNumber = barGroup.FirstAxis().AxisNumber();
                barGroup.Group().SetAxisGroupIndex(axisNumber);
                lastAxisNumber = axisNumber;
            }
        }
        // Groups without axes go to the index not used last. If the last resolved group used axis
        // number 0, the others get 1; if it used 1, or no group resolved, they get 0.
        int defaultAxisNumber = (lastAxisNumber == 0) ? 1 : 0;
        for (int j = 0; j < count; j++)
        {
            BarGroupBuilder barGroup = this.barGroups[j];
            // This checks for recorded ids, not resolved axes, so a group whose ids matched no
            // axis is left out of both loops and its index is never set here.
            if (!barGroup.HasAxisIds())
            {
                barGroup.Group().SetAxisGroupIndex(defaultAxisNumber);
            }
        }
        // Axes are applied only after every group has resolved, so the IsMarked value each label
        // reads when choosing its default rotation is already final.
        int axisCount = this.axes.Count;
        for (int k = 0; k < axisCount; k++)
        {
            this.axes[k].Apply();
        }
        for (int m = 0; m < count; m++)
        {
            this.barGroups[m].ApplySeries();
        }
    }

    /// <summary>
    /// Commits the label of the latest axis only; an axis that is no longer current keeps its label
    /// uncommitted.
    /// </summary>
    internal void FinishCurrentAxis()
    {
        if (this.currentAxis != null)
        {
            this.currentAxis.CommitLabel();
        }
    }

    /// <summary>
    /// Linear scan in insertion order. With duplicate ids the first axis added wins; an unknown id
    /// gives null, which ResolveAxes skips.
    /// </summary>
    internal AxisBuilder FindAxis(int id)
    {
        int count = this.axes.Count;
        int index = 0;
        while (true)
        {
            if (index >= count)
            {
                return null;
            }
            AxisBuilder axis = this.axes[index];
            if (axis.Id() == id)
            {
                return axis;
            }
            index++;
        }
    }

    /// <summary>
    /// Sets axisGroup to -1, unlike the constructor, so HasAxisGroup is false after a reset until
    /// SetAxisGroup is called.
    /// </summary>
    internal void Reset()
    {
        this.axes.Clear();
        this.barGroups.Clear();
        this.currentAxis = null;
        this.isStacked = false;
        this.categoryAxisCount = 0;
        this.valueAxisCount = 0;
        this.axisGroup = -1;
    }

    /// <summary>
    /// Holds the settings read for one axis until ChartBuilder2.Apply writes them, together with an
    /// optional label builder for the axis title.
    /// </summary>
    internal class AxisBuilder
    {
        private readonly ChartBuilder2 owner;
        private readonly AxisAdapter axis;
        private AxisLabelBuilder labelBuilder;
        /// <summary>
        /// Stays 0 until Id(int) is called; FindAxis matches on this value.
        /// </summary>
        private int id;
        private AxisFlags flags;
        private AxisCrosses crosses;
        private double crossesAt;
        private bool betweenCategories;
        /// <summary>
        /// Written by BarGroupBuilder.ResolveAxes from the referencing group's IsHorizontalBar;
        /// when several groups share the axis, the last one resolved decides.
        /// </summary>
        private bool isMarked;

        internal AxisBuilder(ChartBuilder2 owner, AxisAdapter axis)
        {
            this.owner = owner;
            this.axis = axis;
            this.flags = AxisFlags.None;
        }

        internal AxisAdapter Axis()
        {
            return this.axis;
        }

        /// <summary>
        /// Read from the adapter's axis-group index; ChartBuilder2.Apply copies the first resolved
        /// axis's number onto its bar group.
        /// </summary>
        internal int AxisNumber()
        {
            return this.axis.GetAxisGroupIndex();
        }

        internal int Id()
        {
            return this.id;
        }

        internal void Id(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Each setter records a flag so that Apply writes only the values that were explicitly
        /// read. Unset values such as betweenCategories = false are never pushed.
        /// </summary>
        internal void BetweenCategories(bool betweenCategories)
        {
            this.betweenCategories = betweenCategories;
            this.flags |= AxisFlags.BetweenCategories;
        }

        internal void Crosses(AxisCrosses crosses)
        {
            this.crosses = crosses;
            this.flags |= AxisFlags.Crosses;
        }

        internal void CrossesAt(double crossesAt)
        {
            this.crossesAt = crossesAt;
            this.flags |= AxisFlags.CrossesAt;
        }

        internal bool IsMarked()
        {
            return this.isMarked;
        }

        internal void IsMarked(bool isMarked)
        {
            this.isMarked = isMarked;
        }

        internal AxisType Type()
        {
            return this.axis.Type;
        }

        /// <summary>
        /// Replaces any earlier label builder, so only the latest one is committed by CommitLabel
        /// and applied by Apply.
        /// </summary>
        internal AxisLabelBuilder CreateLabelBuilder(AxisAdapter.AxisTitleWrapper title)
        {
            return (this.labelBuilder = new AxisLabelBuilder(this, title));
        }

        /// <summary>
        /// Scale settings describe the perpendicular axis and go to its scale, only for Category and
        /// Value axes, in the order between, crosses-at, then crosses. The label is applied for
        /// any axis type.
        /// </summary>
        internal void Apply()
        {
            AxisType type = this.Type();
            if ((type == AxisType.Category) || (type == AxisType.Value))
            {
                // The settings are written to the scale of the crossing axis returned by
                // GetCrossAxis, not to this axis.
                AxisAdapter.AxisScale scale = this.axis.GetCrossAxis().GetScale();
                // Between-categories is skipped when the crossing axis has a value scale, even if
                // it was read.
                if ((this.flags & AxisFlags.BetweenCategories) != AxisFlags.None && !scale.IsValueScale())
                {
                    scale.SetBetweenCategories(this.betweenCategories);
                }
                if ((this.flags & AxisFlags.CrossesAt) != AxisFlags.None)
                {
                    scale.SetCrossesAt(this.crossesAt, false);
                }
                if ((this.flags & AxisFlags.Crosses) != AxisFlags.None)
                {
                    scale.SetCrosses(this.crosses);
                }
            }
            if (this.labelBuilder != null)
            {
                this.labelBuilder.Apply();
            }
        }

        internal void CommitLabel()
        {
            if (this.labelBuilder != null)
            {
                this.labelBuilder.Commit();
            }
        }

        /// <summary>
        /// Makes the owner forget its current axis, so a later FinishCurrentAxis commits nothing
        /// for this one.
        /// </summary>
        internal void Detach()
        {
            this.owner.currentAxis = null;
        }

        /// <summary>
        /// One bit per optional scale setting; Apply tests each bit on its own, so any mix can be
        /// written.
        /// </summary>
        [Flags]
        private enum AxisFlags
        {
            None = 0,
            Crosses = 1,
            CrossesAt = 2,
            BetweenCategories = 4
        }

        /// <summary>
        /// Decides whether an axis title gets its default rotation. Committing the label suppresses
        /// the default; MarkApplied, if called before Commit, keeps the default in force.
        /// </summary>
        internal class AxisLabelBuilder
        {
            private readonly AxisBuilder axisBuilder;
            private readonly AxisAdapter.AxisTitleWrapper title;
            private AxisLabelFlags flags;
            /// <summary>
            /// Starts true. Once MarkApplied clears it, Commit has no effect, so the default
            /// rotation is applied later.
            /// </summary>
            private bool canCommit;

            internal AxisLabelBuilder(AxisBuilder axisBuilder, AxisAdapter.AxisTitleWrapper title)
            {
                this.axisBuilder = axisBuilder;
                this.title = title;
                this.flags = AxisLabelFlags.None;
                this.canCommit = true;
            }

            /// <summary>
            /// The rotation depends on the owning axis's IsMarked, which reflects whether a group
            /// using it is a horizontal bar.
            /// </summary>
            internal void Apply()
            {
                if ((this.flags & AxisLabelFlags.Committed) == AxisLabelFlags.None)
                {
                    this.title.ApplyDefaultRotation(this.axisBuilder.IsMarked());
                }
            }

            /// <summary>
            /// Setting the bit repeatedly has no further effect; no method clears it.
            /// </summary>
            internal void Commit()
            {
                if (this.canCommit)
                {
                    this.flags |= AxisLabelFlags.Committed;
                }
            }

            /// <summary>
            /// Has to run before Commit to matter, because it does not clear a Committed bit that
            /// is already set.
            /// </summary>
            internal void MarkApplied()
            {
                this.canCommit = false;
            }

            [Flags]
            private enum AxisLabelFlags
            {
                None = 0,
                Committed = 1
            }
        }
    }

    /// <summary>
    /// Collects one chart group's referenced axis ids, optional shape and series, and applies them
    /// during ChartBuilder2.Apply.
    /// </summary>
    internal class BarGroupBuilder
    {
        private readonly ChartBuilder2 owner;
        private readonly ChartContext group;
        private readonly List<SeriesBuilder> series;
        /// <summary>
        /// Raw ids as read; the AxisBuilder objects they name are looked up into axes only by
        /// ResolveAxes.
        /// </summary>
        private readonly List<int> axisIds;
        private readonly List<AxisBuilder> axes;
        /// <summary>
        /// Created on first FormatState call. SeriesBuilder.Apply reads the field directly, so a
        /// group that never asked for it counts as having no fill format.
        /// </summary>
        private SeriesBuilder.PointBuilder.ReadState formatState;
        private BarGroupFlags flags;
        private BarShape shape;

        internal BarGroupBuilder(ChartBuilder2 owner, ChartContext group)
        {
            this.owner = owner;
            this.group = group;
            this.axisIds = new List<int>();
            this.axes = new List<AxisBuilder>();
            this.series = new List<SeriesBuilder>();
            this.flags = BarGroupFlags.None;
        }

        internal List<int> AxisIds()
        {
            return this.axisIds;
        }

        internal void Shape(BarShape shape)
        {
            this.shape = shape;
            this.flags |= BarGroupFlags.Shape;
        }

        internal ChartContext Group()
        {
            return this.group;
        }

        /// <summary>
        /// Throws on an empty list, which is why ChartBuilder2.Apply checks HasAxes first.
        /// </summary>
        internal AxisBuilder FirstAxis()
        {
            return this.axes[0];
        }

        internal bool HasAxisIds()
        {
            return this.axisIds.Count > 0;
        }

        internal bool HasAxes()
        {
            return this.axes.Count > 0;
        }

        internal void AddAxisId(int id)
        {
            this.axisIds.Add(id);
        }

        /// <summary>
        /// Clearing first means a repeated call rebuilds the list instead of adding duplicates. Ids
        /// with no matching axis are dropped, so axes can be shorter than axisIds.
        /// </summary>
        internal void ResolveAxes()
        {
            this.axes.Clear();
            int count = this.axisIds.Count;
            for (int i = 0; i < count; i++)
            {
                int id = this.axisIds[i];
                AxisBuilder axis = this.owner.FindAxis(id);
                if (axis != null)
                {
                    // Each resolved axis is marked with this group's orientation, which later
                    // decides the axis label's default rotation.
                    axis.IsMarked(this.Group().IsHorizontalBar());
                    this.axes.Add(axis);
                }
            }
        }

        internal SeriesBuilder.PointBuilder.ReadState FormatState()
        {
            if (this.formatState == null)
            {
                this.formatState = new SeriesBuilder.PointBuilder.ReadState();
            }
            return this.formatState;
        }

        internal SeriesBuilder AddSeries(ChartRecords series)
        {
            SeriesBuilder item = new SeriesBuilder(this, series);
            this.series.Add(item);
            return item;
        }

        internal void ApplySeries()
        {
            int count = this.series.Count;
            for (int i = 0; i < count; i++)
            {
                this.series[i].Apply();
            }
        }

        [Flags]
        private enum BarGroupFlags
        {
            None = 0,
            Shape = 1
        }

        /// <summary>
        /// Applies one series: inherits the group's bar shape when it has none of its own, and
        /// applies point-level label formatting.
        /// </summary>
        internal class SeriesBuilder
        {
            private readonly BarGroupBuilder barGroup;
            private readonly ChartRecords series;
            private PointBuilder.PointFormatter pointFormatter;
            private BarGroupFlags flags;
            private BarShape shape;

            internal SeriesBuilder(BarGroupBuilder barGroup, ChartRecords series)
            {
                this.barGroup = barGroup;
                this.series = series;
                this.flags = BarGroupFlags.None;
            }

            internal void Shape(BarShape shape)
            {
                this.shape = shape;
                this.flags |= BarGroupFlags.Shape;
            }

            internal PointBuilder.PointFormatter CreatePointFormatter()
            {
                this.pointFormatter = new PointBuilder.PointFormatter(this);
                return this.pointFormatter;
            }

            internal void Apply()
            {
                BarGroupFlags groupFlags = this.barGroup.flags;
                // The group's shape is copied only when the group set one and this series did not.
                // Group set Triangle and the series set nothing: the series gets Triangle; the
                // series set its own: left unchanged.
                if (((groupFlags != BarGroupFlags.None) && (0 >= (this.flags & BarGroupFlags.Shape))) && (0 != (groupFlags & BarGroupFlags.Shape)))
                {
                    this.series.GetSeriesData().GetBarShape().SetShape(this.barGroup.shape);
                }
                // When point formatting was created it takes over; the group-level fill check
                // below runs only when it was not.
                if (this.pointFormatter != null)
                {
                    this.pointFormatter.Apply();
                }
                else
                {
                    PointBuilder.ReadState state = this.barGroup.formatState;
                    if ((state != null) && state.HasFillFormat())
                    {
                        this.series.GetPoints().GetOrCreateDataLabels(Step.Read);
                    }
                }
            }

            /// <summary>
            /// Tracks what one data point read for its own label, so series-level label settings
            /// are copied only into the parts the point left unset.
            /// </summary>
            internal class PointBuilder
            {
                private readonly PointFormatter formatter;
                private readonly ChartRecords.ChartRecord.DataPoint point;
                private ReadState formatState;

                internal PointBuilder(PointFormatter formatter, ChartRecords.ChartRecord.DataPoint point)
                {
                    this.formatter = formatter;
                    this.point = point;
                    this.formatState = new ReadState();
                }

                internal ReadState FormatState()
                {
                    return this.formatState;
                }

                /// <summary>
                /// Copies formatting from the series data label onto this point's label, one part
                /// at a time, for parts the series read and the point did not.
                /// </summary>
                private void ApplyFrom(ChartRecords.DataLabelBase source, ReadState seriesState)
                {
                    // A point that read its own line format keeps its label as is; none of the
                    // parts below are copied.
                    if (!this.formatState.HasLineFormat())
                    {
                        DataLabel sourceLabel = source.GetContext();
                        DataLabel targetLabel = this.point.GetLabel().GetContext();
                        // Example: series state Fill and Text, point state Text. Position and the
                        // shown flags are copied here, while the number format below is kept
                        // because the point already has text.
                        if (!this.formatState.HasFillFormat() && seriesState.HasFillFormat())
                        {
                            targetLabel.SetPosition(sourceLabel.GetPosition());
                            targetLabel.SetBubbleSizeShown(sourceLabel.IsBubbleSizeShown());
                            targetLabel.SetLegendKeyShown(sourceLabel.IsLegendKeyShown());
                            targetLabel.SetCategoryNameShown(sourceLabel.IsCategoryNameShown());
                            targetLabel.SetPercentShown(sourceLabel.IsPercentShown());
                            targetLabel.SetValueShown(sourceLabel.IsValueShown());
                        }
                        if (!this.formatState.HasTextFormat() && seriesState.HasTextFormat())
                        {
                            targetLabel.GetFormatting().SetNumberFormat(sourceLabel.GetFormatting().GetNumberFormat());
                        }
                        if (!this.formatState.HasMarkerFormat() && seriesState.HasMarkerFormat())
                        {
                            targetLabel.GetShapeFormat().CopyFrom(sourceLabel.GetShapeFormat());
                        }
                    }
                }

                /// <summary>
                /// Gathers the points of one series with the series-level read state, and pushes
                /// the series data label onto each point when applied.
                /// </summary>
                internal class PointFormatter
                {
                    private readonly SeriesBuilder seriesBuilder;
                    private readonly List<PointBuilder> points;
                    private ReadState formatState;

                    internal PointFormatter(SeriesBuilder seriesBuilder)
                    {
                        this.seriesBuilder = seriesBuilder;
                        this.points = new List<PointBuilder>();
                        this.formatState = new ReadState();
                    }

                    internal ReadState FormatState()
                    {
                        return this.formatState;
                    }

                    internal SeriesBuilder SeriesBuilder()
                    {
                        return this.seriesBuilder;
                    }

                    internal PointBuilder AddPoint(ChartRecords.ChartRecord.DataPoint point)
                    {
                        PointBuilder item = new PointBuilder(this, point);
                        this.points.Add(item);
                        return item;
                    }

                    internal void Apply()
                    {
                        // Nothing is copied when the series read no format at all or read a line
                        // format; a series with no data label is skipped as well.
                        if (this.formatState.HasAnyFlag() && !this.formatState.HasLineFormat())
                        {
                            ChartRecords.DataLabelBase source = this.seriesBuilder.series.GetPoints().GetSeriesDataLabel();
                            if (source != null)
                            {
                                int count = this.points.Count;
                                for (int i = 0; i < count; i++)
                                {
                                    this.points[i].ApplyFrom(source, this.formatState);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Bit set of the format parts read for a series or a point. Each setter only ever
                /// adds its bit and nothing clears one, so the set only grows.
                /// </summary>
                internal class ReadState
                {
                    private FormatOptions flags;

                    internal ReadState()
                    {
                        this.flags = FormatOptions.None;
                    }

                    internal FormatOptions Flags()
                    {
                        return this.flags;
                    }

                    internal bool HasAnyFlag()
                    {
                        return this.flags != FormatOptions.None;
                    }

                    internal bool HasLineFormat()
                    {
                        return (this.flags & FormatOptions.Line) != FormatOptions.None;
                    }

                    internal void SetLineFormat(bool value)
                    {
                        this.flags |= FormatOptions.Line;
                    }

                    internal bool HasFillFormat()
                    {
                        return (this.flags & FormatOptions.Fill) != FormatOptions.None;
                    }

                    internal void SetFillFormat(bool value)
                    {
                        this.flags |= FormatOptions.Fill;
                    }

                    internal bool HasTextFormat()
                    {
                        return (this.flags & FormatOptions.Text) != FormatOptions.None;
                    }

                    internal void SetTextFormat(bool value)
                    {
                        this.flags |= FormatOptions.Text;
                    }

                    internal bool HasMarkerFormat()
                    {
                        return (this.flags & FormatOptions.Marker) != FormatOptions.None;
                    }

                    internal void SetMarkerFormat(bool value)
                    {
                        this.flags |= FormatOptions.Marker;
                    }
                }

                /// <summary>
                /// Distinct powers of two, so the parts combine freely in one value.
                /// </summary>
                [Flags]
                internal enum FormatOptions
                {
                    None = 0,
                    Line = 1,
                    Fill = 2,
                    Text = 4,
                    Marker = 8
                }
            }
        }
    }
}
