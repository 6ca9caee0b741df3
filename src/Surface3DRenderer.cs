/*
 * Builds one renderer object per chart group and drives each renderer's geometry and drawing
 * passes. RendererCollection.LoadFromGroups picks a SeriesRenderer2 subclass from each group's
 * chart kind and calls Initialize with that group. UpdateGeometry then has each renderer compute
 * pixel positions. Render is called once per redraw stage: it stores the stage on the context, and
 * each renderer reads it back to decide what to draw. Category renderers build hi-lo lines, drop
 * lines and up/down bars from the series layout and draw them between the passes of their
 * render-state group, while the 3D, doughnut and pie-of-pie renderers only draw a fixed text
 * message.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;

/// <summary>
/// Base for per-group renderers. It holds the owning collection, the group's series context and
/// kinds, and a render-state group created for this renderer. It also holds the optional hi-lo
/// line, drop line and up/down bar geometry that CategorySeriesRenderer.UpdateGeometry fills in and
/// Render draws.
/// </summary>
internal abstract class SeriesRenderer2
{
	internal SeriesRenderer2(RendererCollection owner)
	{
		this.owner = owner;
		// The render-state group is created once per renderer and kept for its whole life;
		// ResetRenderState rebuilds it in place, and each CreatePainter override hands it to the
		// painter it makes.
		this.renderState = new SeriesRenderer.RendererGroup(this);
	}

	internal ChartContext GetSeries()
	{
		return this.series;
	}

	internal ChartFamily GetSeriesKind()
	{
		return this.seriesKind;
	}

	internal ChartKind GetChartKind()
	{
		return this.chartKind;
	}

	/// <summary>
	/// Asks the series context for its layout on every call, so it depends on Initialize having set
	/// the series first; before that, series is null.
	/// </summary>
	internal ChartLayout.SeriesLayout GetSeriesInfo()
	{
		return this.GetSeries().GetDataSource(true);
	}

	internal bool HasDropLines()
	{
		return this.dropLines != null;
	}

	internal bool HasHiLoLines()
	{
		return this.hiLoLines != null;
	}

	/// <summary>
	/// UpdateGeometry always creates both bar lists together and nulls them together, so both are
	/// either set or null.
	/// </summary>
	internal bool HasUpDownBars()
	{
		return this.upBars != null && this.downBars != null;
	}

	internal ChartBuilder GetChart()
	{
		return this.owner.GetChartModel();
	}

	internal SeriesRenderer.RendererGroup GetRenderState()
	{
		return this.renderState;
	}

	/// <summary>
	/// BubbleRenderer and StackedSeriesRenderer return true; RendererCollection.AnyForcesAxisOffset
	/// reports whether any renderer in the collection does.
	/// </summary>
	internal virtual bool ForcesAxisOffset()
	{
		return false;
	}

	internal abstract SeriesRenderer CreatePainter();

	/// <summary>
	/// Must run before UpdateGeometry or Render, because both read these values; LoadFromGroups
	/// calls it right after constructing each renderer.
	/// </summary>
	internal void Initialize(ChartContext series, ChartFamily seriesKind, ChartKind chartKind)
	{
		this.series = series;
		this.seriesKind = seriesKind;
		this.chartKind = chartKind;
	}

	internal abstract void UpdateGeometry(ChartUpdateContext context);

	internal abstract void Render(ChartUpdateContext context);

	/// <summary>
	/// The message is drawn only when the edit stage is FormatKind.Currency and the redraw stage is
	/// ErrorCode2.Ok, so across the stage-by-stage calls of RendererCollection.Render it appears in
	/// that one pass only.
	/// </summary>
	protected void RenderNotSupported(ChartUpdateContext context, string message)
	{
		FormatKind editStage = context.GetEditStage();
		if (editStage == FormatKind.Currency)
		{
			ErrorCode2 stage = context.GetPlotRedrawStage();
			if (stage == ErrorCode2.Ok)
			{
				RenderContext renderer = context.GetRenderer();
				IntRectangle bounds = this.GetChart().GetSecondaryBounds();
				// A new element is built on every call, with 10 pt regular Calibri in the window
				// text color and the chart's secondary bounds; PrepareForVisit runs on the same
				// renderer before Render.
				ShapeElement element = new ShapeElement();
				element.SetFont("Calibri", 10f, FontStyle2.Regular, SystemColors.WindowText);
				element.set_Content(message);
				element.AssignBounds(bounds);
				element.PrepareForVisit(renderer);
				element.Render(renderer);
			}
		}
	}

	private readonly RendererCollection owner;
	private readonly SeriesRenderer.RendererGroup renderState;
	private ChartContext series;
	private ChartFamily seriesKind;
	private ChartKind chartKind;
	/// <summary>
	/// These four fields stay null while the series layout lacks the feature; the Has... methods
	/// above test them for null.
	/// </summary>
	private Span.SpanList hiLoLines;
	private Span.SpanList dropLines;
	private BarRectangleList upBars;
	private BarRectangleList downBars;

	/// <summary>
	/// Category renderers compute hi-lo lines, drop lines and up/down bars in pixel coordinates,
	/// then draw them in a fixed order between the series passes of the render-state group.
	/// </summary>
	internal abstract class CategorySeriesRenderer : SeriesRenderer2
	{
		internal CategorySeriesRenderer(RendererCollection owner) : base(owner)
		{
		}

		internal virtual bool AllowsLabels()
		{
			return true;
		}

		internal virtual bool AllowsBorders()
		{
			return true;
		}

		internal override void UpdateGeometry(ChartUpdateContext context)
		{
			// The axes of the series' axis group are loaded first, so that the later GetAxisByType
			// calls return that group's category and value axes.
			context.LoadAxesForSeries(this.GetSeries().GetAxisGroupIndex());
			this.renderState.DrawAll(context);
			ChartLayout.SeriesLayout layout = this.GetSeriesInfo();
			bool hasDropLines = layout.HasDropLines();
			bool hasHiLoLines = layout.HasHiLoLines();
			bool hasUpDownBars = layout.HasUpDownBars();
			// Span lists are kept and reused across calls. One is created the first time it is
			// needed and set back to null once the layout drops the feature, which turns off
			// HasHiLoLines or HasDropLines for Render.
			if (hasHiLoLines)
			{
				if (this.hiLoLines == null)
				{
					this.hiLoLines = new Span.SpanList();
				}
			}
			else
			{
				this.hiLoLines = null;
			}
			if (hasDropLines)
			{
				if (this.dropLines == null)
				{
					this.dropLines = new Span.SpanList();
				}
			}
			else
			{
				this.dropLines = null;
			}
			if (hasHiLoLines || hasDropLines)
			{
				AxisLayout categoryAxis = context.GetAxisByType(AxisType.Category);
				AxisLayout valueAxis = context.GetAxisByType(AxisType.Value);
				Position2.PositionList points = layout.GetHighLowValues();
				// Both span lists are cleared and sized to the same count, and the loop reads that
				// many entries from the high-low values.
				int count = categoryAxis.GetScaledValue(points.GetCount());
				if (hasHiLoLines)
				{
					this.hiLoLines.ClearAndSetCapacity(count);
				}
				if (hasDropLines)
				{
					this.dropLines.ClearAndSetCapacity(count);
				}
				int baseline = categoryAxis.GridlineIndex();
				// int.MinValue sentinels make the first closed point always differ from the
				// previous one, so it always adds its spans.
				int lastX = -2147483648;
				int lastHiLoTop = -2147483648;
				int lastHiLoBottom = -2147483648;
				int lastDropTop = -2147483648;
				int lastDropBottom = -2147483648;
				for (int i = 0; i < count; i++)
				{
					Position2 point = points.GetAt(i);
					// Points that are not closed are skipped and do not update the last values, so
					// duplicate checks compare against the last closed point.
					if (point.IsClosed())
					{
						double category = point.GetPrice();
						double limit = point.GetLimit();
						double margin = point.GetMargin();
						int x = categoryAxis.ValueToPosition(category);
						int top = valueAxis.ValueToPosition(margin);
						int bottom = valueAxis.ValueToPosition(limit);
						// The swap keeps top as the smaller pixel value; for example, top 120 and
						// bottom 40 become top 40 and bottom 120.
						if (top > bottom)
						{
							int swap = top;
							top = bottom;
							bottom = swap;
						}
						if (hasHiLoLines)
						{
							// A span identical to the one before it at the same x is not added
							// again. For example, two closed points both mapping to x 50, top 40
							// and bottom 120 add only one span.
							if (lastX != x || lastHiLoTop != top || lastHiLoBottom != bottom)
							{
								this.hiLoLines.Add(x, top, x, bottom);
							}
							lastHiLoTop = top;
							lastHiLoBottom = bottom;
						}
						if (hasDropLines)
						{
							// The drop-line span is widened to reach the baseline. With top 40,
							// bottom 120 and baseline 200, bottom becomes 200. The hi-lo span was
							// already added above with the unwidened values, so this must stay
							// after it.
							if (baseline < top)
							{
								top = baseline;
							}
							if (baseline > bottom)
							{
								bottom = baseline;
							}
							if (lastX != x || lastDropTop != top || lastDropBottom != bottom)
							{
								this.dropLines.Add(x, top, x, bottom);
							}
							lastDropTop = top;
							lastDropBottom = bottom;
						}
						lastX = x;
					}
				}
			}
			if (!hasUpDownBars)
			{
				this.upBars = null;
				this.downBars = null;
			}
			else
			{
				// Both lists are always created together, so checking one is enough.
				if (this.upBars == null)
				{
					this.upBars = new BarRectangleList(this);
					this.downBars = new BarRectangleList(this);
				}
				AxisLayout categoryAxis = context.GetAxisByType(AxisType.Category);
				AxisLayout valueAxis = context.GetAxisByType(AxisType.Value);
				Position2.PositionList bars = layout.GetUpDownValues();
				int barCount = categoryAxis.GetScaledValue(bars.GetCount());
				this.upBars.Reset(barCount);
				this.downBars.Reset(barCount);
				// The gap width is a percentage added to one. A GapWidth of 150 gives 2.5, so a
				// value of 100 from GetTickCount yields a width of 40, and left sits 20 pixels
				// before the category's position.
				double gapFactor = this.GetSeries().GapWidth * 0.01 + 1.0;
				for (int j = 0; j < barCount; j++)
				{
					Position2 bar = bars.GetAt(j);
					if (bar.IsClosed())
					{
						double category = bar.GetPrice();
						double start = bar.GetMargin();
						double end = bar.GetLimit();
						int width = (int)(categoryAxis.GetTickCount(category) / gapFactor);
						int left = categoryAxis.ValueToPosition(category) - width / 2;
						int startY = valueAxis.ValueToPosition(start);
						int endY = valueAxis.ValueToPosition(end);
						// Top is the smaller of the two pixel positions and height is their
						// absolute difference. A bar whose start is greater than its end goes to
						// downBars; equal values go to upBars.
						int top = Math.Min(startY, endY);
						int height = ArrayUtil.SafeAbs(endY - startY);
						if (start > end)
						{
							this.downBars.Add(left, top, width, height);
						}
						else
						{
							this.upBars.Add(left, top, width, height);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless the edit stage is FormatKind.Currency. Otherwise it picks what to
		/// draw from the redraw stage that RendererCollection.Render stored on the context.
		/// </summary>
		internal override void Render(ChartUpdateContext context)
		{
			ErrorCode2 stage = context.GetPlotRedrawStage();
			FormatKind editStage = context.GetEditStage();
			if (editStage == FormatKind.Currency)
			{
				RenderContext renderer = context.GetRenderer();
				bool hasItems = this.renderState.HasRenderers();
				switch (stage)
				{
				// In the Ok stage only the Sunday pass of the render-state group runs, and only
				// when the group has renderers.
				case ErrorCode2.Ok:
					if (hasItems)
					{
						this.renderState.ProcessAll(context, Weekday2.Sunday);
					}
					break;
				case ErrorCode2.Warning:
				case ErrorCode2.Failure:
				{
					// A series is drawn in whichever of Warning or Failure GetSeriesStage gives
					// for it. Drop lines, hi-lo lines and up/down bars are drawn only in Warning,
					// between the Wednesday and Thursday passes, so the series' second pass is
					// drawn over them.
					bool isFirstStage = stage == ErrorCode2.Warning;
					bool drawSeries = hasItems && this.GetSeriesStage() == stage;
					bool drawDropLines = isFirstStage && this.HasDropLines();
					bool drawHiLoLines = isFirstStage && this.HasHiLoLines();
					bool drawUpDownBars = isFirstStage && this.HasUpDownBars();
					// A single inline-edit span wraps everything drawn in this stage. It is opened
					// only when labels are allowed and something will be drawn, so BubbleRenderer
					// never opens one.
					bool inlineEdit = this.AllowsLabels() && (drawSeries || drawDropLines || drawHiLoLines || drawUpDownBars);
					if (inlineEdit)
					{
						context.BeginInlineEdit(0, 0);
					}
					if (drawSeries)
					{
						// When borders are allowed, renderer state is pushed and popped around
						// each series pass; LineSeriesRenderer turns this off.
						bool borders = this.AllowsBorders();
						if (borders)
						{
							renderer.PushState();
						}
						this.renderState.ProcessAll(context, Weekday2.Wednesday);
						if (borders)
						{
							renderer.PopState();
						}
					}
					if (drawDropLines)
					{
						LineStyle2 dropStyle = context.GetChartLineStyle(this.GetSeries().DropLines.Format);
						this.dropLines.DrawAll(renderer, dropStyle);
					}
					if (drawHiLoLines)
					{
						LineStyle2 hiLoStyle = context.GetChartLineStyle(this.GetSeries().HiLoLines.Format);
						this.hiLoLines.DrawAll(renderer, hiLoStyle);
					}
					if (drawUpDownBars)
					{
						this.upBars.Draw(context, this.GetSeries().UpBars.Format);
						this.downBars.Draw(context, this.GetSeries().DownBars.Format);
					}
					if (drawSeries)
					{
						bool borders = this.AllowsBorders();
						if (borders)
						{
							renderer.PushState();
						}
						this.renderState.ProcessAll(context, Weekday2.Thursday);
						if (borders)
						{
							renderer.PopState();
						}
					}
					if (inlineEdit)
					{
						context.EndInlineEdit();
					}
					break;
				}
				case ErrorCode2.Timeout:
				case ErrorCode2.Denied:
				{
					// Error bars are drawn in the stage that follows the series' own stage: Denied
					// for series drawn in Failure, Timeout for series drawn in Warning. The plus
					// and minus passes each use their own inline-edit offset, based on the grip
					// size.
					bool drawOffset = hasItems && ((stage == ErrorCode2.Denied) ? (this.GetSeriesStage() == ErrorCode2.Failure) : (this.GetSeriesStage() == ErrorCode2.Warning));
					bool drawFirst = drawOffset && this.renderState.HasPlusErrorBars();
					bool drawSecond = drawOffset && this.renderState.HasMinusErrorBars();
					if (drawFirst)
					{
						context.BeginInlineEdit(0, context.GetGripSize());
						this.renderState.ProcessAll(context, Weekday2.Monday);
						context.EndInlineEdit();
					}
					if (drawSecond)
					{
						context.BeginInlineEdit(context.GetGripSize(), 0);
						this.renderState.ProcessAll(context, Weekday2.Tuesday);
						context.EndInlineEdit();
					}
					break;
				}
				// Trend lines run the Friday pass inside a pushed state and an inline-edit span,
				// then the Saturday pass outside both.
				case ErrorCode2.Unknown:
					if (hasItems && this.renderState.HasTrendLines())
					{
						renderer.PushState();
						context.BeginInlineEdit(0, 0);
						this.renderState.ProcessAll(context, Weekday2.Friday);
						context.EndInlineEdit();
						renderer.PopState();
						this.renderState.ProcessAll(context, Weekday2.Saturday);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Maps the series family to the stage in which its series is drawn. Area, Bar, Column, Pie
		/// and any unlisted family map to Failure, and Line and Scatter map to Warning. Radar maps
		/// to Failure when filled and to Warning otherwise.
		/// </summary>
		private ErrorCode2 GetSeriesStage()
		{
			ErrorCode2 result;
			switch (this.seriesKind)
			{
			case ChartFamily.Area:
			case ChartFamily.Bar:
			case ChartFamily.Column:
			case ChartFamily.Pie:
				result = ErrorCode2.Failure;
				break;
			case ChartFamily.Line:
			case ChartFamily.Scatter:
				result = ErrorCode2.Warning;
				break;
			case ChartFamily.Radar:
				if (this.GetSeries().IsFilled())
				{
					result = ErrorCode2.Failure;
				}
				else
				{
					result = ErrorCode2.Warning;
				}
				break;
			default:
				result = ErrorCode2.Failure;
				break;
			}
			return result;
		}

		internal class AreaSeriesRenderer : CategorySeriesRenderer
		{
			internal AreaSeriesRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.CartesianRenderer.AreaRenderer(this.renderState);
			}
		}

		internal class LineSeriesRenderer : CategorySeriesRenderer
		{
			internal LineSeriesRenderer(RendererCollection owner) : base(owner)
			{
			}

			/// <summary>
			/// Returning false makes Render skip the state push and pop around both series passes.
			/// </summary>
			internal override bool AllowsBorders()
			{
				return false;
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.CartesianRenderer.BarRenderer(this.renderState);
			}
		}

		internal class PieOfPieRenderer : CategorySeriesRenderer
		{
			internal PieOfPieRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.CartesianRenderer.DataLabelsRenderer(this.renderState);
			}

			/// <summary>
			/// Overrides Render so that only the message is drawn; the inherited UpdateGeometry
			/// still runs on this renderer.
			/// </summary>
			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, this.GetSeries().IsBarOfPie() ? "Bar of Pie Chart Rendering Not Supported" : "Pie of Pie Chart Rendering Not Supported");
			}
		}

		internal class DoughnutRenderer : CategorySeriesRenderer
		{
			internal DoughnutRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.CartesianRenderer.DataLabelsOnlyRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "Doughnut Chart Rendering Not Supported");
			}
		}

		internal class GenericCategoryRenderer : CategorySeriesRenderer
		{
			internal GenericCategoryRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.CartesianRenderer.BubbleRenderer(this.renderState);
			}
		}

		internal class BubbleRenderer : CategorySeriesRenderer
		{
			internal BubbleRenderer(RendererCollection owner) : base(owner)
			{
			}

			/// <summary>
			/// Returning false means Render never opens an inline-edit span in the Warning or
			/// Failure stages for this renderer.
			/// </summary>
			internal override bool AllowsLabels()
			{
				return false;
			}

			internal override bool ForcesAxisOffset()
			{
				return true;
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.CartesianRenderer.PieRenderer(this.renderState);
			}
		}

		internal class StackedSeriesRenderer : CategorySeriesRenderer
		{
			internal StackedSeriesRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override bool ForcesAxisOffset()
			{
				return true;
			}

			/// <summary>
			/// The painter type depends on whether the series is filled.
			/// </summary>
			internal override SeriesRenderer CreatePainter()
			{
				SeriesRenderer result;
				if (this.GetSeries().IsFilled())
				{
					result = new SeriesRenderer.CartesianRenderer.LabelPlacingRenderer.LineRenderer(this.renderState);
				}
				else
				{
					result = new SeriesRenderer.CartesianRenderer.LabelPlacingRenderer.LineMarkerRenderer(this.renderState);
				}
				return result;
			}
		}
	}

	/// <summary>
	/// Base for the 3D renderers. Its UpdateGeometry and Render are empty, so no line or bar
	/// geometry is ever built and the Has... checks stay false; each subclass overrides Render only
	/// to draw its message.
	/// </summary>
	internal abstract class Chart3DRenderer : SeriesRenderer2
	{
		internal Chart3DRenderer(RendererCollection owner) : base(owner)
		{
		}

		internal override void UpdateGeometry(ChartUpdateContext context)
		{
		}

		internal override void Render(ChartUpdateContext context)
		{
		}

		internal class Area3DRenderer : Chart3DRenderer
		{
			internal Area3DRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.NonCartesianRenderer.PlainRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "3D Area Chart Rendering Not Supported");
			}
		}

		internal class Bar3DRenderer : Chart3DRenderer
		{
			internal Bar3DRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.NonCartesianRenderer.HiddenRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "3D Bar Chart Rendering Not Supported");
			}
		}

		internal class Column3DRenderer : Chart3DRenderer
		{
			internal Column3DRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.NonCartesianRenderer.ShadowRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "3D Column Chart Rendering Not Supported");
			}
		}

		internal class Line3DRenderer : Chart3DRenderer
		{
			internal Line3DRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.NonCartesianRenderer.ContourRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "3D Line Chart Rendering Not Supported");
			}
		}

		internal class Pie3DRenderer : Chart3DRenderer
		{
			internal Pie3DRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.NonCartesianRenderer.SurfaceRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "3D Pie Chart Rendering Not Supported");
			}
		}

		internal class Surface3DRenderer : Chart3DRenderer
		{
			internal Surface3DRenderer(RendererCollection owner) : base(owner)
			{
			}

			internal override SeriesRenderer CreatePainter()
			{
				return new SeriesRenderer.NonCartesianRenderer.WireframeRenderer(this.renderState);
			}

			internal override void Render(ChartUpdateContext context)
			{
				this.RenderNotSupported(context, "3D Surface Chart Rendering Not Supported");
			}
		}
	}

	/// <summary>
	/// Holds up or down bar rectangles in pixel coordinates until Render draws them with the
	/// series' bar format.
	/// </summary>
	internal class BarRectangleList
	{
		internal int Count()
		{
			return this.rectangles.Count;
		}

		internal void Clear()
		{
			this.rectangles.Clear();
		}

		internal void Reset(int capacity)
		{
			this.Clear();
			// Capacity is set after Clear, while Count is zero; a negative capacity makes List<T>
			// throw ArgumentOutOfRangeException.
			this.rectangles.Capacity = capacity;
		}

		internal void Draw(ChartUpdateContext context, IChartFormat format)
		{
			IFillFormat fill = format.Fill;
			ILineFormat line = format.Line;
			RenderContext renderer = context.GetRenderer();
			int count = this.rectangles.Count;
			for (int i = 0; i < count; i++)
			{
				IntRectangle rectangle = this.rectangles[i];
				// A fill is created for each rectangle because CreateDefaultFill takes the
				// rectangle; a line style is also rebuilt on each iteration from the same line
				// format.
				BorderStyle2 fillStyle = context.CreateDefaultFill(fill, rectangle);
				LineStyle2 lineStyle = context.CreateLineStyle(line);
				renderer.OutlineRectangle(fillStyle, lineStyle, rectangle);
			}
		}

		internal void Add(int x, int y, int width, int height)
		{
			this.rectangles.Add(new IntRectangle(x, y, width, height));
		}

		internal BarRectangleList(SeriesRenderer2 owner)
		{
			this.owner = owner;
			this.rectangles = new List<IntRectangle>();
		}

		private readonly SeriesRenderer2 owner;
		private readonly List<IntRectangle> rectangles;
	}

	/// <summary>
	/// Owns the renderers for one ChartBuilder and runs the load, reset, geometry and render steps
	/// over all of them in list order.
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	internal class RendererCollection
	{
		internal RendererCollection(ChartBuilder builder)
		{
			this.builder = builder;
			this.renderers = new List<SeriesRenderer2>();
		}

		internal SeriesRenderer2 GetRenderer(int index)
		{
			return this.renderers[index];
		}

		internal IChart GetChartObject()
		{
			return this.builder.GetChartObject();
		}

		internal int GetCount()
		{
			return this.renderers.Count;
		}

		internal ChartBuilder GetChartModel()
		{
			return this.builder;
		}

		/// <summary>
		/// Returns on the first renderer that forces an axis offset; an empty collection gives
		/// false.
		/// </summary>
		internal bool AnyForcesAxisOffset()
		{
			int count = this.renderers.Count;
			for (int i = 0; i < count; i++)
			{
				if (this.renderers[i].ForcesAxisOffset())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clears and rebuilds the whole list, one renderer per group in group order; each group is
		/// cast to ChartContext, so a group of any other type throws InvalidCastException.
		/// </summary>
		internal void LoadFromGroups(IChartGroups groups)
		{
			this.renderers.Clear();
			int count = groups.Count;
			for (int i = 0; i < count; i++)
			{
				ChartContext group = (ChartContext)groups[i];
				ChartFamily seriesKind = group.GetSeriesKind();
				ChartKind chartKind = group.GetChartTypeKind();
				SeriesRenderer2 renderer;
				switch (chartKind)
				{
				case ChartKind.Area:
					renderer = new SeriesRenderer2.CategorySeriesRenderer.AreaSeriesRenderer(this);
					break;
				case ChartKind.Area3D:
					renderer = new SeriesRenderer2.Chart3DRenderer.Area3DRenderer(this);
					break;
				case ChartKind.Bar:
				// Bar and Column share LineSeriesRenderer; Line, Scatter and any unlisted kind get
				// GenericCategoryRenderer.
				case ChartKind.Column:
					renderer = new SeriesRenderer2.CategorySeriesRenderer.LineSeriesRenderer(this);
					break;
				case ChartKind.Bar3D:
					renderer = new SeriesRenderer2.Chart3DRenderer.Bar3DRenderer(this);
					break;
				case ChartKind.Column3D:
					renderer = new SeriesRenderer2.Chart3DRenderer.Column3DRenderer(this);
					break;
				case ChartKind.Doughnut:
					renderer = new SeriesRenderer2.CategorySeriesRenderer.DoughnutRenderer(this);
					break;
				case ChartKind.Line:
				case ChartKind.Scatter:
					renderer = new SeriesRenderer2.CategorySeriesRenderer.GenericCategoryRenderer(this);
					break;
				case ChartKind.Line3D:
					renderer = new SeriesRenderer2.Chart3DRenderer.Line3DRenderer(this);
					break;
				case ChartKind.Pie:
					// Pie groups get PieOfPieRenderer when they have pie settings, and
					// BubbleRenderer otherwise.
					if (group.HasPieSettings())
					{
						renderer = new SeriesRenderer2.CategorySeriesRenderer.PieOfPieRenderer(this);
					}
					else
					{
						renderer = new SeriesRenderer2.CategorySeriesRenderer.BubbleRenderer(this);
					}
					break;
				case ChartKind.Pie3D:
					renderer = new SeriesRenderer2.Chart3DRenderer.Pie3DRenderer(this);
					break;
				case ChartKind.Radar:
					renderer = new SeriesRenderer2.CategorySeriesRenderer.StackedSeriesRenderer(this);
					break;
				case ChartKind.Surface:
					renderer = new SeriesRenderer2.Chart3DRenderer.Surface3DRenderer(this);
					break;
				default:
					renderer = new SeriesRenderer2.CategorySeriesRenderer.GenericCategoryRenderer(this);
					break;
				}
				// The series kind passed here is what GetSeriesStage later switches on.
				renderer.Initialize(group, seriesKind, chartKind);
				this.renderers.Add(renderer);
			}
		}

		internal void ResetRenderState()
		{
			int count = this.renderers.Count;
			for (int i = 0; i < count; i++)
			{
				// Calls Build on each renderer's render-state group, in list order.
				this.renderers[i].GetRenderState().Build();
			}
		}

		internal void UpdateGeometry(ChartUpdateContext context)
		{
			int count = this.renderers.Count;
			for (int i = 0; i < count; i++)
			{
				// Each category renderer loads its own axis group here, so the axes left loaded on
				// the context belong to the last renderer.
				this.renderers[i].UpdateGeometry(context);
			}
		}

		internal void Render(ChartUpdateContext context, ErrorCode2 stage)
		{
			// The stage is stored on the context before the loop, because each renderer reads it
			// through GetPlotRedrawStage; drawing every stage takes one call per stage.
			context.SetPlotRedrawStage(stage);
			int count = this.renderers.Count;
			for (int i = 0; i < count; i++)
			{
				this.renderers[i].Render(context);
			}
		}

		private readonly ChartBuilder builder;
		private readonly List<SeriesRenderer2> renderers;
	}
}
