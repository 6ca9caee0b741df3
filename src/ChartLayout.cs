/*
 * Builds the layout data for a chart: one series layout per chart group with one item per series,
 * exactly two axis groups, and an optional legend entry list. The constructor only scans
 * structure: series layouts and their items load point counts, then axis groups pick data sources,
 * number formats and an optional DateAxisScaler from the series layouts whose axis group index
 * matches. The numeric pass is deferred until an accessor is called with ensureLayout true, and it
 * runs at most once. In that pass every series layout renders its points into one shared
 * LayoutContext, which accumulates X, Y and bubble ranges, stacking, high-low and up-down ranges,
 * error bars and trendline fits. Axis groups then merge the per-layout ranges and remap positions
 * through their scaler, and the legend entries are built last.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Root object that the nested collections reach back through for the chart adapter and for each
/// other's collections.
/// </summary>
internal class ChartLayout
{
	/// <summary>
	/// Per axis group summary: the first values, X-values and category references found among
	/// matching series, the number formats taken from them, merged value and category bounds, and
	/// an optional DateAxisScaler whose presence changes how category positions and ranges are
	/// produced.
	/// </summary>
	internal class AxisGroup2
	{
		/// <summary>
		/// Owns the two AxisGroup2 instances; the instances can reach the series layouts only
		/// through this collection's ChartLayout.
		/// </summary>
		internal class AxisGroupCollection
		{
			private readonly ChartLayout layout;

			private readonly List<ChartLayout.AxisGroup2> groups;

			internal ChartLayout GetOwner()
			{
				return this.layout;
			}

			internal AxisGroupCollection(ChartLayout layout)
			{
				this.layout = layout;
				this.groups = new List<ChartLayout.AxisGroup2>();
			}

			internal ChartLayout.AxisGroup2 GetGroup(int index)
			{
				return this.groups[index];
			}

			internal ChartAdapter GetChart()
			{
				return this.layout.GetChart();
			}

			internal int GetCount()
			{
				return this.groups.Count;
			}

			internal void BuildGroups()
			{
				// Exactly two groups are created, with indexes 0 and 1, even when no series uses
				// group 1; such a group keeps its defaults. BuildLayout reads the series layouts,
				// so SeriesLayoutCollection.BuildLayouts must already have run, which the
				// ChartLayout constructor ensures.
				for (int i = 0; i < 2; i++)
				{
					ChartLayout.AxisGroup2 item = new ChartLayout.AxisGroup2(this, i);
					item.BuildLayout();
					this.groups.Add(item);
				}
			}

			/// <summary>
			/// Must run after every series layout has rendered, because ComputeBounds copies the
			/// ranges each SeriesLayout stored at the end of Render.
			/// </summary>
			internal void UpdateBounds(ChartLayout.LayoutContext context)
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					this.groups[i].ComputeBounds(context);
				}
			}

			/// <summary>
			/// Runs after UpdateBounds, because ApplyBounds passes the merged minX and maxX to the
			/// scaler.
			/// </summary>
			internal void ApplyLayout(ChartLayout.LayoutContext context)
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					this.groups[i].ApplyBounds(context);
				}
			}
		}

		private readonly ChartLayout.AxisGroup2.AxisGroupCollection owner;

		private readonly int groupIndex;

		/// <summary>
		/// Categories reference of the first bubble series in this group; when set it takes
		/// precedence over categorySource for the category number format.
		/// </summary>
		private ChartSeriesReference xValuesSource;

		/// <summary>
		/// Values reference of the first matching series item, whatever the series kind, visited in
		/// layout order and then item order.
		/// </summary>
		private ChartSeriesReference valuesSource;

		/// <summary>
		/// First categories reference of a non-bubble series. A later Approved reference can
		/// replace a non-Approved one while no date scale has been chosen.
		/// </summary>
		private ChartSeriesReference categorySource;

		private NumberFormat2 categoryFormat;

		private NumberFormat2 valueFormat;

		private NumberFormat2 seriesFormat;

		/// <summary>
		/// Null unless BuildLayout chose a date scale and Configure succeeded. Its presence
		/// switches GetValueRange, GetRange and ApplyBounds from plain category indexes to scaler
		/// values.
		/// </summary>
		private DateAxisScaler dateScaler;

		/// <summary>
		/// maxY, minY, maxX and minX hold the merged value and category bounds that ComputeBounds
		/// writes.
		/// </summary>
		private double maxY;

		private double minY;

		private double maxX;

		private double minX;

		/// <summary>
		/// Taken from the element of each matching layout in turn, so the last matching layout's
		/// BubbleScale is kept.
		/// </summary>
		private double bubbleScale;

		private bool usesCategoryBinding;

		private bool hasData;

		private int maxPointCount;

		/// <summary>
		/// Stays 1 unless the category source has nested series, in which case it holds that
		/// source's SeriesCount.
		/// </summary>
		private int seriesCount;

		internal AxisGroup2(ChartLayout.AxisGroup2.AxisGroupCollection owner, int groupIndex)
		{
			this.owner = owner;
			this.groupIndex = groupIndex;
		}

		internal int GetGroupIndex()
		{
			return this.groupIndex;
		}

		internal double GetBubbleScale()
		{
			return this.bubbleScale;
		}

		internal ChartLayout.SeriesLayout.SeriesLayoutCollection GetSeriesLayouts()
		{
			return this.owner.GetOwner().GetSeriesLayouts();
		}

		internal ChartAdapter GetChart()
		{
			return this.owner.GetChart();
		}

		internal ChartSeriesReference GetLastBinding()
		{
			return this.categorySource;
		}

		internal double GetMaxValue()
		{
			return this.maxX;
		}

		internal int GetRoundedMaxValue()
		{
			// The value is clamped to 2147483646 before the cast so that rounding cannot push it
			// past the int range; for example maxX 3e9 gives 2147483646. Math.Round rounds half to
			// even, so 4.5 gives 4.
			return (int)System.Math.Round(System.Math.Min(2147483646.0, this.maxX));
		}

		internal double GetMinValue()
		{
			return this.minX;
		}

		internal double GetMaxCategory()
		{
			return this.maxY;
		}

		internal double GetMinCategory()
		{
			return this.minY;
		}

		internal DateAxisScaler GetTrendlineFit()
		{
			return this.dateScaler;
		}

		internal bool HasData()
		{
			return this.hasData;
		}

		internal bool HasTrendlineFit()
		{
			return this.dateScaler != null;
		}

		internal bool UsesCategoryBinding()
		{
			return this.usesCategoryBinding;
		}

		internal int GetSeriesCount()
		{
			return this.seriesCount;
		}

		/// <summary>
		/// True when a scaler exists but reports no data; SeriesItemLayout.Layout then sorts the
		/// points of category-indexed series.
		/// </summary>
		internal bool HasFitOverride()
		{
			return this.HasTrendlineFit() && !this.dateScaler.HasData();
		}

		internal bool HasNoCategoryAxis()
		{
			return !this.usesCategoryBinding;
		}

		internal bool HasNoCategoryBinding()
		{
			return !this.usesCategoryBinding;
		}

		/// <summary>
		/// Without a scaler, the category index serves as both the value and the snapped value,
		/// with state Start; for example index 3 gives 3 and 3. With a scaler, the value and its
		/// state come from the scaler, and the value is snapped to the scaler's base unit.
		/// </summary>
		internal void GetValueRange(int index, out double value, out double snapped, out Alignment2 state)
		{
			if (this.HasTrendlineFit())
			{
				value = this.dateScaler.GetValue(index, out state);
				snapped = this.dateScaler.Snap(this.dateScaler.BaseUnit(), value);
				return;
			}
			value = (snapped = index);
			state = Alignment2.Start;
		}

		/// <summary>
		/// Without a scaler the range runs from 1 to count, with count floored at 1: count 5 gives
		/// 1..5 and count 0 gives 1..1. With a scaler the bounds come from
		/// DateAxisScaler.GetBounds.
		/// </summary>
		internal void GetRange(int count, out double minimum, out double maximum)
		{
			if (this.HasTrendlineFit())
			{
				this.dateScaler.GetBounds(count, out minimum, out maximum);
				return;
			}
			minimum = 1.0;
			maximum = System.Math.Max(1, count);
		}

		/// <summary>
		/// Any axis type other than Category, Value or Series yields null.
		/// </summary>
		internal NumberFormat2 GetAxisFormat(SpreadsheetGear.Charts.AxisType axisType)
		{
			switch (axisType)
			{
			case SpreadsheetGear.Charts.AxisType.Category:
				return this.categoryFormat;
			case SpreadsheetGear.Charts.AxisType.Value:
				return this.valueFormat;
			case SpreadsheetGear.Charts.AxisType.Series:
				return this.seriesFormat;
			}
			return null;
		}

		/// <summary>
		/// Chooses this group's sources and formats from the series layouts whose element has this
		/// group index. All three formats start from the chart's GetAxisFormula value and are
		/// replaced only when a matching source exists.
		/// </summary>
		internal void BuildLayout()
		{
			ChartLayout.SeriesLayout.SeriesLayoutCollection layouts = this.GetSeriesLayouts();
			AxisAdapter categoryAxis = null;
			NumberFormat2 defaultFormat = this.GetChart().GetAxisFormula();
			this.categoryFormat = defaultFormat;
			this.valueFormat = defaultFormat;
			this.seriesFormat = defaultFormat;
			this.usesCategoryBinding = false;
			this.seriesCount = 1;
			int maxPoints = 0;
			bool useDateScale = false;
			int layoutCount = layouts.GetCount();
			for (int i = 0; i < layoutCount; i++)
			{
				ChartLayout.SeriesLayout layout = layouts.GetLayout(i);
				ChartContext element = layout.GetElement();
				if (element.GetAxisGroupIndex() == this.GetGroupIndex())
				{
					ChartLayout.SeriesItemLayout.SeriesItemCollection items = layout.GetItems();
					// maxPoints becomes the largest item point count over the matching layouts; it
					// is later handed to DateAxisScaler.Configure.
					maxPoints = System.Math.Max(maxPoints, items.GetMaxPointCount());
					bool isBubble = element.IsBubbleSeries();
					int itemCount = items.GetCount();
					for (int j = 0; j < itemCount; j++)
					{
						ChartRecords.ChartRecord record = items.GetItem(j).GetSeries().GetSeriesDataRef();
						ChartSeriesReference values = record.ValuesRef();
						ChartSeriesReference categories = record.CategoriesRef();
						if (this.valuesSource == null)
						{
							this.valuesSource = values;
						}
						// A bubble series contributes its categories only as X values. It never
						// sets categorySource and never triggers a date scale.
						if (isBubble)
						{
							if (this.xValuesSource == null)
							{
								this.xValuesSource = categories;
							}
						}
						else if (this.categorySource == null)
						{
							// The first non-bubble categories reference becomes the category
							// source, and its element's category axis is kept so that Configure
							// can use it if a date scale is chosen.
							this.categorySource = categories;
							categoryAxis = element.GetCategoryAxis();
							AxisAdapter.AxisScale scale = categoryAxis.GetScale();
							// A date scale is considered only when every condition holds: the axis
							// scale is not a value scale, the group supports a time scale, the
							// category type is not CategoryScale, the categories are Approved with
							// DataMode Page, the First style bit is set, and there are no nested
							// series.
							if (!scale.IsValueScale() && scale.GetGroupInfo().SupportsTimeScale() && scale.GetCategoryType() != SpreadsheetGear.Charts.CategoryType.CategoryScale && categories.ValueKind() == Stage.Approved && categories.DataMode() == Anchor.Page && (categories.StyleFlags() & Bits.First) != 0 && !categories.HasNestedSeries())
							{
								// TimeScale forces a date scale, and AutomaticScale chooses one
								// only when the primary range starts with a number. Any other
								// category type leaves useDateScale false.
								switch (scale.GetCategoryType())
								{
								case SpreadsheetGear.Charts.CategoryType.TimeScale:
									useDateScale = true;
									break;
								case SpreadsheetGear.Charts.CategoryType.AutomaticScale:
									useDateScale = categories.PrimaryRange().StartsWithNumber();
									break;
								}
							}
						}
						else if (!useDateScale && categories.ValueKind() == Stage.Approved && this.categorySource.ValueKind() != Stage.Approved)
						{
							// The source is replaced only when no date scale was chosen, the new
							// reference is Approved and the current one is not. The first Approved
							// reference therefore wins, and once a date scale is chosen the source
							// stays matched to the axis saved for Configure.
							this.categorySource = categories;
						}
					}
				}
			}
			this.maxPointCount = maxPoints;
			if (this.valuesSource != null)
			{
				this.valueFormat = this.valuesSource.PrimaryRange();
			}
			// Bubble X values take precedence over the category source for the category format.
			if (this.xValuesSource != null)
			{
				this.categoryFormat = this.xValuesSource.PrimaryRange();
			}
			else if (this.categorySource != null)
			{
				this.categoryFormat = this.categorySource.PrimaryRange();
			}
			if (this.categorySource != null)
			{
				// Category binding is on exactly when the category source has nested series.
				this.usesCategoryBinding = this.categorySource.HasNestedSeries();
				if (this.usesCategoryBinding)
				{
					// The orientation defaults to row-major, follows IsMultiColumn of the values
					// data when that data exists, and is then pushed onto the category data.
					bool rowMajor = true;
					if (this.valuesSource != null)
					{
						RangeArea.AreaCollection valueData = this.valuesSource.SeriesData();
						if (valueData != null)
						{
							rowMajor = valueData.IsMultiColumn();
						}
					}
					RangeArea.AreaCollection categoryData = this.categorySource.SeriesData();
					if (categoryData != null)
					{
						categoryData.RowMajor(rowMajor);
					}
					this.seriesCount = this.categorySource.SeriesCount();
				}
			}
			if (useDateScale)
			{
				// The scaler is created only here. If Configure returns false it is dropped, and
				// the group falls back to plain category indexes.
				this.dateScaler = new DateAxisScaler();
				if (!this.dateScaler.Configure(categoryAxis, this.categorySource, this.maxPointCount))
				{
					this.dateScaler = null;
				}
			}
		}

		/// <summary>
		/// Merges the ranges stored by matching series layouts. The first match seeds the bounds
		/// and later matches only widen them. With no match, hasData is false and all four bounds
		/// become 0.
		/// </summary>
		internal void ComputeBounds(ChartLayout.LayoutContext context)
		{
			ChartLayout.SeriesLayout.SeriesLayoutCollection layouts = this.GetSeriesLayouts();
			this.hasData = false;
			double lowY = 0.0;
			double highY = 0.0;
			double lowX = 0.0;
			double highX = 0.0;
			int count = layouts.GetCount();
			for (int i = 0; i < count; i++)
			{
				ChartLayout.SeriesLayout layout = layouts.GetLayout(i);
				ChartContext element = layout.GetElement();
				if (element.GetAxisGroupIndex() == this.GetGroupIndex())
				{
					double layoutMinY = layout.GetMinValue();
					double layoutMaxY = layout.GetMaxValue();
					// SeriesLayout.GetMaxCategory returns its minX and GetMinCategory returns its
					// maxX, so lowX and highX do receive each layout's minimum and maximum X.
					double layoutMinX = layout.GetMaxCategory();
					double layoutMaxX = layout.GetMinCategory();
					if (this.hasData)
					{
						if (layoutMinY < lowY)
						{
							lowY = layoutMinY;
						}
						if (layoutMaxY > highY)
						{
							highY = layoutMaxY;
						}
						if (layoutMinX < lowX)
						{
							lowX = layoutMinX;
						}
						if (layoutMaxX > highX)
						{
							highX = layoutMaxX;
						}
					}
					else
					{
						lowY = layoutMinY;
						highY = layoutMaxY;
						lowX = layoutMinX;
						highX = layoutMaxX;
						this.hasData = true;
					}
					this.bubbleScale = element.BubbleScale;
				}
			}
			this.minY = lowY;
			this.maxY = highY;
			this.minX = lowX;
			this.maxX = highX;
		}

		/// <summary>
		/// Does work only when a scaler exists. It hands the merged X bounds to the scaler, then
		/// has each matching layout collect its points through the context.
		/// </summary>
		internal void ApplyBounds(ChartLayout.LayoutContext context)
		{
			if (this.HasTrendlineFit())
			{
				this.dateScaler.SetRange(this.minX, this.maxX);
				ChartLayout.SeriesLayout.SeriesLayoutCollection layouts = this.GetSeriesLayouts();
				int count = layouts.GetCount();
				for (int i = 0; i < count; i++)
				{
					ChartLayout.SeriesLayout layout = layouts.GetLayout(i);
					if (layout.GetElement().GetAxisGroupIndex() == this.GetGroupIndex())
					{
						// The context's axis group was last set by Initialize for whichever layout
						// rendered last, so it must point at this group before Collect reads the
						// scaler through context.GetTrendlineFit.
						context.SetAxisGroup(this);
						layout.Collect(context);
					}
				}
			}
		}
	}

	/// <summary>
	/// Layout of one chart group. It holds the series items, the per-point stacking totals and
	/// high-low and up-down ranges built during Render, and a snapshot of the ranges the context
	/// reached for this group.
	/// </summary>
	internal class SeriesLayout
	{
		internal class SeriesLayoutCollection
		{
			private readonly ChartLayout layout;

			private readonly List<ChartLayout.SeriesLayout> layouts;

			internal ChartLayout GetOwner()
			{
				return this.layout;
			}

			internal SeriesLayoutCollection(ChartLayout layout)
			{
				this.layout = layout;
				this.layouts = new List<ChartLayout.SeriesLayout>();
			}

			internal ChartLayout.SeriesLayout GetLayout(int index)
			{
				return this.layouts[index];
			}

			internal ChartAdapter GetChart()
			{
				return this.layout.GetChart();
			}

			internal int GetCount()
			{
				return this.layouts.Count;
			}

			internal ChartLayout.SeriesLayout GetFirst()
			{
				return this.layouts[0];
			}

			internal void BuildLayouts()
			{
				// Creates one layout per chart group in list order. BuildItems loads only item
				// settings and point counts; values are read later during Render.
				ChartContext.ChartGroupCollection groups = this.GetChart().GetChartGroups();
				int count = groups.Count;
				for (int i = 0; i < count; i++)
				{
					ChartContext chartGroup = groups.GetChartGroupList()[i];
					ChartLayout.SeriesLayout item = new ChartLayout.SeriesLayout(this, chartGroup);
					item.BuildItems();
					this.layouts.Add(item);
				}
			}

			/// <summary>
			/// Renders the layouts in order with one shared context; Initialize resets its ranges
			/// at the start of each layout.
			/// </summary>
			internal void ApplyLayouts(ChartLayout.LayoutContext context)
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					this.layouts[i].Render(context);
				}
			}
		}

		private readonly ChartLayout.SeriesLayout.SeriesLayoutCollection owner;

		private readonly ChartContext chartGroup;

		private readonly ChartLayout.SeriesItemLayout.SeriesItemCollection items;

		/// <summary>
		/// One entry per point index: the lowest plotted value across series goes into the limit
		/// and the highest into the margin.
		/// </summary>
		private Position2.PositionList highLowValues;

		/// <summary>
		/// One entry per point index: the first series' value is the margin and the last series'
		/// value is the limit.
		/// </summary>
		private Position2.PositionList upDownValues;

		/// <summary>
		/// Per-point sums of absolute values, used only for 100% stacking. It is allocated from the
		/// X workspace inside Render and set back to null in its finally block.
		/// </summary>
		private Matrix2 stackTotals;

		private bool hasDropLines;

		private bool hasHiLoLines;

		private bool hasUpDownBars;

		/// <summary>
		/// maxY, minY, maxX, minX and the two bubble fields are copied from the context at the end
		/// of Render, and may be replaced by ApplyLogScale afterwards.
		/// </summary>
		private double maxY;

		private double minY;

		private double maxX;

		private double minX;

		private double bubbleX;

		private double bubbleY;

		internal SeriesLayout(ChartLayout.SeriesLayout.SeriesLayoutCollection owner, ChartContext chartGroup)
		{
			this.owner = owner;
			this.chartGroup = chartGroup;
			this.items = new ChartLayout.SeriesItemLayout.SeriesItemCollection(this);
		}

		internal ChartLayout.AxisGroup2 GetAxisGroup()
		{
			// Passes ensureLayout true. When this is reached during layout, EnsureLayout has
			// already set isLaidOut, so the call returns the group without starting the layout
			// again.
			return this.GetOwner().GetAxisGroup(this.GetElement().GetAxisGroupIndex(), true);
		}

		internal ChartContext GetElement()
		{
			return this.chartGroup;
		}

		internal ChartAdapter GetChart()
		{
			return this.owner.GetChart();
		}

		internal ChartLayout GetOwner()
		{
			return this.owner.GetOwner();
		}

		internal double GetBubbleMin()
		{
			return this.bubbleX;
		}

		internal double GetBubbleMax()
		{
			return this.bubbleY;
		}

		/// <summary>
		/// Returns maxX, while GetMaxCategory below returns minX; AxisGroup2.ComputeBounds reads
		/// them with this pairing.
		/// </summary>
		internal double GetMinCategory()
		{
			return this.maxX;
		}

		internal double GetMaxCategory()
		{
			return this.minX;
		}

		internal double GetMaxValue()
		{
			return this.maxY;
		}

		internal double GetMinValue()
		{
			return this.minY;
		}

		internal int GetPointCount()
		{
			return this.items.GetMaxPointCount();
		}

		internal Position2.PositionList GetHighLowValues()
		{
			return this.highLowValues;
		}

		internal Position2.PositionList GetUpDownValues()
		{
			return this.upDownValues;
		}

		internal ChartLayout.SeriesItemLayout.SeriesItemCollection GetItems()
		{
			return this.items;
		}

		internal bool HasDropLines()
		{
			return this.hasDropLines;
		}

		internal bool HasHiLoLines()
		{
			return this.hasHiLoLines;
		}

		internal bool HasUpDownBars()
		{
			return this.hasUpDownBars;
		}

		/// <summary>
		/// Divides the value by the point's stack total, for example a total of 4 turns 1 into
		/// 0.25. It returns false and leaves the value unchanged when the total is 0, meaning no
		/// series plotted a value there. It works only while stackTotals exists, that is during a
		/// 100% stacked Render, which is also when RenderItems computes error bars.
		/// </summary>
		internal bool ScaleValue(int index, ref double value)
		{
			double total = this.stackTotals[index, 0];
			if (total > 0.0)
			{
				value /= total;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only closed points are scaled. Both the margin, which holds the cumulative stack top,
		/// and any limit, which holds the base below it, are divided by the same total.
		/// </summary>
		internal bool ScalePoint(int index, Position2 point)
		{
			if (point != null && point.IsClosed())
			{
				double total = this.stackTotals[index, 0];
				if (total > 0.0)
				{
					point.SetMargin(point.GetMargin() / total);
					if (point.HasLimit())
					{
						point.SetLimit(point.GetLimit() / total);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns whatever Find gives for the point index, which can be null; the callers check
		/// for null.
		/// </summary>
		internal Position2 GetPoint(int seriesIndex, int pointIndex)
		{
			return this.items.GetItem(seriesIndex).GetValues().Find(pointIndex);
		}

		internal void BuildItems()
		{
			this.items.BuildItems();
		}

		/// <summary>
		/// Main pass for one chart group. It lays out the items, optionally stacks and collects
		/// ranges over all points, snapshots the ranges, then renders the items for smoothing,
		/// error bars and trendlines.
		/// </summary>
		internal void Render(ChartLayout.LayoutContext context)
		{
			context.Initialize(this);
			// The mark frees every matrix allocated from the X workspace during this render, such
			// as the stack totals and item matrices, when the finally block releases it.
			context.GetXCache().PushMark();
			try
			{
				// LayoutItems builds the points and widens the context with each item's raw value
				// and category ranges.
				this.items.LayoutItems(context);
				int pointCount = this.items.GetMaxPointCount();
				if (pointCount > 0)
				{
					int seriesCount = this.items.GetCount();
					bool hasSeries = seriesCount > 0;
					bool hasSeveralSeries = seriesCount > 1;
					bool blanksAsZero = this.chartGroup.GetDisplayBlanksAs() == SpreadsheetGear.Charts.DisplayBlanksAs.Zero;
					ChartContext.ChartTypeInfo typeInfo = this.chartGroup.GetChartTypeInfo();
					// Drop lines need at least one series, while high-low lines and up-down bars
					// need at least two; each also needs its chart group setting and a chart type
					// info flag.
					this.hasDropLines = (hasSeries && this.chartGroup.HasDropLines && typeInfo.HasHiLoLinesFlag());
					this.hasHiLoLines = (hasSeveralSeries && this.chartGroup.HasHiLoLines && typeInfo.HasBarShapeFlag());
					this.hasUpDownBars = (hasSeveralSeries && this.chartGroup.HasUpDownBars && typeInfo.HasDataTableFlag());
					// When this flag is set, positive and negative values stack separately, each
					// on the nearest lower series of the same sign.
					bool splitBySign = typeInfo.HasUpDownBarsFlag();
					bool isPercent = this.chartGroup.IsStacked100();
					bool isStacked = this.chartGroup.IsStackedAny();
					bool collectHighLow = this.hasHiLoLines || this.hasDropLines;
					bool collectUpDown = this.hasUpDownBars;
					if (isStacked || collectHighLow || collectUpDown)
					{
						if (isStacked)
						{
							// A stacked group discards the raw Y range from LayoutItems, so that
							// the cumulative sums extended below define it instead.
							context.ResetYRange();
							if (isPercent)
							{
								this.stackTotals = context.GetXCache().AllocateMatrix(pointCount, 1);
							}
						}
						if (collectHighLow)
						{
							this.highLowValues = new Position2.PositionList();
							this.highLowValues.SetCapacity(pointCount);
						}
						if (collectUpDown)
						{
							this.upDownValues = new Position2.PositionList();
							this.upDownValues.SetCapacity(pointCount);
						}
						// Series are walked outermost and points innermost, so lower series are
						// finished first and their margins already hold cumulative sums when a
						// higher series looks down the stack.
						for (int s = 0; s < seriesCount; s++)
						{
							Position2.PositionList values = this.items.GetItem(s).GetValues();
							bool isFirst = s == 0;
							bool isLast = s == seriesCount - 1;
							for (int p = 0; p < pointCount; p++)
							{
								Position2 point = values.Find(p);
								Alignment2 kind;
								double value;
								bool plotted;
								bool isBlank = false;
								if (point != null)
								{
									kind = point.ResolveKind();
									value = point.GetMargin();
									// Center and Stretch points are blanks, End points are not
									// plotted and get NaN, and every other kind is plotted with
									// its margin.
									switch (kind)
									{
									case Alignment2.Center:
									case Alignment2.Stretch:
										plotted = false;
										isBlank = true;
										break;
									case Alignment2.End:
										plotted = false;
										value = double.NaN;
										break;
									default:
										plotted = true;
										break;
									}
								}
								else
								{
									// A missing point is treated as a blank with value 0.
									kind = Alignment2.Center;
									value = 0.0;
									plotted = false;
									isBlank = true;
								}
								// When blanks display as zero, a blank is plotted with its value,
								// which is 0 for a missing point and the stored margin otherwise.
								// When blanks do not display as zero, the blank is unplotted and
								// gets NaN.
								if (isBlank)
								{
									if (blanksAsZero)
									{
										plotted = true;
									}
									else
									{
										plotted = false;
										value = double.NaN;
									}
								}
								if (isStacked)
								{
									// Open points are reset before stacking so that none carries a
									// stale margin or limit into the cumulative sums.
									if (point != null && !point.IsClosed())
									{
										point.Reset();
									}
									if (plotted)
									{
										if (isFirst)
										{
											if (isPercent)
											{
												this.stackTotals[p, 0] = System.Math.Abs(value);
											}
										}
										else
										{
											if (isPercent)
											{
												this.stackTotals[p, 0] = this.stackTotals[p, 0] + System.Math.Abs(value);
											}
											// The search runs from series s-1 down to 0 for the
											// first closed point beneath this one; with
											// splitBySign the point must also have the same sign.
											// For example, values 2, 3 and -1 with splitBySign
											// give margins 2, 5 and -1; without it the third
											// becomes 4 with limit 5. The point stores the new top
											// as its margin and the base as its limit.
											for (int k = s; k-- > 0; )
											{
												Position2 below = this.GetPoint(k, p);
												if (below != null && below.IsClosed())
												{
													double belowValue = below.GetMargin();
													if (!splitBySign || (value >= 0.0 && belowValue >= 0.0) || (value < 0.0 && !(belowValue >= 0.0)))
													{
														value += belowValue;
														if (point != null)
														{
															point.SetMargin(value);
															point.SetLimit(belowValue);
														}
														break;
													}
												}
											}
										}
										// The cumulative value, not the raw value, extends the Y
										// range.
										context.ExtendY(value, value);
									}
								}
								if (collectHighLow)
								{
									Position2 range = this.highLowValues.GetOrAdd(p);
									if (plotted)
									{
										if (point != null)
										{
											range.CopyFrom(point);
										}
										// Phase Start marks a range that a plotted value has
										// already seeded. The first plotted value sets both ends,
										// and later values only widen them.
										if (range.GetPhase() == Alignment2.Start)
										{
											if (value < range.GetLimit())
											{
												range.SetLimit(value);
											}
											if (value > range.GetMargin())
											{
												range.SetMargin(value);
											}
										}
										else
										{
											range.SetLimit(value);
											range.SetMargin(value);
											range.SetPhase(Alignment2.Start);
										}
									}
								}
								// The first series opens the bar with its value as the margin and
								// phase Start. The last series closes it with its value as the
								// limit, or resets it when it is not plotted. Stretch counts as
								// unplotted here. For example, first 10 and last 12 give margin 10
								// and limit 12.
								if (collectUpDown)
								{
									Position2 bar = this.upDownValues.GetOrAdd(p);
									if (kind == Alignment2.Stretch)
									{
										plotted = false;
									}
									if (isFirst)
									{
										if (plotted)
										{
											if (point != null)
											{
												bar.CopyFrom(point);
											}
											bar.SetMargin(value);
											bar.SetPhase(Alignment2.Start);
										}
									}
									if (isLast && bar.GetPhase() == Alignment2.Start)
									{
										if (plotted)
										{
											if (point != null)
											{
												bar.CopyFrom(point);
											}
											bar.SetLimit(value);
										}
										else
										{
											bar.Reset();
										}
									}
								}
							}
						}
						// For 100% stacking the Y range is rebuilt from the scaled margins only,
						// and the high-low and up-down ranges are scaled by the same per-point
						// totals.
						if (isPercent)
						{
							context.ResetYRange();
							for (int s = 0; s < seriesCount; s++)
							{
								for (int p = 0; p < pointCount; p++)
								{
									Position2 point = this.GetPoint(s, p);
									if (this.ScalePoint(p, point))
									{
										double scaled = point.GetMargin();
										context.ExtendY(scaled, scaled);
									}
								}
							}
							if (collectHighLow)
							{
								this.ScalePoints(this.highLowValues);
							}
							if (collectUpDown)
							{
								this.ScalePoints(this.upDownValues);
							}
						}
					}
					// The ranges are snapshotted before ResetRanges, which converts the context
					// bounds into log-step space and clears the changed flags. Only extensions
					// made by RenderItems, such as splines, trendlines and error bars, are
					// detected afterwards.
					this.minY = context.GetMinY();
					this.maxY = context.GetMaxY();
					this.minX = context.GetMinX();
					this.maxX = context.GetMaxX();
					this.bubbleX = context.GetMaxBubbleX();
					this.bubbleY = context.GetMaxBubbleY();
					context.ResetRanges();
					this.items.RenderItems(context);
					// Replaces the snapshot with the context bounds converted back from log-step
					// space, but only on axes that RenderItems actually extended.
					context.ApplyLogScale(ref this.minY, ref this.maxY, ref this.minX, ref this.maxX);
				}
			}
			finally
			{
				// stackTotals lives in the workspace region that ReleaseMark frees, so the
				// reference is cleared together with it.
				this.stackTotals = null;
				context.GetXCache().ReleaseMark();
			}
		}

		/// <summary>
		/// Reached only from AxisGroup2.ApplyBounds when a scaler exists, so
		/// context.GetTrendlineFit is non-null here. The high-low and up-down ranges are remapped
		/// through the same scaler as the points.
		/// </summary>
		internal void Collect(ChartLayout.LayoutContext context)
		{
			context.SetSeriesLayout(this);
			this.items.CollectItems(context);
			if (this.highLowValues != null)
			{
				DateAxisScaler scaler = context.GetTrendlineFit();
				for (int i = 0; i < this.highLowValues.GetCount(); i++)
				{
					Position2 item = this.highLowValues.GetAt(i);
					scaler.ApplyTo(item);
				}
			}
			if (this.upDownValues != null)
			{
				DateAxisScaler scaler = context.GetTrendlineFit();
				for (int j = 0; j < this.upDownValues.GetCount(); j++)
				{
					Position2 item = this.upDownValues.GetAt(j);
					scaler.ApplyTo(item);
				}
			}
		}

		/// <summary>
		/// Uses the list position as the point index into the stack totals, which matches how
		/// GetOrAdd(p) filled these lists during Render.
		/// </summary>
		internal void ScalePoints(Position2.PositionList points)
		{
			for (int i = 0; i < points.GetCount(); i++)
			{
				Position2 point = points.GetAt(i);
				this.ScalePoint(i, point);
			}
		}
	}

	internal class LegendEntries
	{
		/// <summary>
		/// One legend line. Its name, style and entry info are delegated to the source using this
		/// entry's position in the whole collection, which is the count at the time it was added,
		/// not a series-local index.
		/// </summary>
		internal class LegendEntry
		{
			private readonly ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection collection;

			private readonly ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource source;

			private readonly int index;

			internal LegendEntry(ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection collection, ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource source, int index)
			{
				this.collection = collection;
				this.source = source;
				this.index = index;
			}

			internal string GetName()
			{
				return this.source.GetEntryName(this.index);
			}

			internal SeriesStyle GetLegendItem()
			{
				return this.source.GetLegendItem(this.index);
			}

			internal ChartLegend GetLegendOptions()
			{
				return this.collection.GetLegendOptions();
			}

			/// <summary>
			/// Returns the entry's GetIsDeleted value, or false when the source has no entry info
			/// for this index.
			/// </summary>
			internal bool IsVisible()
			{
				ChartLegend.LegendEntry entry = this.source.GetEntryInfo(this.index);
				return entry != null && entry.GetIsDeleted();
			}

			/// <summary>
			/// Formatting on the entry itself wins; otherwise the legend-wide formatting is used.
			/// </summary>
			internal DataLabel GetFormat()
			{
				ChartLegend.LegendEntry entry = this.source.GetEntryInfo(this.index);
				if (entry != null)
				{
					DataLabel formatting = entry.Formatting();
					if (formatting != null)
					{
						return formatting;
					}
				}
				return this.GetLegendOptions().Formatting();
			}

			internal ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource GetSource()
			{
				return this.source;
			}

			internal class LegendEntryCollection
			{
				private readonly ChartLayout layout;

				private readonly List<ChartLayout.LegendEntries.LegendEntry> entries;

				internal int GetCount()
				{
					return this.entries.Count;
				}

				internal ChartAdapter GetChart()
				{
					return this.layout.GetChart();
				}

				internal List<ChartLayout.LegendEntries.LegendEntry> GetEntries()
				{
					return this.entries;
				}

				internal ChartLegend GetLegendOptions()
				{
					return this.GetChart().GetLegend();
				}

				internal LegendEntryCollection(ChartLayout layout)
				{
					this.layout = layout;
					this.entries = new List<ChartLayout.LegendEntries.LegendEntry>();
				}

				/// <summary>
				/// Decides between one entry per data point of the first series and one entry per
				/// series followed by one per trendline, then fills the list in that order.
				/// </summary>
				internal void BuildEntries(ChartLayout.LayoutContext context)
				{
					ChartLegend legend = this.GetLegendOptions();
					ChartLayout.SeriesLayout.SeriesLayoutCollection layouts = this.layout.GetSeriesLayouts();
					int layoutCount = layouts.GetCount();
					bool hasSeveralLayouts = layoutCount > 1;
					bool byPoints = false;
					// Only layouts that allow outside-end labels take part. Each qualifying layout
					// overwrites byPoints, so the last one decides, and Surface leaves the
					// previous decision unchanged.
					for (int i = 0; i < layoutCount; i++)
					{
						ChartLayout.SeriesLayout layout = layouts.GetLayout(i);
						ChartContext element = layout.GetElement();
						if (element.AllowsOutsideEndLabels())
						{
							switch (element.GetSeriesKind())
							{
							case ChartFamily.Surface:
								continue;
							case ChartFamily.Area:
								byPoints = false;
								continue;
							case ChartFamily.Pie:
								// A pie gets per-point entries only when it is the only layout.
								byPoints = !hasSeveralLayouts;
								continue;
							case ChartFamily.Bar:
							case ChartFamily.Line:
							case ChartFamily.Radar:
							case ChartFamily.Scatter:
								byPoints = false;
								// For these families, per-point entries require a single layout
								// that is not filled and has exactly one series. With
								// VaryByCategories that series must have no trendlines; otherwise
								// not all of its points may be empty.
								if (!hasSeveralLayouts && !element.IsFilled())
								{
									ChartLayout.SeriesItemLayout.SeriesItemCollection items = layout.GetItems();
									if (items.GetCount() == 1)
									{
										ChartLayout.SeriesItemLayout item = items.GetFirst();
										if (element.VaryByCategories)
										{
											byPoints = !item.HasTrendlines();
										}
										else
										{
											byPoints = !item.GetSeries().GetPoints().AreAllPointsEmpty();
										}
									}
								}
								continue;
							default:
								continue;
							}
						}
					}
					if (byPoints)
					{
						// Per-point entries come from the first layout's first item, one per
						// point, all sharing that series' point collection as the source; their
						// indexes run 0..pointCount-1.
						ChartLayout.SeriesLayout first = layouts.GetFirst();
						if (first.GetElement().AllowsOutsideEndLabels())
						{
							ChartLayout.SeriesItemLayout item = first.GetItems().GetFirst();
							if (item != null)
							{
								ChartRecords.ChartRecord.DataPoint.DataPointCollection points = item.GetSeries().GetSeriesDataRef().GetPoints();
								int pointCount = item.GetPointCount();
								for (int j = 0; j < pointCount; j++)
								{
									this.AddEntry(points);
								}
							}
						}
					}
					else
					{
						for (int k = 0; k < layoutCount; k++)
						{
							ChartLayout.SeriesLayout layout = layouts.GetLayout(k);
							ChartContext element = layout.GetElement();
							ChartLayout.SeriesItemLayout.SeriesItemCollection items = layout.GetItems();
							if (element.AllowsOutsideEndLabels())
							{
								bool reverse = false;
								switch (element.GetSeriesKind())
								{
								case ChartFamily.Area:
								case ChartFamily.Bar:
								case ChartFamily.Line:
									// A horizontal bar reverses the series order unless it is
									// stacked or its category axis is reversed. Other area, bar
									// and line charts reverse when stacked and the legend is not
									// at the top or bottom. For example, series A, B and C in a
									// plain horizontal bar list as C, B, A.
									if (element.IsHorizontalBar())
									{
										reverse = (!element.IsStackedAny() && !element.GetCategoryAxis().GetScale().IsReversed());
									}
									else
									{
										SpreadsheetGear.Charts.LegendPosition position = legend.GetPosition();
										reverse = (position != SpreadsheetGear.Charts.LegendPosition.Bottom && position != SpreadsheetGear.Charts.LegendPosition.Top && element.IsStackedAny());
									}
									break;
								}
								int itemCount = items.GetCount();
								if (reverse)
								{
									int index = itemCount;
									while (index-- > 0)
									{
										ChartRecords series = items.GetItem(index).GetSeries();
										this.AddEntry(series.GetSeriesDataRef());
									}
								}
								else
								{
									for (int l = 0; l < itemCount; l++)
									{
										ChartRecords series = items.GetItem(l).GetSeries();
										this.AddEntry(series.GetSeriesDataRef());
									}
								}
							}
						}
						// Trendline entries follow all series entries, in layout, item and
						// trendline order.
						for (int m = 0; m < layoutCount; m++)
						{
							ChartLayout.SeriesLayout layout = layouts.GetLayout(m);
							if (layout.GetElement().AllowsOutsideEndLabels())
							{
								ChartLayout.SeriesItemLayout.SeriesItemCollection items = layout.GetItems();
								int itemCount = items.GetCount();
								for (int n = 0; n < itemCount; n++)
								{
									ChartLayout.SeriesItemLayout item = items.GetItem(n);
									if (item.HasTrendlines())
									{
										ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection trendlines = item.GetTrendlines();
										int trendlineCount = trendlines.GetCount();
										for (int t = 0; t < trendlineCount; t++)
										{
											ChartRecords.ITrendlineLimits trendline = trendlines.GetItem(t).GetTrendlineSpec();
											this.AddEntry(trendline.GetPoints().GetSeriesOwner());
										}
									}
								}
							}
						}
					}
				}

				/// <summary>
				/// The new entry's index is the current count, so indexes always equal list
				/// positions.
				/// </summary>
				private void AddEntry(ChartLayout.LegendEntries.LegendEntry.ILegendEntrySource source)
				{
					int count = this.entries.Count;
					ChartLayout.LegendEntries.LegendEntry item = new ChartLayout.LegendEntries.LegendEntry(this, source, count);
					this.entries.Add(item);
				}
			}

			internal interface ILegendEntrySource
			{
				SeriesStyle GetLegendItem(int index);

				string GetEntryName(int index);

				ChartLegend.LegendEntry GetEntryInfo(int index);
			}
		}
	}

	/// <summary>
	/// Layout of one series: its points, optional error bars and trendlines, the value and category
	/// ranges, and the temporary X, Y and value matrices that exist only during RenderSmooth.
	/// </summary>
	internal class SeriesItemLayout
	{
		internal class SeriesItemCollection
		{
			private readonly ChartLayout.SeriesLayout owner;

			private readonly List<ChartLayout.SeriesItemLayout> items;

			/// <summary>
			/// Largest point count among the kept items, set by BuildItems.
			/// </summary>
			private int maxPointCount;

			internal ChartLayout.SeriesItemLayout GetFirst()
			{
				if (this.GetCount() <= 0)
				{
					return null;
				}
				return this.items[0];
			}

			internal ChartLayout.SeriesItemLayout GetItem(int index)
			{
				return this.items[index];
			}

			internal ChartLayout.SeriesLayout GetSeriesLayout()
			{
				return this.owner;
			}

			internal int GetMaxPointCount()
			{
				return this.maxPointCount;
			}

			internal ChartAdapter GetChart()
			{
				return this.GetSeriesLayout().GetChart();
			}

			internal ChartContext GetSeries()
			{
				return this.GetSeriesLayout().GetElement();
			}

			internal int GetCount()
			{
				return this.items.Count;
			}

			/// <summary>
			/// Matches by reference and returns null when the series is not in this collection.
			/// </summary>
			internal ChartLayout.SeriesItemLayout FindItem(ChartRecords series)
			{
				int count = this.GetCount();
				for (int i = 0; i < count; i++)
				{
					ChartLayout.SeriesItemLayout item = this.items[i];
					if (item.GetSeries() == series)
					{
						return item;
					}
				}
				return null;
			}

			internal SeriesItemCollection(ChartLayout.SeriesLayout owner)
			{
				this.owner = owner;
				this.items = new List<ChartLayout.SeriesItemLayout>();
			}

			/// <summary>
			/// With PlotVisibleOnly, series whose values are not populated are skipped. The item
			/// index is its position among the kept items, and maxPointCount is taken over the kept
			/// items only.
			/// </summary>
			internal void BuildItems()
			{
				List<ChartRecords> seriesList = this.GetSeries().GetSeriesCollection().GetSeriesList();
				bool plotVisibleOnly = this.GetChart().PlotVisibleOnly;
				int maxPoints = 0;
				int count = seriesList.Count;
				for (int i = 0; i < count; i++)
				{
					ChartRecords series = seriesList[i];
					if (!plotVisibleOnly || series.GetSeriesDataRef().ValuesRef().IsPopulated())
					{
						ChartLayout.SeriesItemLayout item = new ChartLayout.SeriesItemLayout(this, series, this.GetCount());
						item.LoadSettings();
						maxPoints = System.Math.Max(maxPoints, item.GetPointCount());
						this.items.Add(item);
					}
				}
				this.maxPointCount = maxPoints;
			}

			internal void LayoutItems(ChartLayout.LayoutContext context)
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					this.items[i].Layout(context);
				}
			}

			internal void RenderItems(ChartLayout.LayoutContext context)
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					this.items[i].RenderSmooth(context);
				}
			}

			internal void CollectItems(ChartLayout.LayoutContext context)
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					this.items[i].Collect(context);
				}
			}
		}

		/// <summary>
		/// One error bar set of a series, storing the start and end per point after
		/// ComputeErrorBars.
		/// </summary>
		internal class ErrorBarLayout
		{
			internal class ErrorBarLayoutCollection
			{
				private readonly ChartLayout.SeriesItemLayout owner;

				private readonly List<ChartLayout.SeriesItemLayout.ErrorBarLayout> items;

				/// <summary>
				/// The standard deviation and standard error fields are shared by all bars of the
				/// series and filled by ComputeStatistics only when a StDev or StError bar exists.
				/// </summary>
				private double stdDevX;

				private double stdDevY;

				private double stdErrorX;

				private double stdErrorY;

				private bool hasStdDev;

				private bool hasStdError;

				internal ChartLayout.SeriesItemLayout.ErrorBarLayout GetItem(int index)
				{
					return this.items[index];
				}

				internal bool HasStdDev()
				{
					return this.hasStdDev;
				}

				internal bool HasStdError()
				{
					return this.hasStdError;
				}

				internal double GetStdDevX()
				{
					return this.stdDevX;
				}

				internal double GetStdDevY()
				{
					return this.stdDevY;
				}

				internal double GetStdErrorX()
				{
					return this.stdErrorX;
				}

				internal double GetStdErrorY()
				{
					return this.stdErrorY;
				}

				internal bool HasErrorBars()
				{
					return this.GetCount() > 0;
				}

				internal int GetCount()
				{
					return this.items.Count;
				}

				internal ChartRecords GetSeries()
				{
					return this.GetSeriesItem().GetSeries();
				}

				internal ChartLayout.SeriesItemLayout GetSeriesItem()
				{
					return this.owner;
				}

				internal ErrorBarLayoutCollection(ChartLayout.SeriesItemLayout owner)
				{
					this.owner = owner;
					this.items = new List<ChartLayout.SeriesItemLayout.ErrorBarLayout>();
				}

				/// <summary>
				/// Builds bars only when the series has error bars and its item has at least one
				/// point. Null specs are skipped, and the flags record whether any bar needs
				/// statistics.
				/// </summary>
				internal void BuildErrorBars(ChartLayout.LayoutContext context)
				{
					ChartRecords series = this.GetSeries();
					if (series.HasErrorBars && this.GetSeriesItem().HasVisiblePoints())
					{
						List<ChartRecords.SeriesFormatting> specs = series.GetErrorBars().GetErrorBarList();
						int count = specs.Count;
						for (int i = 0; i < count; i++)
						{
							ChartRecords.SeriesFormatting spec = specs[i];
							if (spec != null)
							{
								ChartLayout.SeriesItemLayout.ErrorBarLayout item = new ChartLayout.SeriesItemLayout.ErrorBarLayout(this);
								item.SetErrorBarSpec(spec);
								this.items.Add(item);
								switch (spec.GetErrorBarType())
								{
								case SpreadsheetGear.Charts.ErrorBarType.StDev:
									this.hasStdDev = true;
									break;
								case SpreadsheetGear.Charts.ErrorBarType.StError:
									this.hasStdError = true;
									break;
								}
							}
						}
					}
				}

				/// <summary>
				/// Computes the sample standard deviation with n-1 over the Start-state points, X
				/// against x and Y against the value column. For example, values 2, 4 and 6 have
				/// average 4, sum of squares 8, deviation 2 and standard error 2/√3 ≈ 1.155. At
				/// least two visible points are required, so the divisor is at least 1. Runs before
				/// the bars so they can read the results.
				/// </summary>
				internal void ComputeStatistics(ChartLayout.LayoutContext context)
				{
					if (this.HasStdDev() || this.HasStdError())
					{
						ChartLayout.SeriesItemLayout item = this.GetSeriesItem();
						if (item.HasMultiplePoints())
						{
							int visibleCount = item.GetVisiblePointCount();
							int pointCount = item.GetPointCount();
							double averageX = item.GetAverageX();
							double averageY = item.GetAverageY();
							double sumSquaresX = 0.0;
							double sumSquaresY = 0.0;
							for (int i = 0; i < pointCount; i++)
							{
								double x;
								double y;
								double value;
								Alignment2 state;
								item.GetFullValuePoint(i, out x, out y, out value, out state);
								if (state == Alignment2.Start)
								{
									double deltaX = x - averageX;
									double deltaY = value - averageY;
									sumSquaresX += deltaX * deltaX;
									sumSquaresY += deltaY * deltaY;
								}
							}
							int degrees = visibleCount - 1;
							this.stdDevX = System.Math.Sqrt(sumSquaresX / degrees);
							this.stdDevY = System.Math.Sqrt(sumSquaresY / degrees);
							this.stdErrorX = this.stdDevX / System.Math.Sqrt(visibleCount);
							this.stdErrorY = this.stdDevY / System.Math.Sqrt(visibleCount);
						}
					}
					int count = this.GetCount();
					for (int j = 0; j < count; j++)
					{
						this.items[j].ComputeErrorBars(context);
					}
				}
			}

			private readonly ChartLayout.SeriesItemLayout.ErrorBarLayout.ErrorBarLayoutCollection owner;

			private ChartRecords.SeriesFormatting spec;

			/// <summary>
			/// Row i holds the bar start and end for point i, both NaN when the point has no bar.
			/// </summary>
			private Matrix2 ranges;

			internal ChartLayout.SeriesItemLayout GetSeriesItem()
			{
				return this.owner.GetSeriesItem();
			}

			internal ChartRecords.SeriesFormatting GetErrorBarSpec()
			{
				return this.spec;
			}

			internal ErrorBarLayout(ChartLayout.SeriesItemLayout.ErrorBarLayout.ErrorBarLayoutCollection owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// A NaN start means no bar, reported as zeros with state Center; otherwise the stored
			/// pair is returned with state Start.
			/// </summary>
			internal void GetErrorRange(int index, out double start, out double end, out Alignment2 state)
			{
				start = this.ranges[index, 0];
				if (double.IsNaN(start))
				{
					end = 0.0;
					start = 0.0;
					state = Alignment2.Center;
					return;
				}
				end = this.ranges[index, 1];
				state = Alignment2.Start;
			}

			internal void SetErrorBarSpec(ChartRecords.SeriesFormatting spec)
			{
				this.spec = spec;
			}

			/// <summary>
			/// Reads the item's matrices, so it must run inside SeriesItemLayout.RenderSmooth while
			/// they exist. The bar ends also widen the context range.
			/// </summary>
			internal void ComputeErrorBars(ChartLayout.LayoutContext context)
			{
				ChartLayout.SeriesItemLayout item = this.GetSeriesItem();
				ChartContext element = context.GetSeriesElement();
				ChartLayout.SeriesLayout layout = context.GetSeriesLayout();
				RangeArea.AreaCollection customData = this.spec.GetValuesRef().SeriesData();
				int count = item.GetPointCount();
				bool hasStatistics = item.HasMultiplePoints();
				double averageX = item.GetAverageX();
				double averageY = item.GetAverageY();
				double stdDevX = this.owner.GetStdDevX();
				double stdDevY = this.owner.GetStdDevY();
				double stdErrorX = this.owner.GetStdErrorX();
				double stdErrorY = this.owner.GetStdErrorY();
				this.ranges = new Matrix2(count, 2);
				bool isPercentStacked = element.IsStacked100();
				Position3 include = this.spec.GetPosition();
				SpreadsheetGear.Charts.ErrorBarType type = this.spec.GetErrorBarType();
				double amount = this.spec.GetAmount();
				bool alongY = true;
				bool positive = true;
				// By default a bar runs along Y in the positive direction. Before gives X
				// positive, At gives X negative, and Beyond gives Y negative.
				switch (include)
				{
				case Position3.Before:
					alongY = false;
					break;
				case Position3.At:
					alongY = false;
					positive = false;
					break;
				case Position3.Beyond:
					positive = false;
					break;
				}
				// In a 100% stacked group, sizes are divided by the point's stack total, except
				// for StDev and StError bars, whose sizes stay unscaled.
				bool scaleToPercent = isPercentStacked;
				if (type == SpreadsheetGear.Charts.ErrorBarType.StDev || type == SpreadsheetGear.Charts.ErrorBarType.StError)
				{
					scaleToPercent = false;
				}
				for (int i = 0; i < count; i++)
				{
					double start = double.NaN;
					double end = double.NaN;
					double x;
					double y;
					double value;
					Alignment2 pointState;
					item.GetFullValuePoint(i, out x, out y, out value, out pointState);
					if (pointState == Alignment2.Start)
					{
						Alignment2 state = Alignment2.Center;
						double origin = 0.0;
						double size = 0.0;
						switch (type)
						{
						// The Y size is y times amount/100; for example y 20 and amount 5 give 1.
						// The X bar scales x itself.
						case SpreadsheetGear.Charts.ErrorBarType.Percent:
							if (alongY)
							{
								origin = value;
								size = y * amount / 100.0;
							}
							else
							{
								origin = x;
								size = x * amount / 100.0;
							}
							state = Alignment2.Start;
							break;
						// The bar starts at the series average rather than the point, with a size
						// of deviation times amount; for example average 4, deviation 2 and amount
						// 1.5 span 4 to 7.
						case SpreadsheetGear.Charts.ErrorBarType.StDev:
							if (hasStatistics)
							{
								if (alongY)
								{
									origin = averageY;
									size = stdDevY;
								}
								else
								{
									origin = averageX;
									size = stdDevX;
								}
								size *= amount;
								state = Alignment2.Start;
							}
							break;
						// The size comes per point from the custom values. The lookup's state
						// decides whether the bar exists, so missing data leaves it Center.
						case SpreadsheetGear.Charts.ErrorBarType.Custom:
							if (customData != null)
							{
								double customSize = customData.GetNumericValue(i, out state);
								if (state == Alignment2.Start)
								{
									origin = alongY ? value : x;
									size = customSize;
								}
							}
							break;
						// Starts at the point and uses the standard error without multiplying by
						// amount.
						case SpreadsheetGear.Charts.ErrorBarType.StError:
							if (hasStatistics)
							{
								if (alongY)
								{
									origin = value;
									size = stdErrorY;
								}
								else
								{
									origin = x;
									size = stdErrorX;
								}
								state = Alignment2.Start;
							}
							break;
						// Any other type uses the fixed amount as its size, measured from the
						// point.
						default:
							origin = (alongY ? value : x);
							size = amount;
							state = Alignment2.Start;
							break;
						}
						// When scaling applies and the point's total is 0, the bar is dropped.
						if (scaleToPercent && !layout.ScaleValue(i, ref size))
						{
							state = Alignment2.Center;
						}
						if (state == Alignment2.Start)
						{
							if (!positive)
							{
								size = -size;
							}
							start = origin;
							end = start + size;
							// Only the far end widens the range. It is clamped to the log scale
							// when one exists, without the 1% significance filter.
							if (alongY)
							{
								context.ExtendYPoint(end, true, false);
							}
							else
							{
								context.ExtendXPoint(end, true, false);
							}
						}
					}
					// Points without a bar keep NaN, which GetErrorRange reports as Center.
					this.ranges[i, 0] = start;
					this.ranges[i, 1] = end;
				}
			}
		}

		/// <summary>
		/// One trendline of a series: its fitted slope, intercept and polynomial coefficients or
		/// its moving-average rows, the fitted X range, R², and label text built from them.
		/// </summary>
		internal class TrendlineLayout
		{
			internal class TrendlineLayoutCollection
			{
				private readonly ChartLayout.SeriesItemLayout owner;

				private readonly List<ChartLayout.SeriesItemLayout.TrendlineLayout> items;

				internal ChartLayout.SeriesItemLayout.TrendlineLayout GetItem(int index)
				{
					return this.items[index];
				}

				internal bool HasItems()
				{
					return this.GetCount() > 0;
				}

				internal int GetCount()
				{
					return this.items.Count;
				}

				internal ChartRecords GetSeries()
				{
					return this.GetSeriesItem().GetSeries();
				}

				internal ChartLayout.SeriesItemLayout GetSeriesItem()
				{
					return this.owner;
				}

				internal TrendlineLayoutCollection(ChartLayout.SeriesItemLayout owner)
				{
					this.owner = owner;
					this.items = new List<ChartLayout.SeriesItemLayout.TrendlineLayout>();
				}

				internal ChartLayout.SeriesItemLayout.TrendlineLayout FindItem(ChartRecords.ITrendlineLimits spec)
				{
					int count = this.GetCount();
					for (int i = 0; i < count; i++)
					{
						ChartLayout.SeriesItemLayout.TrendlineLayout item = this.items[i];
						if (item.GetTrendlineSpec() == spec)
						{
							return item;
						}
					}
					return null;
				}

				/// <summary>
				/// Trendlines are registered only when the chart type info has the leader lines
				/// flag; otherwise the series gets none.
				/// </summary>
				internal void BuildItems(ChartLayout.LayoutContext context)
				{
					if (context.GetSeriesElement().GetChartTypeInfo().HasLeaderLinesFlag())
					{
						List<ChartRecords.ITrendlineLimits> specs = this.GetSeries().GetTrendlines().GetList();
						int count = specs.Count;
						if (count > 0)
						{
							for (int i = 0; i < count; i++)
							{
								ChartRecords.ITrendlineLimits spec = specs[i];
								ChartLayout.SeriesItemLayout.TrendlineLayout item = new ChartLayout.SeriesItemLayout.TrendlineLayout(this);
								item.SetTrendlineSpec(spec);
								this.items.Add(item);
							}
						}
					}
				}

				internal void ComputeFits(ChartLayout.LayoutContext context)
				{
					int count = this.GetCount();
					for (int i = 0; i < count; i++)
					{
						this.items[i].ComputeFit(context);
					}
				}

				internal void ScaleFits(ChartLayout.LayoutContext context)
				{
					for (int i = 0; i < this.GetCount(); i++)
					{
						this.items[i].ScaleFit(context);
					}
				}
			}

			private readonly ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection owner;

			private ChartRecords.ITrendlineLimits spec;

			/// <summary>
			/// Moving-average rows: column 0 holds the X of the window's last point and column 1
			/// the window average, with NaN in both when the whole window is missing.
			/// </summary>
			private Matrix2 movingAverage;

			/// <summary>
			/// Polynomial coefficients, where entry j multiplies x raised to the power j+1. The
			/// constant is kept in intercept.
			/// </summary>
			private Matrix2.MatrixView coefficients;

			/// <summary>
			/// startX and endX bound the fit, including forward and backward extension. plotStart
			/// and plotEnd start equal to them and may be converted to scaler indexes by ScaleFit.
			/// </summary>
			private double startX;

			private double endX;

			private double plotStart;

			private double plotEnd;

			private double slope;

			private double intercept;

			private double rSquared;

			private bool hasFit;

			/// <summary>
			/// Selects 36 samples instead of 2 when extending the range; it is false only for a
			/// linear fit on non-log axes and for moving averages.
			/// </summary>
			private bool useManyPoints;

			internal ChartAdapter GetChart()
			{
				return this.GetTrendlineSpec().GetChart();
			}

			internal double GetStartX()
			{
				return this.startX;
			}

			internal double GetEndX()
			{
				return this.endX;
			}

			internal double GetPlotStart()
			{
				return this.plotStart;
			}

			internal double GetPlotEnd()
			{
				return this.plotEnd;
			}

			internal bool ShowRSquared()
			{
				return this.GetTrendlineSpec().DisplayRSquared && this.GetTrendlineSpec().HasLabel();
			}

			internal bool ShowEquation()
			{
				return this.GetTrendlineSpec().DisplayEquation && this.GetTrendlineSpec().HasLabel();
			}

			internal bool ShowRSquaredLabel()
			{
				return this.ShowRSquared() && this.GetTrendlineSpec().GetLabel().GetContext().HasLeaderLines();
			}

			/// <summary>
			/// A moving average never has an equation or R² label.
			/// </summary>
			internal bool HasLabel()
			{
				if (this.GetTrendlineType() == SpreadsheetGear.Charts.TrendlineType.MovingAvg)
				{
					return false;
				}
				return this.ShowEquation() || this.ShowRSquared();
			}

			internal bool HasFit()
			{
				return this.hasFit;
			}

			internal bool IsMovingAverage()
			{
				return this.GetTrendlineType() == SpreadsheetGear.Charts.TrendlineType.MovingAvg;
			}

			internal ChartLayout.SeriesItemLayout GetSeriesItem()
			{
				return this.owner.GetSeriesItem();
			}

			internal ChartRecords.ITrendlineLimits GetTrendlineSpec()
			{
				return this.spec;
			}

			internal SpreadsheetGear.Charts.TrendlineType GetTrendlineType()
			{
				return this.GetTrendlineSpec().Type;
			}

			/// <summary>
			/// An exponential trendline with two or fewer visible points is fitted, labeled and
			/// sampled as linear.
			/// </summary>
			internal SpreadsheetGear.Charts.TrendlineType GetEffectiveType()
			{
				SpreadsheetGear.Charts.TrendlineType type = this.GetTrendlineType();
				if (type == SpreadsheetGear.Charts.TrendlineType.Exponential && this.GetSeriesItem().GetVisiblePointCount() <= 2)
				{
					type = SpreadsheetGear.Charts.TrendlineType.Linear;
				}
				return type;
			}

			internal bool HasRange()
			{
				return this.useManyPoints;
			}

			/// <summary>
			/// A moving average returns its stored matrix rather than a workspace allocation. Other
			/// types fill count evenly spaced samples from start to end into the workspace.
			/// </summary>
			internal Matrix2 BuildFitValues(Matrix2.Workspace workspace, int count, double start, double end)
			{
				SpreadsheetGear.Charts.TrendlineType type = this.GetTrendlineType();
				if (type == SpreadsheetGear.Charts.TrendlineType.MovingAvg)
				{
					return this.movingAverage;
				}
				Matrix2 values = workspace.AllocateMatrix(count, 2);
				this.FillFitPoints(null, values, count, start, end);
				return values;
			}

			/// <summary>
			/// Writes into the chart's shared scratch buffer, which is reset to length 0 first, so
			/// the returned string must be taken before that buffer is reused. The color is always
			/// Empty here.
			/// </summary>
			internal string BuildLabelText(DataLabel label, out SpreadsheetGear.Color color)
			{
				SpreadsheetGear.Charts.TrendlineType type = this.GetEffectiveType();
				ChartAdapter chart = this.GetChart();
				CharBuffer buffer = chart.GetCalcContext().scratchBuffer;
				buffer.SetLength(0);
				NumberFormat2 format = label.GetFormatting().GetNumberFormat();
				if (format == null)
				{
					format = chart.GetAxisFormula();
				}
				color = SpreadsheetGear.Colors.Empty;
				bool hasEquation = false;
				if (this.ShowEquation())
				{
					// Zero terms are omitted and a coefficient of exactly 1 is printed without its
					// number; a negative intercept is shown as " - " with its absolute value.
					bool hasSlope = this.slope != 0.0;
					bool hasIntercept = this.intercept != 0.0;
					bool negativeIntercept = this.intercept < 0.0;
					buffer.Append("y = ");
					switch (type)
					{
					// For example, slope 2 and intercept -3 give "y = 2x - 3", and slope 1 with
					// intercept 0 gives "y = x".
					case SpreadsheetGear.Charts.TrendlineType.Linear:
						if (hasSlope)
						{
							if (this.slope != 1.0)
							{
								this.AppendNumber(this.slope, format, ref buffer);
							}
							buffer.Append("x");
						}
						if (hasIntercept)
						{
							if (negativeIntercept)
							{
								buffer.Append(" - ");
								this.AppendNumber(System.Math.Abs(this.intercept), format, ref buffer);
							}
							else
							{
								if (hasSlope)
								{
									buffer.Append(" + ");
								}
								this.AppendNumber(this.intercept, format, ref buffer);
							}
						}
						break;
					// Terms are written from the highest power down. For example, coefficients 3
					// for x and 2 for x^2 with intercept -1 give "y = 2x^2 + 3x - 1".
					case SpreadsheetGear.Charts.TrendlineType.Polynomial:
					{
						bool hasTerm = false;
						int power = this.coefficients.count;
						while (power-- > 0)
						{
							double exponent = power + 1;
							double coefficient = this.coefficients[power];
							if (coefficient != 0.0)
							{
								if (coefficient != 1.0)
								{
									bool isNegative = coefficient < 0.0;
									if (hasTerm)
									{
										if (isNegative)
										{
											buffer.Append(" - ");
											this.AppendNumber(System.Math.Abs(coefficient), format, ref buffer);
										}
										else
										{
											buffer.Append(" + ");
											this.AppendNumber(coefficient, format, ref buffer);
										}
									}
									else
									{
										this.AppendNumber(coefficient, format, ref buffer);
									}
								}
								buffer.Append("x");
								if (exponent > 1.0)
								{
									buffer.Append("^" + exponent);
								}
								hasTerm = true;
							}
						}
						if (hasIntercept)
						{
							if (negativeIntercept)
							{
								buffer.Append(" - ");
								this.AppendNumber(System.Math.Abs(this.intercept), format, ref buffer);
							}
							else
							{
								if (hasTerm)
								{
									buffer.Append(" + ");
								}
								this.AppendNumber(this.intercept, format, ref buffer);
							}
						}
						break;
					}
					// The intercept is the multiplier and is shown unless it is 1 with a nonzero
					// slope; for example intercept 2 and slope 0.5 give "y = 2e^0.5x".
					case SpreadsheetGear.Charts.TrendlineType.Exponential:
						if (hasIntercept)
						{
							if (this.intercept != 1.0 || !hasSlope)
							{
								this.AppendNumber(this.intercept, format, ref buffer);
							}
						}
						if (hasSlope)
						{
							buffer.Append("e^");
							if (this.slope != 1.0)
							{
								this.AppendFormattedNumber(this.slope, format, true, ref buffer);
							}
							buffer.Append("x");
						}
						break;
					// The slope is written unless it is 1, followed by the intercept term with its
					// sign.
					case SpreadsheetGear.Charts.TrendlineType.Logarithmic:
						if (hasSlope)
						{
							if (this.slope != 1.0)
							{
								this.AppendFormattedNumber(this.slope, format, true, ref buffer);
							}
							buffer.Append("");
						}
						if (hasIntercept)
						{
							if (negativeIntercept)
							{
								buffer.Append(" - ");
								this.AppendNumber(System.Math.Abs(this.intercept), format, ref buffer);
							}
							else
							{
								if (hasSlope)
								{
									buffer.Append(" + ");
								}
								this.AppendNumber(this.intercept, format, ref buffer);
							}
						}
						break;
					// For example, intercept 3 and slope 1.5 give "y = 3x^1.5"; the x is written
					// even when the slope is 0.
					case SpreadsheetGear.Charts.TrendlineType.Power:
						if (hasIntercept && this.intercept != 1.0)
						{
							this.AppendNumber(this.intercept, format, ref buffer);
						}
						buffer.Append("x");
						if (hasSlope && this.slope != 1.0)
						{
							buffer.Append("^");
							this.AppendFormattedNumber(this.slope, format, true, ref buffer);
						}
						break;
					}
					hasEquation = true;
				}
				// R² goes on its own line after an equation; an R² of exactly 0 leaves "R^2 = "
				// with no number.
				if (this.ShowRSquared())
				{
					if (hasEquation)
					{
						buffer.Append("\r\n");
					}
					buffer.Append("R^2 = ");
					if (this.rSquared != 0.0)
					{
						this.AppendFormattedNumber(this.rSquared, format, true, ref buffer);
					}
				}
				return buffer.ToString();
			}

			internal TrendlineLayout(ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection owner)
			{
				this.owner = owner;
			}

			internal void SetTrendlineSpec(ChartRecords.ITrendlineLimits spec)
			{
				this.spec = spec;
			}

			/// <summary>
			/// Needs at least two visible points. An early return leaves hasFit false and the range
			/// fields as they were.
			/// </summary>
			internal void ComputeFit(ChartLayout.LayoutContext context)
			{
				ChartLayout.SeriesItemLayout item = this.GetSeriesItem();
				int visibleCount = item.GetVisiblePointCount();
				if (visibleCount < 2)
				{
					return;
				}
				int pointCount = item.GetPointCount();
				SpreadsheetGear.Charts.TrendlineType type = this.GetEffectiveType();
				// Slides a window of Period points over the Y matrix, adding the newest value and
				// subtracting the oldest, and counts NaN values as missing. For example, period 3
				// over 1, 2, 3, 4 gives 2 rows with averages 2 and 3.
				if (type == SpreadsheetGear.Charts.TrendlineType.MovingAvg)
				{
					double sum = 0.0;
					int missing = 0;
					int period = this.GetTrendlineSpec().Period;
					int lag = period - 1;
					int rows = pointCount - lag;
					if (rows < 2)
					{
						return;
					}
					this.movingAverage = new Matrix2(rows, 2);
					this.useManyPoints = false;
					int plotted = 0;
					for (int i = 0; i < pointCount; i++)
					{
						double x;
						double y;
						Alignment2 state;
						item.GetValuePoint(i, out x, out y, out state);
						if (!double.IsNaN(y))
						{
							sum += y;
						}
						else
						{
							missing++;
						}
						int row = i - lag;
						if (row >= 0)
						{
							// The average is taken over the non-missing values in the window; a
							// window with none present yields a NaN row.
							int present = period - missing;
							double averageX;
							double averageY;
							if (present > 0)
							{
								averageX = x;
								averageY = sum / present;
								plotted++;
							}
							else
							{
								averageX = double.NaN;
								averageY = double.NaN;
							}
							this.movingAverage[row, 0] = averageX;
							this.movingAverage[row, 1] = averageY;
							// Reads the oldest point still in the window, at index row, so it can
							// be removed before the window moves on.
							item.GetValuePoint(row, out x, out y, out state);
							if (!double.IsNaN(y))
							{
								sum -= y;
							}
							else
							{
								missing--;
							}
						}
					}
					// A moving average counts as fitted only when at least two rows have values.
					this.hasFit = (plotted > 1);
					return;
				}
				double minimum = item.GetRangeMin();
				double maximum = item.GetRangeMax();
				// An empty or single-valued X range cannot be fitted.
				if (minimum >= maximum)
				{
					return;
				}
				// Negative extensions are ignored. For example, range 1..10 with backward 2 and
				// forward 3 gives -1..13.
				double backward = System.Math.Max(0.0, this.GetTrendlineSpec().Backward);
				double forward = System.Math.Max(0.0, this.GetTrendlineSpec().Forward);
				this.startX = minimum - backward;
				this.endX = maximum + forward;
				ChartLayout.AxisGroup2 axisGroup = context.GetAxisGroup();
				// With a scaler, backward extension is ignored and forward extension is added in
				// scaler steps rather than raw units.
				if (axisGroup.HasTrendlineFit())
				{
					this.startX = minimum;
					if (forward > 0.0)
					{
						this.endX = axisGroup.GetTrendlineFit().AddSteps(maximum, forward);
					}
				}
				double span = System.Math.Abs(this.endX - this.startX);
				this.useManyPoints = true;
				bool logX = false;
				bool logY = false;
				bool exponentiate = false;
				bool interceptIsAuto = this.GetTrendlineSpec().InterceptIsAuto;
				double fixedIntercept = this.GetTrendlineSpec().Intercept;
				int order = 1;
				switch (type)
				{
				case SpreadsheetGear.Charts.TrendlineType.Linear:
					// A straight line needs more samples only when a log axis bends it on screen.
					this.useManyPoints = context.HasLogRange();
					break;
				case SpreadsheetGear.Charts.TrendlineType.Polynomial:
					// The order is capped at visibleCount-1; for example order 4 with 3 points
					// fits degree 2.
					order = System.Math.Min(this.GetTrendlineSpec().Order, visibleCount - 1);
					break;
				case SpreadsheetGear.Charts.TrendlineType.Exponential:
					// Fits ln y = ln a + b·x; the log-space intercept is exponentiated after the
					// fit.
					exponentiate = true;
					logY = true;
					break;
				case SpreadsheetGear.Charts.TrendlineType.Logarithmic:
					interceptIsAuto = true;
					logX = true;
					// A non-positive start is moved to span/100 while keeping the span, since log
					// x needs positive values; for example -2..8 becomes 0.1..10.1.
					if (this.startX <= 0.0)
					{
						this.startX = span / 100.0;
						this.endX = this.startX + span;
					}
					break;
				case SpreadsheetGear.Charts.TrendlineType.Power:
					exponentiate = true;
					interceptIsAuto = true;
					logY = true;
					logX = true;
					break;
				}
				// Both workspaces are marked because FillMatrices allocates the X matrix from the
				// Y workspace and the Y matrix from the X workspace.
				context.GetXCache().PushMark();
				context.GetYCache().PushMark();
				try
				{
					bool isLinearFit = order < 2;
					bool computeRSquared = this.ShowRSquaredLabel();
					// An explicit column of ones is added when the intercept is automatic and the
					// solver or the R² pass needs it; the automatic linear path uses FitLine
					// instead.
					bool addConstant = interceptIsAuto && (!isLinearFit || computeRSquared);
					Matrix2 x;
					Matrix2 y;
					if (!item.FillMatrices(context, out x, out y, fixedIntercept, interceptIsAuto, addConstant, logX, logY, order))
					{
						// Non-positive data under a log transform aborts the fit. The finally
						// block still releases both marks, and plotStart and plotEnd are not
						// updated.
						return;
					}
					int rows = x.Rows;
					int columns = x.Columns;
					// coefficientCount excludes the constant column, so it equals the number of
					// power terms.
					int coefficientCount = addConstant ? (columns - 1) : columns;
					Matrix2 design = null;
					Matrix2 observed = null;
					Matrix2.MatrixView fit;
					double constant = 0.0;
					if (!isLinearFit || computeRSquared)
					{
						design = context.GetXCache().AllocateMatrix(rows, columns);
						design.CopyFrom(x);
					}
					if (computeRSquared)
					{
						observed = context.GetXCache().AllocateMatrix(rows, 1);
						observed.CopyFrom(y);
					}
					if (isLinearFit)
					{
						if (interceptIsAuto)
						{
							// For exponential fits the log-space intercept stays in constant for
							// the R² prediction, while the displayed intercept becomes e raised to
							// it.
							Matrix2.FitLine(x, y, out this.slope, out this.intercept);
							fit = context.GetXCache().AllocateVector(2);
							fit[0] = this.slope;
							fit[1] = this.intercept;
							constant = this.intercept;
							if (exponentiate)
							{
								this.intercept = System.Math.Exp(this.intercept);
							}
						}
						else
						{
							// With a fixed intercept, FillMatrices has already subtracted it from
							// y when it is nonzero, so the slope is fitted through the origin and
							// the fixed value is reported as the intercept.
							Matrix2.FitThroughOrigin(x, y, out this.slope);
							fit = context.GetXCache().AllocateVector(1);
							fit[0] = this.slope;
							this.intercept = fixedIntercept;
						}
					}
					else
					{
						fit = context.GetXCache().AllocateVector(columns);
						bool[] excluded;
						// The fit vector has one slot per column; with an automatic intercept the
						// constant sits at index coefficientCount, after the power terms.
						Matrix2.LeastAngleSolver.SolveLeastAngle(design, x, y, ref fit, out excluded, interceptIsAuto, context.GetXCache());
						int degree = coefficientCount;
						if (interceptIsAuto)
						{
							this.intercept = fit[degree];
							constant = this.intercept;
						}
						else
						{
							this.intercept = fixedIntercept;
						}
						this.coefficients = new Matrix2.MatrixView(degree);
						for (int j = 0; j < degree; j++)
						{
							double coefficient = fit[j];
							// Non-finite coefficients, like non-finite slope and intercept below,
							// are replaced by 0 so that sampling and labels stay numeric.
							if (!MathHelper.IsFinite(ref coefficient))
							{
								coefficient = 0.0;
							}
							this.coefficients[j] = coefficient;
						}
					}
					if (!MathHelper.IsFinite(ref this.slope))
					{
						this.slope = 0.0;
					}
					if (!MathHelper.IsFinite(ref this.intercept))
					{
						this.intercept = 0.0;
					}
					int samples = this.useManyPoints ? 36 : 2;
					// With no target, FillFitPoints only widens the context range with the sampled
					// curve points.
					this.FillFitPoints(context, null, samples, this.startX, this.endX);
					if (computeRSquared)
					{
						int parameterCount = columns;
						int termCount = parameterCount - (columns - coefficientCount);
						Matrix2.MatrixView scratch = context.GetXCache().AllocateVector(parameterCount);
						Matrix2.MatrixView predicted = y.GetColumn(0);
						// Predictions overwrite column 0 of y: the dot product of each design
						// row's power terms with the fitted coefficients, plus the constant.
						for (int k = 0; k < rows; k++)
						{
							predicted[k] = BlasKernels.Dot(termCount, design.Data, design.ElementIndex(k, 0), design.Stride, fit.data, fit.offset, 1) + constant;
						}
						Matrix2.LeastAngleSolver.FitStatistics statistics = new Matrix2.LeastAngleSolver.FitStatistics(rows, parameterCount, design, observed, ref fit, ref predicted, ref scratch, context.GetXCache(), interceptIsAuto);
						this.rSquared = statistics.RSquared;
					}
					this.hasFit = true;
				}
				finally
				{
					context.GetXCache().ReleaseMark();
					context.GetYCache().ReleaseMark();
				}
				// Reached only after a completed fit.
				this.plotStart = this.startX;
				this.plotEnd = this.endX;
			}

			/// <summary>
			/// With a scaler, X values are converted to scaler indexes: the moving-average rows
			/// where both coordinates are present, or otherwise the plotted start and end.
			/// </summary>
			internal void ScaleFit(ChartLayout.LayoutContext context)
			{
				if (this.HasFit())
				{
					DateAxisScaler scaler = context.GetTrendlineFit();
					SpreadsheetGear.Charts.TrendlineType type = this.GetTrendlineType();
					if (type == SpreadsheetGear.Charts.TrendlineType.MovingAvg)
					{
						int rows = this.movingAverage.Rows;
						for (int i = 0; i < rows; i++)
						{
							double x = this.movingAverage[i, 0];
							double y = this.movingAverage[i, 1];
							if (!double.IsNaN(x) && !double.IsNaN(y))
							{
								this.movingAverage[i, 0] = scaler.ToIndex(x);
							}
						}
					}
					else
					{
						this.plotStart = scaler.ToIndex(this.plotStart);
						this.plotEnd = scaler.ToIndex(this.plotEnd);
					}
				}
			}

			/// <summary>
			/// Samples count X values evenly over start..end. The last X is set to end exactly, so
			/// accumulated step rounding cannot miss it; for example 0..10 with 2 samples gives 0
			/// and 10. The step uses the absolute span, so start is expected not to exceed end.
			/// </summary>
			private void FillFitPoints(ChartLayout.LayoutContext context, Matrix2 target, int count, double start, double end)
			{
				ChartLayout.SeriesItemLayout item = this.GetSeriesItem();
				DateAxisScaler scaler = item.GetSeriesLayout().GetAxisGroup().GetTrendlineFit();
				SpreadsheetGear.Charts.TrendlineType type = this.GetEffectiveType();
				double span = System.Math.Abs(end - start);
				int intervals = count - 1;
				double step = span / intervals;
				bool shiftCategories = item.HasCustomCategories();
				for (int i = 0; i < count; i++)
				{
					double x;
					if (i == count - 1)
					{
						x = end;
					}
					else
					{
						x = start + step * i;
					}
					double y;
					switch (type)
					{
					// MovingAvg and any other type yield 0 here.
					default:
						y = 0.0;
						break;
					case SpreadsheetGear.Charts.TrendlineType.Linear:
						y = this.slope * x + this.intercept;
						break;
					case SpreadsheetGear.Charts.TrendlineType.Polynomial:
					{
						y = this.intercept;
						int degree = this.coefficients.count;
						for (int j = 0; j < degree; j++)
						{
							double exponent = j + 1;
							double coefficient = this.coefficients[j];
							y += coefficient * MathHelper.Power(x, exponent);
						}
						break;
					}
					case SpreadsheetGear.Charts.TrendlineType.Exponential:
						y = this.intercept * MathHelper.Power(2.718281828459045, this.slope * x);
						break;
					case SpreadsheetGear.Charts.TrendlineType.Logarithmic:
						y = this.slope * MathHelper.Log(x) + this.intercept;
						break;
					case SpreadsheetGear.Charts.TrendlineType.Power:
						y = this.intercept * MathHelper.Power(x, this.slope);
						break;
					}
					if (target != null)
					{
						// For category-indexed series, X returns from fit space to position space:
						// through the scaler when one exists, otherwise by subtracting the 1 that
						// FillMatrices added.
						if (shiftCategories)
						{
							if (scaler != null)
							{
								x = scaler.ToPosition(x);
							}
							else
							{
								x -= 1.0;
							}
						}
						target[i, 0] = x;
						target[i, 1] = y;
					}
					else
					{
						// Widens the context with log clamping and without the significance
						// filter.
						context.ExtendRange(x, y, true, false);
					}
				}
			}

			private void AppendNumber(double value, NumberFormat2 format, ref CharBuffer buffer)
			{
				this.AppendFormattedNumber(value, format, false, ref buffer);
			}

			/// <summary>
			/// For the format with index 0, the value is rounded to 5 significant digits, or 4 for
			/// a negative value when allowSign is set. One digit is dropped per leading decimal
			/// place below 1, and digits are dropped for magnitudes of 10^4 and up, with a minimum
			/// of 1. For example, 0.012345 keeps 3 digits and becomes 0.0123, while 123456 keeps 3
			/// and becomes 123000.
			/// </summary>
			private void AppendFormattedNumber(double value, NumberFormat2 format, bool allowSign, ref CharBuffer buffer)
			{
				int width = 10;
				if (format.GetIndex() == 0)
				{
					width = 5;
					int digits = (allowSign && value < 0.0) ? 4 : 5;
					double magnitude = System.Math.Log10(System.Math.Abs(value));
					if (magnitude < 0.0)
					{
						digits -= (int)System.Math.Ceiling(System.Math.Abs(magnitude));
					}
					else if (magnitude >= 4.0)
					{
						digits -= (int)System.Math.Floor(magnitude - 3.0);
					}
					digits = System.Math.Max(digits, 1);
					MathHelper.RoundSignificant(ref value, digits);
				}
				this.GetChart().SetSeriesValue(value, format, width, ref buffer);
			}
		}

		private readonly ChartLayout.SeriesItemLayout.SeriesItemCollection owner;

		private readonly ChartRecords series;

		/// <summary>
		/// One Position2 per point, rebuilt by Layout from the value and category data.
		/// </summary>
		private readonly Position2.PositionList points;

		private readonly ChartLayout.SeriesItemLayout.ErrorBarLayout.ErrorBarLayoutCollection errorBars;

		private readonly ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection trendlines;

		private readonly int index;

		private RangeArea.AreaCollection valueData;

		private RangeArea.AreaCollection categoryData;

		private RangeArea.AreaCollection bubbleData;

		/// <summary>
		/// xMatrix, yMatrix and extraMatrix exist only inside RenderSmooth. extraMatrix holds the
		/// stacked values, or aliases yMatrix for non-stacked series.
		/// </summary>
		private Matrix2 xMatrix;

		private Matrix2 yMatrix;

		private Matrix2 extraMatrix;

		private bool isStackedAny;

		private bool isBubble;

		private bool isDateAxis;

		/// <summary>
		/// True for non-bubble chart groups, whose points are positioned by category index rather
		/// than by category value.
		/// </summary>
		private bool usesCategoryIndex;

		private double rangeMin;

		private double rangeMax;

		private double valueMin;

		private double valueMax;

		private double bubbleMin;

		private double bubbleMax;

		/// <summary>
		/// Averages of X and of the value column over the plotted points, set by RenderSmooth.
		/// </summary>
		private double averageX;

		private double averageY;

		private int pointCount;

		/// <summary>
		/// Incremented by RenderSmooth for each plotted point; it is not incremented anywhere else.
		/// </summary>
		private int visiblePointCount;

		internal SeriesItemLayout(ChartLayout.SeriesItemLayout.SeriesItemCollection owner, ChartRecords series, int index)
		{
			this.owner = owner;
			this.series = series;
			this.index = index;
			this.points = new Position2.PositionList();
			this.errorBars = new ChartLayout.SeriesItemLayout.ErrorBarLayout.ErrorBarLayoutCollection(this);
			this.trendlines = new ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection(this);
		}

		internal ChartLayout.SeriesLayout GetSeriesLayout()
		{
			return this.owner.GetSeriesLayout();
		}

		internal double GetAverageX()
		{
			return this.averageX;
		}

		internal double GetAverageY()
		{
			return this.averageY;
		}

		internal bool HasCustomCategories()
		{
			return this.usesCategoryIndex;
		}

		internal double GetRangeMax()
		{
			return this.rangeMax;
		}

		internal double GetCategoryMax()
		{
			return this.valueMax;
		}

		internal double GetRangeMin()
		{
			return this.rangeMin;
		}

		internal double GetCategoryMin()
		{
			return this.valueMin;
		}

		internal double GetBubbleMin()
		{
			return this.bubbleMin;
		}

		internal double GetBubbleMax()
		{
			return this.bubbleMax;
		}

		internal ChartLayout.SeriesItemLayout.ErrorBarLayout.ErrorBarLayoutCollection GetErrorBars()
		{
			return this.errorBars;
		}

		internal bool HasPoints()
		{
			return this.GetVisiblePointCount() > 0;
		}

		internal bool HasMultiplePoints()
		{
			return this.GetVisiblePointCount() > 1;
		}

		internal bool HasHiddenPoints()
		{
			return this.GetPointCount() != this.GetVisiblePointCount();
		}

		internal bool HasVisiblePoints()
		{
			return this.GetPointCount() > 0;
		}

		internal RangeArea.AreaCollection GetCategorySource()
		{
			return this.valueData;
		}

		internal Position2.PositionList GetValues()
		{
			return this.points;
		}

		internal ChartRecords GetSeries()
		{
			return this.series;
		}

		internal int GetIndex()
		{
			return this.index;
		}

		internal ChartLayout.SeriesItemLayout.TrendlineLayout.TrendlineLayoutCollection GetTrendlines()
		{
			return this.trendlines;
		}

		internal bool HasErrorBars()
		{
			return this.errorBars.HasErrorBars();
		}

		internal bool HasTrendlines()
		{
			return this.trendlines.HasItems();
		}

		internal int GetPointCount()
		{
			return this.pointCount;
		}

		internal int GetVisiblePointCount()
		{
			return this.visiblePointCount;
		}

		internal Matrix2 GetXMatrix()
		{
			return this.xMatrix;
		}

		internal Matrix2 GetYMatrix()
		{
			return this.yMatrix;
		}

		internal Matrix2 GetExtraMatrix()
		{
			return this.extraMatrix;
		}

		/// <summary>
		/// Reads the temporary matrices, so it is valid only inside RenderSmooth. The state is
		/// Start when neither coordinate is NaN, and Center otherwise.
		/// </summary>
		internal void GetValuePoint(int index, out double x, out double y, out Alignment2 state)
		{
			x = this.GetXMatrix()[index, 0];
			y = this.GetYMatrix()[index, 0];
			if (!double.IsNaN(x) && !double.IsNaN(y))
			{
				state = Alignment2.Start;
				return;
			}
			state = Alignment2.Center;
		}

		internal void GetFullValuePoint(int index, out double x, out double y, out double value, out Alignment2 state)
		{
			this.GetValuePoint(index, out x, out y, out state);
			value = this.GetExtraMatrix()[index, 0];
		}

		/// <summary>
		/// Returns the stored matrices untouched when no transform is needed. Otherwise it builds
		/// compact matrices of visible points only, with X columns x, x^2, …, x^order plus an
		/// optional column of ones, and a single Y column; for example order 2 with a constant
		/// gives rows [x, x², 1]. It returns false when a log transform meets a non-positive value.
		/// </summary>
		internal bool FillMatrices(ChartLayout.LayoutContext context, out Matrix2 xValues, out Matrix2 yValues, double intercept, bool interceptIsAuto, bool addConstant, bool logX, bool logY, int order)
		{
			ChartLayout.AxisGroup2 axisGroup = context.GetAxisGroup();
			Matrix2 sourceX = this.GetXMatrix();
			Matrix2 sourceY = this.GetYMatrix();
			xValues = sourceX;
			yValues = sourceY;
			bool isPolynomial = order > 1;
			// A fixed nonzero intercept is subtracted from y, in log space when y is logged; a
			// non-positive fixed intercept becomes 0 in that case.
			bool shiftIntercept = !interceptIsAuto && intercept != 0.0;
			// Without a scaler, category indexes are shifted by one so that the first category is
			// fitted at x = 1.
			bool offsetX = this.HasCustomCategories() && !axisGroup.HasTrendlineFit();
			if (offsetX || isPolynomial || addConstant || shiftIntercept || logX || logY || this.HasHiddenPoints())
			{
				int count = this.GetPointCount();
				int visibleCount = this.GetVisiblePointCount();
				int terms = order;
				int columns = addConstant ? (terms + 1) : terms;
				if (shiftIntercept)
				{
					if (logY)
					{
						if (intercept > 0.0)
						{
							intercept = MathHelper.Log(intercept);
						}
						else
						{
							intercept = 0.0;
						}
					}
				}
				else
				{
					intercept = 0.0;
				}
				xValues = context.GetYCache().AllocateMatrix(visibleCount, columns);
				yValues = context.GetXCache().AllocateMatrix(visibleCount, 1);
				// Each term pass rereads every point. Logs and the intercept shift apply only in
				// pass 0, which also writes y; later passes raise the offset x to the power
				// term+1.
				for (int term = 0; term < terms; term++)
				{
					int row = 0;
					for (int i = 0; i < count; i++)
					{
						double x;
						double y;
						Alignment2 state;
						this.GetValuePoint(i, out x, out y, out state);
						if (state == Alignment2.Start)
						{
							if (offsetX)
							{
								x++;
							}
							if (term > 0)
							{
								x = MathHelper.Power(x, term + 1);
							}
							else
							{
								if (logX)
								{
									if (!(x > 0.0))
									{
										return false;
									}
									x = MathHelper.Log(x);
								}
								if (logY)
								{
									if (!(y > 0.0))
									{
										return false;
									}
									y = MathHelper.Log(y);
								}
								if (shiftIntercept)
								{
									y -= intercept;
								}
								yValues[row, term] = y;
							}
							xValues[row, term] = x;
							row++;
						}
					}
				}
				if (addConstant)
				{
					// Writes 1.0 into the column after the power terms for every visible row.
					xValues.FillStridedRange(terms, 0, visibleCount - 1, 1.0);
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the data references and series flags; pointCount comes from the values data, or 0
		/// without it, and is used by later steps before Layout runs.
		/// </summary>
		internal void LoadSettings()
		{
			ChartContext element = this.GetSeriesLayout().GetElement();
			ChartRecords.ChartRecord record = this.series.GetSeriesDataRef();
			this.valueData = record.ValuesRef().SeriesData();
			this.categoryData = record.CategoriesRef().SeriesData();
			this.bubbleData = record.BubbleSizesRef().SeriesData();
			this.isDateAxis = element.IsCategoryAxisDate();
			this.usesCategoryIndex = !element.IsBubbleSeries();
			this.isStackedAny = element.IsStackedAny();
			this.isBubble = element.IsBubble();
			this.pointCount = (this.valueData != null) ? this.valueData.Index() : 0;
		}

		/// <summary>
		/// Builds the points and widens the context with the raw value, category and bubble ranges.
		/// Error bars and trendlines are registered even without value data, and each registration
		/// checks its own conditions.
		/// </summary>
		internal void Layout(ChartLayout.LayoutContext context)
		{
			context.SetSeriesItem(this);
			if (this.valueData != null)
			{
				ChartLayout.AxisGroup2 axisGroup = context.GetAxisGroup();
				this.valueMin = this.valueData.MinValue();
				this.valueMax = this.valueData.MaxValue();
				if (this.usesCategoryIndex)
				{
					// Category-indexed series take their X range from the axis group, which gives
					// 1..count or the scaler bounds; other series use their category data's range.
					axisGroup.GetRange(this.pointCount, out this.rangeMin, out this.rangeMax);
				}
				else if (this.categoryData != null)
				{
					this.rangeMin = this.categoryData.MinValue();
					this.rangeMax = this.categoryData.MaxValue();
				}
				if (this.bubbleData != null)
				{
					this.bubbleMin = this.bubbleData.MaxValue();
					this.bubbleMax = this.bubbleData.MaxAbs();
				}
				context.ExtendY(this.valueMin, this.valueMax);
				context.ExtendX(this.rangeMin, this.rangeMax);
				context.ExtendBubble(this.bubbleMin, this.bubbleMax);
				this.points.SetCapacity(this.pointCount);
				for (int i = 0; i < this.pointCount; i++)
				{
					Position2 point = this.points.AddNew();
					Alignment2 categoryState;
					Alignment2 valueState;
					double position;
					double snapped;
					double category;
					double pointIndex = i;
					double value = this.valueData.GetNumericValue(i, out valueState);
					double margin = value;
					double bubbleSize = double.NaN;
					// A category-indexed point sits at index i. Any other point sits at its
					// category value, minus 1 unless the axis is a date axis; for example,
					// category 5 on a non-date axis gives position 4.
					if (this.usesCategoryIndex)
					{
						axisGroup.GetValueRange(i, out category, out snapped, out categoryState);
						position = i;
					}
					else
					{
						double categoryValue = this.categoryData.GetNumericValue(i, out categoryState);
						category = categoryValue;
						snapped = categoryValue;
						position = categoryValue;
						if (!this.isDateAxis)
						{
							position--;
						}
						if (this.isBubble)
						{
							Alignment2 bubbleState;
							bubbleSize = this.bubbleData.GetNumericValue(i, out bubbleState);
						}
					}
					point.Assign(position, snapped, pointIndex, category, margin, value, bubbleSize, categoryState, valueState);
				}
				// Points are sorted only for category-indexed series whose group has a scaler
				// reporting no data.
				if (this.usesCategoryIndex && axisGroup.HasFitOverride())
				{
					this.points.Sort();
				}
			}
			this.errorBars.BuildErrorBars(context);
			this.trendlines.BuildItems(context);
		}

		/// <summary>
		/// Runs only after the scaler received its range in ApplyBounds. Category-indexed points
		/// and their trendline X values are remapped through it.
		/// </summary>
		internal void Collect(ChartLayout.LayoutContext context)
		{
			if (this.usesCategoryIndex)
			{
				DateAxisScaler scaler = context.GetTrendlineFit();
				for (int i = 0; i < this.pointCount; i++)
				{
					Position2 point = this.points.GetAt(i);
					scaler.ApplyTo(point);
				}
				this.trendlines.ScaleFits(context);
			}
		}

		/// <summary>
		/// Builds the temporary X, Y and value matrices, averages, and spline extents for one
		/// series. Error bar statistics and trendline fits run while the matrices live, and all are
		/// released when the finally block runs.
		/// </summary>
		internal void RenderSmooth(ChartLayout.LayoutContext context)
		{
			if (!this.HasVisiblePoints())
			{
				return;
			}
			ChartContext element = context.GetSeriesElement();
			ChartContext.ChartTypeInfo typeInfo = element.GetChartTypeInfo();
			bool hasErrorBars = this.HasErrorBars();
			bool hasTrendlines = this.HasTrendlines();
			bool isSmooth = this.series.Smooth && typeInfo.HasSeriesLinesFlag();
			bool needsMatrices = hasErrorBars || hasTrendlines;
			if (needsMatrices || isSmooth)
			{
				context.GetXCache().PushMark();
				try
				{
					SpreadsheetGear.Charts.DisplayBlanksAs displayBlanks = element.GetDisplayBlanksAs();
					int count = this.GetPointCount();
					double sumX = 0.0;
					double sumY = 0.0;
					if (needsMatrices)
					{
						this.xMatrix = context.GetXCache().AllocateMatrix(count, 1);
						this.yMatrix = context.GetXCache().AllocateMatrix(count, 1);
						if (this.isStackedAny)
						{
							this.extraMatrix = context.GetXCache().AllocateMatrix(count, 1);
						}
					}
					double x0 = 0.0;
					double y0 = 0.0;
					double x1 = 0.0;
					double y1 = 0.0;
					double x2 = 0.0;
					double y2 = 0.0;
					double x3 = 0.0;
					double y3 = 0.0;
					int run = 0;
					for (int i = 0; i < count; i++)
					{
						Position2 point = this.GetValues().GetAt(i);
						double x = point.GetBid();
						double y = point.GetReserve();
						double value = point.GetMargin();
						bool plotted;
						bool breaksLine;
						// A Center blank is plotted only when blanks display as zero, and it
						// breaks the line when they are not plotted. End is plotted and breaks
						// under NotPlotted. Stretch is skipped without a break, and any other kind
						// is plotted.
						switch (point.ResolveKind())
						{
						case Alignment2.Center:
							plotted = displayBlanks == SpreadsheetGear.Charts.DisplayBlanksAs.Zero;
							breaksLine = displayBlanks == SpreadsheetGear.Charts.DisplayBlanksAs.NotPlotted;
							break;
						case Alignment2.End:
							plotted = true;
							breaksLine = displayBlanks == SpreadsheetGear.Charts.DisplayBlanksAs.NotPlotted;
							break;
						case Alignment2.Stretch:
							plotted = false;
							breaksLine = false;
							break;
						default:
							plotted = true;
							breaksLine = false;
							break;
						}
						if (needsMatrices)
						{
							double storedX = x;
							double storedY = y;
							double storedValue = value;
							if (plotted)
							{
								sumX += x;
								sumY += value;
								this.visiblePointCount++;
							}
							else
							{
								// Unplotted points keep their X or Y only when their kind or phase
								// is Start; NaN elsewhere makes GetValuePoint report them as
								// Center.
								if (point.GetKind() != Alignment2.Start)
								{
									storedX = double.NaN;
								}
								if (point.GetPhase() != Alignment2.Start)
								{
									storedY = double.NaN;
									storedValue = double.NaN;
								}
							}
							this.xMatrix[i, 0] = storedX;
							this.yMatrix[i, 0] = storedY;
							if (this.isStackedAny)
							{
								this.extraMatrix[i, 0] = storedValue;
							}
						}
						if (isSmooth)
						{
							// Keeps a sliding window of the last four plotted points, in log-step
							// space when log axes are used. When run equals 2, the first point is
							// doubled as the leading control so that the first curve segment
							// starts at it.
							if (plotted)
							{
								x0 = x1;
								y0 = y1;
								x1 = x2;
								y1 = y2;
								x2 = x3;
								y2 = y3;
								x3 = x;
								y3 = value;
								context.ClampLogX(ref x3);
								context.ClampLogY(ref y3);
								if (run > 1)
								{
									if (run == 2)
									{
										this.AddSplineSegment(context, x1, y1, x1, y1, x2, y2, x3, y3);
									}
									else
									{
										this.AddSplineSegment(context, x0, y0, x1, y1, x2, y2, x3, y3);
									}
								}
								run++;
							}
							// A break closes the current run with a segment whose trailing control
							// is the last point doubled, then starts a new run; a run of two
							// points needs no curve.
							if (breaksLine)
							{
								if (run > 2)
								{
									this.AddSplineSegment(context, x1, y1, x2, y2, x3, y3, x3, y3);
								}
								run = 0;
							}
						}
					}
					// Closes the final run in the same way as a break.
					if (run > 2)
					{
						this.AddSplineSegment(context, x1, y1, x2, y2, x3, y3, x3, y3);
					}
					if (needsMatrices)
					{
						// Non-stacked series read their value column from the Y matrix.
						if (this.extraMatrix == null)
						{
							this.extraMatrix = this.yMatrix;
						}
						if (this.HasPoints())
						{
							this.averageX = sumX / this.visiblePointCount;
							this.averageY = sumY / this.visiblePointCount;
						}
					}
					if (hasErrorBars)
					{
						this.errorBars.ComputeStatistics(context);
					}
					if (hasTrendlines)
					{
						this.trendlines.ComputeFits(context);
					}
				}
				finally
				{
					// The matrices belong to the released mark, so every reference to them is
					// cleared.
					this.extraMatrix = null;
					this.xMatrix = this.yMatrix = null;
					context.GetXCache().ReleaseMark();
				}
			}
		}

		/// <summary>
		/// Samples interior parameters from 0.1 in steps of 0.1 up to 0.9; the endpoints are data
		/// points already in range. Only extensions beyond 1% of the current span are kept.
		/// </summary>
		private void AddSplineSegment(ChartLayout.LayoutContext context, double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
		{
			double start = 0.1;
			double end = 0.9;
			double step = 0.1;
			double t = start;
			while (t <= end)
			{
				double x;
				double y;
				this.InterpolateSpline(x0, y0, x1, y1, x2, y2, x3, y3, t, out x, out y);
				context.ExtendRange(x, y, false, true);
				t += step;
			}
		}

		/// <summary>
		/// Catmull-Rom interpolation between p1 and p2: t = 0 yields p1, t = 1 yields p2, and p0
		/// and p3 shape the tangents.
		/// </summary>
		private void InterpolateSpline(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3, double t, out double x, out double y)
		{
			double t2 = t * t;
			double t3 = t2 * t;
			x = 0.5 * (2.0 * x1 + (-x0 + x2) * t + (2.0 * x0 - 5.0 * x1 + 4.0 * x2 - x3) * t2 + (-x0 + 3.0 * x1 - 3.0 * x2 + x3) * t3);
			y = 0.5 * (2.0 * y1 + (-y0 + y2) * t + (2.0 * y0 - 5.0 * y1 + 4.0 * y2 - y3) * t2 + (-y0 + 3.0 * y1 - 3.0 * y2 + y3) * t3);
		}
	}

	/// <summary>
	/// Shared state for one layout pass: the current series layout, axis group and item, two lazily
	/// created matrix workspaces, log bases of the current axes, and the running X, Y and bubble
	/// ranges with their changed flags.
	/// </summary>
	internal class LayoutContext
	{
		private ChartLayout.SeriesLayout seriesLayout;

		private ChartLayout.AxisGroup2 axisGroup;

		private ChartLayout.SeriesItemLayout seriesItem;

		private Matrix2.Workspace xCache;

		private Matrix2.Workspace yCache;

		/// <summary>
		/// A log base is 0 when the axis is not a logarithmic value scale; any positive value
		/// switches the clamping to log-step space.
		/// </summary>
		private double categoryLogBase;

		private double valueLogBase;

		private double minY;

		private double maxY;

		private double minX;

		private double maxX;

		private double maxBubbleX;

		private double maxBubbleY;

		private bool hasY;

		private bool hasX;

		private bool hasBubble;

		/// <summary>
		/// yChanged and xChanged are set only by the ExtendXValue and ExtendYValue family, and
		/// cleared by ResetRanges.
		/// </summary>
		private bool yChanged;

		private bool xChanged;

		internal ChartLayout.AxisGroup2 GetAxisGroup()
		{
			return this.axisGroup;
		}

		internal ChartContext GetSeriesElement()
		{
			return this.GetSeriesLayout().GetElement();
		}

		internal ChartLayout.SeriesLayout GetSeriesLayout()
		{
			return this.seriesLayout;
		}

		internal ChartAdapter GetChart()
		{
			return this.GetSeriesLayout().GetChart();
		}

		internal DateAxisScaler GetTrendlineFit()
		{
			return this.GetAxisGroup().GetTrendlineFit();
		}

		internal bool HasCategoryLog()
		{
			return this.categoryLogBase > 0.0;
		}

		internal bool HasLogRange()
		{
			return this.HasCategoryLog() || this.HasValueLog();
		}

		internal bool HasValueLog()
		{
			return this.valueLogBase > 0.0;
		}

		internal Matrix2.Workspace GetXCache()
		{
			if (this.xCache == null)
			{
				this.xCache = new Matrix2.Workspace();
			}
			return this.xCache;
		}

		internal Matrix2.Workspace GetYCache()
		{
			if (this.yCache == null)
			{
				this.yCache = new Matrix2.Workspace();
			}
			return this.yCache;
		}

		internal double GetMaxBubbleX()
		{
			return this.maxBubbleX;
		}

		internal double GetMaxBubbleY()
		{
			return this.maxBubbleY;
		}

		internal double GetMinX()
		{
			return this.minX;
		}

		internal double GetMaxX()
		{
			return this.maxX;
		}

		internal double GetMinY()
		{
			return this.minY;
		}

		internal double GetMaxY()
		{
			return this.maxY;
		}

		internal ChartRecords GetSeriesData()
		{
			return this.GetSeriesItem().GetSeries();
		}

		internal ChartLayout.SeriesItemLayout GetSeriesItem()
		{
			return this.seriesItem;
		}

		/// <summary>
		/// The first call seeds both maxima, and later calls only raise them.
		/// </summary>
		internal void ExtendBubble(double x, double y)
		{
			if (this.hasBubble)
			{
				if (x > this.maxBubbleX)
				{
					this.maxBubbleX = x;
				}
				if (y > this.maxBubbleY)
				{
					this.maxBubbleY = y;
					return;
				}
			}
			else
			{
				this.maxBubbleX = x;
				this.maxBubbleY = y;
				this.hasBubble = true;
			}
		}

		/// <summary>
		/// The first call seeds both bounds, and later calls only widen them.
		/// </summary>
		internal void ExtendX(double minimum, double maximum)
		{
			if (this.hasX)
			{
				if (minimum < this.minX)
				{
					this.minX = minimum;
				}
				if (maximum > this.maxX)
				{
					this.maxX = maximum;
					return;
				}
			}
			else
			{
				this.minX = minimum;
				this.maxX = maximum;
				this.hasX = true;
			}
		}

		internal void ExtendY(double minimum, double maximum)
		{
			if (this.hasY)
			{
				if (minimum < this.minY)
				{
					this.minY = minimum;
				}
				if (maximum > this.maxY)
				{
					this.maxY = maximum;
					return;
				}
			}
			else
			{
				this.minY = minimum;
				this.maxY = maximum;
				this.hasY = true;
			}
		}

		/// <summary>
		/// With clamping, the point is skipped when either coordinate is non-positive on a log
		/// axis; if X fails, Y is not examined.
		/// </summary>
		internal void ExtendRange(double x, double y, bool clampLog, bool onlySignificant)
		{
			if (!clampLog || (this.ClampLogX(ref x) && this.ClampLogY(ref y)))
			{
				this.ExtendXValue(x, onlySignificant);
				this.ExtendYValue(y, onlySignificant);
			}
		}

		internal void ExtendXPoint(double x, bool clampLog, bool onlySignificant)
		{
			if (!clampLog || this.ClampLogX(ref x))
			{
				this.ExtendXValue(x, onlySignificant);
			}
		}

		/// <summary>
		/// Unlike ExtendX, this neither checks nor sets hasX; it widens relative to the current
		/// bounds and records the change.
		/// </summary>
		internal void ExtendXValue(double x, bool onlySignificant)
		{
			if (x < this.minX)
			{
				if (!onlySignificant || this.IsSignificantExtension(this.maxX, this.minX, x))
				{
					this.minX = x;
					this.xChanged = true;
				}
			}
			if (x > this.maxX)
			{
				if (!onlySignificant || this.IsSignificantExtension(this.minX, this.maxX, x))
				{
					this.maxX = x;
					this.xChanged = true;
				}
			}
		}

		internal void ExtendYPoint(double y, bool clampLog, bool onlySignificant)
		{
			if (!clampLog || this.ClampLogY(ref y))
			{
				this.ExtendYValue(y, onlySignificant);
			}
		}

		internal void ExtendYValue(double y, bool onlySignificant)
		{
			if (y < this.minY)
			{
				if (!onlySignificant || this.IsSignificantExtension(this.maxY, this.minY, y))
				{
					this.minY = y;
					this.yChanged = true;
				}
			}
			if (y > this.maxY)
			{
				if (!onlySignificant || this.IsSignificantExtension(this.minY, this.maxY, y))
				{
					this.maxY = y;
					this.yChanged = true;
				}
			}
		}

		/// <summary>
		/// Converts a bound from log-step space back to axis values, but only on an axis that
		/// changed after ResetRanges.
		/// </summary>
		internal void ApplyLogScale(ref double lowY, ref double highY, ref double lowX, ref double highX)
		{
			if (this.yChanged)
			{
				lowY = this.ToDisplayY(this.minY);
				highY = this.ToDisplayY(this.maxY);
			}
			if (this.xChanged)
			{
				lowX = this.ToDisplayX(this.minX);
				highX = this.ToDisplayX(this.maxX);
			}
		}

		/// <summary>
		/// Points the context at the layout and its axis group, reads both axes' log bases, and
		/// clears all ranges.
		/// </summary>
		internal void Initialize(ChartLayout.SeriesLayout layout)
		{
			this.seriesLayout = layout;
			this.axisGroup = layout.GetAxisGroup();
			AxisAdapter.AxisScale categoryScale = this.GetSeriesElement().GetCategoryAxis().GetScale();
			AxisAdapter.AxisScale valueScale = this.GetSeriesElement().GetValueAxis().GetScale();
			this.categoryLogBase = this.GetLogBase(categoryScale);
			this.valueLogBase = this.GetLogBase(valueScale);
			this.ResetYRange();
			this.ResetXRange();
			this.ResetBubbleRange();
		}

		internal void SetSeriesItem(ChartLayout.SeriesItemLayout item)
		{
			this.seriesItem = item;
		}

		/// <summary>
		/// Moves the current bounds into log-step space so that later extensions compare in that
		/// space; ApplyLogScale converts them back.
		/// </summary>
		internal void ResetRanges()
		{
			this.ClampLogY(ref this.minY);
			this.ClampLogY(ref this.maxY);
			this.ClampLogX(ref this.minX);
			this.ClampLogX(ref this.maxX);
			this.yChanged = false;
			this.xChanged = false;
		}

		internal void SetAxisGroup(ChartLayout.AxisGroup2 group)
		{
			this.axisGroup = group;
		}

		internal void SetSeriesLayout(ChartLayout.SeriesLayout layout)
		{
			this.seriesLayout = layout;
		}

		internal void ResetBubbleRange()
		{
			this.maxBubbleY = 0.0;
			this.maxBubbleX = 0.0;
			this.hasBubble = false;
		}

		internal void ResetXRange()
		{
			this.maxX = 0.0;
			this.minX = 0.0;
			this.hasX = false;
		}

		internal void ResetYRange()
		{
			this.maxY = 0.0;
			this.minY = 0.0;
			this.hasY = false;
		}

		internal bool ClampLogX(ref double value)
		{
			return this.ToLogScale(ref value, this.categoryLogBase);
		}

		internal bool ClampLogY(ref double value)
		{
			return this.ToLogScale(ref value, this.valueLogBase);
		}

		internal double ToDisplayX(double value)
		{
			return this.FromLogScale(value, this.categoryLogBase);
		}

		internal double ToDisplayY(double value)
		{
			return this.FromLogScale(value, this.valueLogBase);
		}

		/// <summary>
		/// The extension must be positive and exceed 1% of the existing span; a zero span accepts
		/// any positive extension. For example, with bounds 0..100, 100.5 is ignored while 102 is
		/// accepted.
		/// </summary>
		private bool IsSignificantExtension(double opposite, double current, double candidate)
		{
			double span = System.Math.Abs(current - opposite);
			double extension = System.Math.Abs(candidate - current);
			return extension > 0.0 && span + extension > span * 1.01;
		}

		/// <summary>
		/// Only a value scale of logarithmic type gives a base; every other scale returns 0.
		/// </summary>
		private double GetLogBase(AxisAdapter.AxisScale scale)
		{
			if (scale.IsValueScale() && scale.GetScaleType() == SpreadsheetGear.Charts.ScaleType.Logarithmic)
			{
				return scale.GetLogBase();
			}
			return 0.0;
		}

		/// <summary>
		/// Positive values are converted with RoundToStep. Non-positive values become 0 and return
		/// false so that callers can skip them. With no log base, the value is left unchanged and
		/// true is returned.
		/// </summary>
		private bool ToLogScale(ref double value, double logBase)
		{
			if (logBase > 0.0)
			{
				if (value > 0.0)
				{
					value = ChartPositionHelper.RoundToStep(value, logBase);
				}
				else
				{
					value = 0.0;
					return false;
				}
			}
			return true;
		}

		private double FromLogScale(double value, double logBase)
		{
			if (logBase > 0.0)
			{
				value = ChartPositionHelper.RoundToStepReverse(logBase, value);
			}
			return value;
		}
	}

	private readonly ChartAdapter chart;

	private readonly ChartLayout.SeriesLayout.SeriesLayoutCollection seriesLayouts;

	private readonly ChartLayout.AxisGroup2.AxisGroupCollection axisGroups;

	private readonly ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection legendEntries;

	private bool isLaidOut;

	/// <summary>
	/// Series layouts must be built before axis groups, because AxisGroup2.BuildLayout reads them.
	/// The legend collection exists only when the chart has a legend.
	/// </summary>
	internal ChartLayout(ChartAdapter chart)
	{
		this.chart = chart;
		this.seriesLayouts = new ChartLayout.SeriesLayout.SeriesLayoutCollection(this);
		this.axisGroups = new ChartLayout.AxisGroup2.AxisGroupCollection(this);
		this.seriesLayouts.BuildLayouts();
		this.axisGroups.BuildGroups();
		if (this.chart.HasLegend)
		{
			this.legendEntries = new ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection(this);
		}
		else
		{
			this.legendEntries = null;
		}
		this.isLaidOut = false;
	}

	internal ChartLayout.AxisGroup2 GetAxisGroup(int index, bool ensureLayout)
	{
		this.EnsureLayout(ensureLayout);
		return this.axisGroups.GetGroup(index);
	}

	internal ChartLayout.SeriesLayout GetSeriesLayout(int index, bool ensureLayout)
	{
		this.EnsureLayout(ensureLayout);
		return this.seriesLayouts.GetLayout(index);
	}

	internal ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection GetLegendEntries(bool ensureLayout)
	{
		this.EnsureLayout(ensureLayout);
		return this.legendEntries;
	}

	/// <summary>
	/// The flag is set before any work, so reentrant calls such as SeriesLayout.GetAxisGroup return
	/// immediately. The order is fixed: render, merge bounds, apply the scalers, then build the
	/// legend, all with one fresh context.
	/// </summary>
	private void EnsureLayout(bool ensureLayout)
	{
		if (ensureLayout && !this.isLaidOut)
		{
			this.isLaidOut = true;
			ChartLayout.LayoutContext context = new ChartLayout.LayoutContext();
			this.seriesLayouts.ApplyLayouts(context);
			this.axisGroups.UpdateBounds(context);
			this.axisGroups.ApplyLayout(context);
			if (this.legendEntries != null)
			{
				this.legendEntries.BuildEntries(context);
			}
		}
	}

	private ChartAdapter GetChart()
	{
		return this.chart;
	}

	private ChartLayout.SeriesLayout.SeriesLayoutCollection GetSeriesLayouts()
	{
		return this.seriesLayouts;
	}
}
