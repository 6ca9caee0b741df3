/*
 * Lays out and draws one chart inside a rectangular frame. The chart model comes from the host,
 * and a shared ChartUpdateContext carries the renderer, the pending-work flags and the hit-test
 * state between calls. Refresh and Render attach a renderer to that context, run UpdateLayout or
 * DrawChart, then reset edit state. UpdateLayout works through the pending flags in a fixed order:
 * it creates the builder, syncs the title and legend objects, then places the title, legend and
 * plot area inside the frame and stores their positions back as fractions of its size. DrawChart
 * reruns that layout and then either paints or, when no renderer is active, only hit-tests.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing.Charts;
using SpreadsheetGear.Shapes;

internal class ChartLayoutController : UIElement.ElementBase.ChartElementBase, IEnumSource
{
	/// <summary>
	/// Source of the chart model; every chart, area, title, legend and plot-area getter goes
	/// through it.
	/// </summary>
	private readonly IChartHost host;

	/// <summary>
	/// Created once with this controller and shared by every layout, draw and selection call; its
	/// format state holds the pending-work flags.
	/// </summary>
	private readonly ChartUpdateContext context;

	/// <summary>
	/// Assigned only in UpdateLayout's Rebuild step, which picks the axes or group variant; the
	/// later layout and draw steps use it from then on.
	/// </summary>
	private ChartBuilder builder;

	/// <summary>
	/// Present only while the chart has a legend; SyncLegend creates and drops it.
	/// </summary>
	private ChartSeries legendLayout;

	/// <summary>
	/// Present only while the chart has a title; SyncTitle creates and drops it.
	/// </summary>
	private ChartLayoutController.TitleLayout titleLayout;

	/// <summary>
	/// Holds the controller's pixel bounds; every limit and size getter reads from it, and
	/// SetBounds assigns new bounds to it.
	/// </summary>
	private TabBarElement frame;

	/// <summary>
	/// When false, ValidateSelection does nothing.
	/// </summary>
	private bool enabled;

	internal ChartLayoutController(IChartHost chartHost)
	{
		host = chartHost;
		context = new ChartUpdateContext(this);
		frame = new TabBarElement();
		enabled = true;
	}

	/// <summary>
	/// Returns the frame's bottom; ClampBounds and ClampPlotBounds use it as the largest allowed
	/// bottom edge.
	/// </summary>
	internal int RightLimit()
	{
		return frame.Bottom();
	}

	internal IChart GetChart()
	{
		return GetHost().Chart();
	}

	internal IChartArea GetChartArea()
	{
		return GetChart().ChartArea;
	}

	internal ChartAdapter.ChartArea2 GetChartAreaView()
	{
		return (ChartAdapter.ChartArea2)GetChartArea();
	}

	internal ChartAdapter GetChartView()
	{
		return (ChartAdapter)GetChart();
	}

	internal IChartHost GetHost()
	{
		return host;
	}

	internal IChartTitle GetChartTitle()
	{
		return GetChart().ChartTitle;
	}

	internal ChartAdapter.ChartTitleAdapter GetChartTitleView()
	{
		return (ChartAdapter.ChartTitleAdapter)GetChartTitle();
	}

	internal bool IsEnabled()
	{
		return enabled;
	}

	internal void SetEnabled(bool value)
	{
		enabled = value;
	}

	internal bool HasLegendLayout()
	{
		return GetLegendLayout() != null;
	}

	internal bool HasTitleLayout()
	{
		return GetTitleLayout() != null;
	}

	/// <summary>
	/// Frame height, used as the vertical size for layout and for the fraction conversion in
	/// CreateRect and SaveLayout.
	/// </summary>
	internal int BottomLimit()
	{
		return frame.Height();
	}

	internal ChartUpdateFlags GetUpdateState()
	{
		return context.GetFormatState();
	}

	/// <summary>
	/// Smallest left edge allowed by the clamping methods.
	/// </summary>
	internal int LeftLimit()
	{
		return frame.GetMargin();
	}

	internal ILegend GetLegend()
	{
		return GetChart().Legend;
	}

	internal ChartLegend GetLegendView()
	{
		return (ChartLegend)GetLegend();
	}

	internal ChartSeries GetLegendLayout()
	{
		return legendLayout;
	}

	internal ChartUpdateContext GetContext()
	{
		return context;
	}

	internal IPlotArea GetPlotArea()
	{
		return GetChart().PlotArea;
	}

	internal ChartAdapter.ChartDebugView GetPlotAreaView()
	{
		return (ChartAdapter.ChartDebugView)GetPlotArea();
	}

	internal ChartBuilder GetBuilder()
	{
		return builder;
	}

	internal IntRectangle GetBounds()
	{
		return frame.GetBounds();
	}

	/// <summary>
	/// Largest right edge allowed by the clamping methods.
	/// </summary>
	internal int RightEdge()
	{
		return frame.Right();
	}

	internal ChartUpdateDescriptor GetUpdateDescriptor()
	{
		return context.GetHitTracker();
	}

	/// <summary>
	/// Frame bounds inflated by -4 in each direction; used for the chart area's selection handles.
	/// </summary>
	internal IntRectangle GetBoundsInset()
	{
		IntRectangle result = GetBounds();
		result.Inflate(-4, -4);
		return result;
	}

	internal ChartLayoutController.TitleLayout GetTitleLayout()
	{
		return titleLayout;
	}

	/// <summary>
	/// Smallest top edge allowed by the clamping methods.
	/// </summary>
	internal int TopLimit()
	{
		return frame.GetExtent();
	}

	internal override ElementKind GetElementKind()
	{
		return ElementKind.Chart;
	}

	/// <summary>
	/// Frame width, the horizontal counterpart of BottomLimit.
	/// </summary>
	internal int PlotWidth()
	{
		return frame.Width();
	}

	/// <summary>
	/// Reads the element's bounds, moves them into the frame and writes them back.
	/// </summary>
	internal void ApplyLayout(LayoutElement element)
	{
		IntRectangle result = element.GetBounds();
		ClampBounds(ref result);
		element.AssignBounds(result);
	}

	/// <summary>
	/// Only moves the rectangle and never resizes it. The edges are read before any change, so the
	/// left test uses the original left even after a right-edge shift. Example: with RightEdge 100,
	/// X 80 and width 40, the right edge is 120, so X becomes 60.
	/// </summary>
	internal void ClampBounds(ref IntRectangle rect)
	{
		int left = rect.GetLeft();
		int top = rect.GetTop();
		int right = rect.GetRight();
		int bottom = rect.GetBottom();
		if (right > RightEdge())
		{
			rect.SetX(rect.GetX() - (right - RightEdge()));
		}
		if (left < LeftLimit())
		{
			rect.SetX(LeftLimit());
		}
		if (bottom > RightLimit())
		{
			rect.SetY(rect.GetY() - (bottom - RightLimit()));
		}
		if (top < TopLimit())
		{
			rect.SetY(TopLimit());
		}
	}

	/// <summary>
	/// Works like ClampBounds, but a rectangle larger than the frame along an axis is resized to
	/// the frame size and set to 0 on that axis instead of being shifted. Edges are truncated to
	/// int before comparison. An oversized height returns early and skips the vertical shift tests.
	/// Example: PlotWidth 400 and width 450 give X 0 and width 400.
	/// </summary>
	internal void ClampPlotBounds(ref FloatRectangle rect)
	{
		int left = (int)rect.GetLeft();
		int top = (int)rect.GetTop();
		int right = (int)rect.GetRight();
		int bottom = (int)rect.GetBottom();
		int width = (int)rect.GetWidth();
		int height = (int)rect.GetHeight();
		if (width > PlotWidth())
		{
			rect.SetX(0f);
			rect.SetWidth(PlotWidth());
		}
		else
		{
			if (right > RightEdge())
			{
				rect.SetX(rect.GetX() - (right - RightEdge()));
			}
			if (left < LeftLimit())
			{
				rect.SetX(LeftLimit());
			}
		}
		if (height > BottomLimit())
		{
			rect.SetY(0f);
			rect.SetHeight(BottomLimit());
			return;
		}
		if (bottom > RightLimit())
		{
			rect.SetY(rect.GetY() - (bottom - RightLimit()));
		}
		if (top < TopLimit())
		{
			rect.SetY(TopLimit());
		}
	}

	/// <summary>
	/// Layout-only pass: the renderer is attached so UpdateLayout can measure, then edit state is
	/// reset.
	/// </summary>
	internal void Refresh(RenderContext renderContext)
	{
		this.context.AttachRenderer(renderContext);
		this.UpdateLayout(this.context);
		this.context.ResetEditState();
	}

	internal void OnChanged()
	{
	}

	internal bool Contains(int x, int y)
	{
		return frame.Contains(x, y);
	}

	/// <summary>
	/// Full draw pass; DrawChart reruns the layout before painting.
	/// </summary>
	internal override void Render(RenderContext renderContext)
	{
		this.context.AttachRenderer(renderContext);
		this.DrawChart(this.context);
		this.context.ResetEditState();
	}

	/// <summary>
	/// Keeps the hit tracker's target in step with the host's selection. When the host reports a
	/// selection of a different kind, that kind is reselected in Semi mode at point 0,0; with no
	/// selection, SavePrevious is called on the tracker.
	/// </summary>
	internal void ValidateSelection(RenderContext renderContext)
	{
		ChartUpdateDescriptor descriptor = this.GetUpdateDescriptor();
		if (this.IsEnabled())
		{
			ChartAdapter.SelectionState selection = this.GetHost().ChartInfo();
			if (selection != null)
			{
				if (selection.GetElementKind() != descriptor.GetTargetKind())
				{
					this.Select(RecalcMode.Semi, selection.GetElementKind(), 0, 0);
				}
			}
			else
			{
				descriptor.SavePrevious();
			}
		}
	}

	/// <summary>
	/// Starts an interaction on the shared context, runs DrawChart, and returns what ClearEditFlags
	/// reports.
	/// </summary>
	internal bool Select(RecalcMode mode, ChartElementKind kind, int x, int y)
	{
		this.context.BeginInteraction(mode, kind, x, y);
		this.DrawChart(this.context);
		return this.context.ClearEditFlags();
	}

	/// <summary>
	/// Equal bounds are ignored so no work is queued. Otherwise Data, Layout, Title and Legend are
	/// flagged so the next UpdateLayout remeasures those parts for the new size.
	/// </summary>
	internal void SetBounds(IntRectangle rect)
	{
		if (!this.GetBounds().Equals(rect))
		{
			this.frame.AssignBounds(rect);
			this.GetUpdateState().SetFlags(BorderFlag.Data | BorderFlag.Layout | BorderFlag.Title | BorderFlag.Legend);
		}
	}

	/// <summary>
	/// Places the frame at the origin with the given size.
	/// </summary>
	internal void SetSize(int width, int height)
	{
		this.SetBounds(new IntRectangle(0, 0, width, height));
	}

	/// <summary>
	/// Each step clears its own flag once done. Rebuild, legend, title and data steps set Layout,
	/// and because the Layout step comes after them it runs in the same call. Background
	/// calculation is suspended for the whole pass and its previous mode is restored at the end.
	/// ResetForLoad and ClearLoadState bracket the same span.
	/// </summary>
	private void UpdateLayout(ChartUpdateContext updateContext)
	{
		RenderContext renderContext = updateContext.GetRenderer();
		ViewMetrics metrics = updateContext.GetRenderOptions();
		Calculation calculation = metrics.Context().SuspendBackgroundMode();
		ChartUpdateFlags flags = updateContext.GetFormatState();
		ChartAdapter chartView = this.GetChartView();
		chartView.ResetForLoad();
		// The builder type depends on whether the chart layout has axes; RequestRefresh and the
		// Layout flag make the new builder get sized further down.
		if (flags.NeedsRebuild())
		{
			if (chartView.GetLayout().HasAxes())
			{
				this.builder = new ChartBuilder.AxesChartBuilder(this);
			}
			else
			{
				this.builder = new ChartBuilder.GroupChartBuilder(this);
			}
			this.builder.RequestRefresh();
			flags.SetFlags(BorderFlag.Layout);
			flags.ClearFlags(BorderFlag.Rebuild);
		}
		if (flags.NeedsAxes())
		{
			this.builder.GetRedrawer().SetAxes(chartView.Axes);
			flags.ClearFlags(BorderFlag.Axes);
		}
		if (flags.NeedsGroups())
		{
			this.builder.GetElementFormat().LoadFromGroups(chartView.ChartGroups);
			flags.ClearFlags(BorderFlag.Groups);
		}
		if (flags.NeedsPlotFormat())
		{
			this.builder.GetElementFormat().ResetRenderState();
			flags.ClearFlags(BorderFlag.PlotFormat);
		}
		// Creates or drops the legend object to match the chart, then passes it the chart's
		// current legend.
		if (flags.NeedsLegendMove())
		{
			this.SyncLegend(updateContext);
			if (this.HasLegendLayout())
			{
				this.GetLegendLayout().OnLegendChanged(this.GetChart().Legend);
			}
			flags.ClearFlags(BorderFlag.LegendMove);
		}
		if (flags.NeedsLegend())
		{
			this.SyncLegend(updateContext);
			if (this.HasLegendLayout())
			{
				this.GetLegendLayout().ApplyLayoutMode(updateContext, Orientation2.Portrait);
			}
			flags.SetFlags(BorderFlag.Layout);
			flags.ClearFlags(BorderFlag.Legend);
		}
		// Runs with false between the legend and title steps; the pass ends with DetachFrom using
		// the same false argument.
		this.CompleteFrom(renderContext, false);
		if (flags.NeedsTitle())
		{
			this.SyncTitle();
			if (this.HasTitleLayout())
			{
				this.GetTitleLayout().ApplyTitleFormat(updateContext);
			}
			flags.SetFlags(BorderFlag.Layout);
			flags.ClearFlags(BorderFlag.Title);
		}
		if (flags.NeedsData())
		{
			this.builder.GetRedrawer().LayoutElements(updateContext, ChartType2.Other);
			flags.SetFlags(BorderFlag.Layout);
			flags.ClearFlags(BorderFlag.Data);
		}
		// Sets the chart area size in points, then starts the plot rectangle as the frame inset by
		// the layout gap on every side, and lets the title and legend take space from it. The
		// title is handled first, so its bottom is known when a Corner or Top legend is placed.
		if (flags.NeedsLayout())
		{
			int width = this.PlotWidth();
			int height = this.BottomLimit();
			this.GetChartAreaView().SetSize(metrics.GetColumnPoints(width), metrics.GetRowPoints(height));
			bool titleTakesSpace = false;
			bool legendTakesSpace = false;
			int gap = updateContext.GetLayoutSlot();
			int margin = updateContext.GetBorderWidth();
			int titleTop = updateContext.GetBorderWidth();
			int plotTop = gap;
			int plotLeft = gap;
			int plotRight = width - gap;
			int plotBottom = height - gap;
			int titleBottom = 0;
			// The title is centred horizontally at the border width from the top: width 400 and
			// title width 120 give left 140 and right 260. An automatic title stores that position
			// as fractions; a manual one keeps its stored position but takes its measured size.
			if (this.HasTitleLayout())
			{
				ElementLayout titleData = this.GetChartTitleView().GetTextOptions();
				titleData.LoadLayout();
				titleTakesSpace = titleData.OverlayFlag();
				int titleWidth = this.GetTitleLayout().Width();
				int titleHeight = this.GetTitleLayout().Height();
				int top = titleTop;
				int titleLeft = (width - titleWidth) / 2;
				int titleRight = titleLeft + titleWidth;
				titleBottom = top + titleHeight;
				FloatRectangle titleRect;
				if (titleData.IsAutomatic())
				{
					titleRect = FloatRectangle.FromLTRB(titleLeft, top, titleRight, titleBottom);
					this.SaveLayout(titleData, titleRect);
				}
				else
				{
					titleRect = this.CreateRect(titleData);
					titleRect.SetWidth(titleWidth);
					titleRect.SetHeight(titleHeight);
				}
				this.ClampPlotBounds(ref titleRect);
				this.GetTitleLayout().AssignBoundsFrom(titleRect);
				// When OverlayFlag is set, the plot top moves to the title bottom plus the gap;
				// otherwise the plot keeps its height.
				if (titleTakesSpace)
				{
					plotTop = titleBottom + gap;
				}
			}
			if (this.HasLegendLayout())
			{
				ChartLegend legend = this.GetLegendView();
				ElementLayout legendData = legend.Layout();
				legendData.LoadLayout();
				legendTakesSpace = legendData.OverlayFlag();
				// Auto mode measures the legend before its width and height are read.
				this.GetLegendLayout().ApplyLayoutMode(updateContext, Orientation2.Auto);
				int legendWidth = this.GetLegendLayout().GetWidth();
				int legendHeight = this.GetLegendLayout().GetHeight();
				int legendTop;
				int legendLeft;
				// A legend with no width or no height is placed at 0,0 and leaves the plot
				// rectangle unchanged.
				if (legendWidth > 0 && legendHeight > 0)
				{
					switch (legend.GetPosition())
					{
					// Centred along the bottom margin: height 300, margin 5 and legend height 40
					// give top 255, and a space-taking legend sets the plot bottom to 255 minus
					// the gap.
					case LegendPosition.Bottom:
						legendLeft = (width - legendWidth) / 2;
						legendTop = height - margin - legendHeight;
						if (legendTakesSpace)
						{
							plotBottom = legendTop - gap;
						}
						break;
					// Top-right at the margin and moved below the title when the title takes
					// space; a space-taking legend narrows the plot from the right.
					case LegendPosition.Corner:
						legendLeft = width - margin - legendWidth;
						legendTop = margin;
						if (titleTakesSpace)
						{
							legendTop += titleBottom;
						}
						if (legendTakesSpace)
						{
							plotRight = legendLeft - gap;
						}
						break;
					// legendTop already includes the title bottom when the title takes space, so
					// placing plotTop below the legend also clears the title.
					case LegendPosition.Top:
						legendLeft = (width - legendWidth) / 2;
						legendTop = margin;
						if (titleTakesSpace)
						{
							legendTop += titleBottom;
						}
						if (legendTakesSpace)
						{
							plotTop = legendTop + legendHeight + gap;
						}
						break;
					// Right-aligned at the margin and vertically centred.
					default:
						legendLeft = width - margin - legendWidth;
						legendTop = (height - legendHeight) / 2;
						if (legendTakesSpace)
						{
							plotRight = legendLeft - gap;
						}
						break;
					case LegendPosition.Left:
						legendLeft = margin;
						legendTop = (height - legendHeight) / 2;
						if (legendTakesSpace)
						{
							plotLeft = legendLeft + legendWidth + gap;
						}
						break;
					}
				}
				else
				{
					legendTop = 0;
					legendLeft = 0;
				}
				int legendRight = legendLeft + legendWidth;
				int legendBottom = legendTop + legendHeight;
				// An automatic legend uses the computed position; a manual one uses its stored
				// fractions, and takes the measured size only when IsAutoSize is set. Both cases
				// are saved before clamping, so the stored fractions describe the unclamped
				// rectangle.
				FloatRectangle legendRect;
				if (legendData.IsAutomatic())
				{
					legendRect = FloatRectangle.FromLTRB(legendLeft, legendTop, legendRight, legendBottom);
				}
				else
				{
					legendRect = this.CreateRect(legendData);
					if (legendData.IsAutoSize())
					{
						legendRect.SetWidth(legendWidth);
						legendRect.SetHeight(legendHeight);
					}
				}
				this.SaveLayout(legendData, legendRect);
				this.ClampPlotBounds(ref legendRect);
				this.GetLegendLayout().SetBounds(legendRect);
				this.GetLegendLayout().ApplyLayoutMode(updateContext, Orientation2.Landscape);
			}
			// The rectangle left over after the title and legend becomes the chart bounds. With
			// automatic layout, the padding is reset, the axes are laid out, and the padding is
			// applied to this rectangle. Automatic and inner-target layouts keep the computed
			// rectangle; other layouts use their stored fractions.
			FloatRectangle plotRect = FloatRectangle.FromLTRB(plotLeft, plotTop, plotRight, plotBottom);
			updateContext.SetChartBounds(plotRect);
			ElementLayout plotData = this.GetPlotAreaView().GetLayout();
			plotData.LoadLayout();
			bool automatic = plotData.IsAutomatic();
			bool innerTarget = plotData.IsInnerTarget();
			if (automatic)
			{
				updateContext.ResetChartPadding();
				this.builder.GetRedrawer().LayoutAxes(updateContext, ZoomLevel.Large);
				updateContext.ApplyChartPadding(ref plotRect, true);
			}
			FloatRectangle finalRect;
			if ((automatic || innerTarget))
			{
				finalRect = plotRect;
			}
			else
			{
				finalRect = this.CreateRect(plotData);
			}
			this.SaveLayout(plotData, finalRect);
			this.ClampPlotBounds(ref finalRect);
			this.builder.SetBounds(finalRect);
			flags.ClearFlags(BorderFlag.Layout);
		}
		// Runs on every call, whether or not the Layout step ran.
		this.builder.ApplyLayout(updateContext);
		flags.ClearFlags(BorderFlag.Content);
		chartView.ClearLoadState();
		this.DetachFrom(renderContext, false);
		metrics.Context().SetBackgroundMode(calculation);
	}

	/// <summary>
	/// Turns stored fractions into pixels: left 0.25 and width 0.5 with PlotWidth 400 give X 100
	/// and width 200; top and height scale by BottomLimit.
	/// </summary>
	internal FloatRectangle CreateRect(ElementLayout layout)
	{
		layout.LoadLayout();
		double width = this.PlotWidth();
		double height = this.BottomLimit();
		float x = (float)((double)layout.GetLeft() * width);
		float y = (float)((double)layout.GetTop() * height);
		float rectWidth = (float)((double)layout.GetWidth() * width);
		float rectHeight = (float)((double)layout.GetHeight() * height);
		return new FloatRectangle(x, y, rectWidth, rectHeight);
	}

	/// <summary>
	/// Inverse of CreateRect. Skipped when the frame has zero or negative size, since dividing by
	/// it would store infinite or NaN fractions. The layout's ClampValues runs last.
	/// </summary>
	internal void SaveLayout(ElementLayout layout, FloatRectangle rect)
	{
		double width = this.PlotWidth();
		double height = this.BottomLimit();
		if (width > 0.0 && height > 0.0)
		{
			layout.SetLeft((double)rect.GetLeft() / width);
			layout.SetWidth((double)rect.GetWidth() / width);
			layout.SetTop((double)rect.GetTop() / height);
			layout.SetHeight((double)rect.GetHeight() / height);
			layout.ClampValues();
		}
	}

	/// <summary>
	/// A missing legend object is created and an existing one kept; when the chart has no legend,
	/// the old object is removed through the renderer and dropped.
	/// </summary>
	private void SyncLegend(ChartUpdateContext updateContext)
	{
		if (this.GetChart().HasLegend)
		{
			if (!this.HasLegendLayout())
			{
				this.legendLayout = new ChartSeries(this);
				return;
			}
		}
		else
		{
			if (this.HasLegendLayout())
			{
				this.GetLegendLayout().Remove(updateContext.GetRenderer(), SortOrder2.Custom);
			}
			this.legendLayout = null;
		}
	}

	/// <summary>
	/// Same rule as SyncLegend for the title, except that no removal call is made before it is
	/// dropped.
	/// </summary>
	private void SyncTitle()
	{
		if (this.GetChart().HasTitle)
		{
			if (!this.HasTitleLayout())
			{
				this.titleLayout = new ChartLayoutController.TitleLayout(this);
				return;
			}
		}
		else
		{
			this.titleLayout = null;
		}
	}

	/// <summary>
	/// With an active renderer this is a full paint. Without one, only TryHitTestTarget runs for
	/// the chart itself and the builder's visuals are skipped, while the title and legend are
	/// processed in both cases.
	/// </summary>
	private void DrawChart(ChartUpdateContext updateContext)
	{
		RenderContext renderContext = null;
		IChartFormat chartFormat = null;
		bool fullRender;
		if (fullRender = updateContext.HasActiveRenderer())
		{
			renderContext = updateContext.GetRenderer();
			// Computed before UpdateLayout, which clears the flags it handles; read afterwards,
			// pending work would no longer show and a changed chart would return without painting.
			bool redraw = updateContext.ForceRedraw() || this.GetUpdateState().HasAnyFlag();
			this.UpdateLayout(updateContext);
			if (!redraw)
			{
				return;
			}
			this.Attach(renderContext);
			if (this.HasLegendLayout())
			{
				this.GetLegendLayout().Attach(renderContext);
			}
			this.CompleteFrom(renderContext, true);
			renderContext.Begin();
			// The chart area format supplies the background fill over the whole frame.
			chartFormat = this.GetChartArea().Format;
			BorderStyle2 fill = updateContext.CreateChartFillStyle(chartFormat, this.GetBounds());
			renderContext.FillRectangle(fill, this.GetBounds());
			updateContext.GrowMarkerRect();
		}
		else
		{
			updateContext.TryHitTestTarget(this);
		}
		if (fullRender)
		{
			this.builder.UpdateVisuals(updateContext);
		}
		if (this.HasTitleLayout())
		{
			this.GetTitleLayout().ApplyChartFormat(updateContext);
		}
		if (this.HasLegendLayout())
		{
			this.GetLegendLayout().Draw(updateContext);
		}
		if (fullRender)
		{
			// The border is stroked after the title and legend, as the last drawing step.
			updateContext.ReportRectReset();
			LineStyle2 lineStyle = updateContext.GetChartLineStyle(chartFormat);
			renderContext.StrokeRectangle(lineStyle, this.GetBounds());
			this.DetachFrom(renderContext, true);
		}
	}

	ChartElementKind IEnumSource.GetElementKind()
	{
		return ChartElementKind.ChartArea;
	}

	/// <summary>
	/// Places the selection handles on the inset bounds as an outline.
	/// </summary>
	void IEnumSource.AddHandles(SelectionHandles handles)
	{
		handles.AddHandles(this.GetBoundsInset(), DrawFlags.Outline);
	}

	bool IEnumSource.HitTest(int x, int y)
	{
		return frame.Contains(x, y);
	}

	/// <summary>
	/// Layout element for the chart title; it reads the title model and its format through the
	/// owning controller on each call.
	/// </summary>
	internal class TitleLayout : LayoutElement
	{
		private readonly ChartLayoutController owner;

		internal TitleLayout(ChartLayoutController controller)
		{
			owner = controller;
		}

		internal override ElementKind GetElementKind()
		{
			return ElementKind.ChartTitle;
		}

		/// <summary>
		/// Lays out the title's text frame in Title mode, using the title's orientation,
		/// GetMajorHeightShare as the width limit and GetHalfChartWidth as the height limit.
		/// </summary>
		internal void ApplyTitleFormat(ChartUpdateContext updateContext)
		{
			RenderContext renderContext = updateContext.GetRenderer();
			ChartAdapter.ChartTitleAdapter title = this.GetTitleView();
			int orientation = title.Orientation;
			int widthLimit = updateContext.GetMajorHeightShare();
			int heightLimit = updateContext.GetHalfChartWidth();
			ITextFrame textFrame = title.GetBodyProperties();
			this.ApplyTextFrameLayout(renderContext, textFrame, orientation, widthLimit, heightLimit, TitleFlags.Title);
		}

		protected override IChartFormat GetChartFormat()
		{
			return this.GetTitle().Format;
		}

		protected override ChartElementKind GetKind()
		{
			return ChartElementKind.ChartTitle;
		}

		private IChartTitle GetTitle()
		{
			return owner.GetChartTitle();
		}

		private ChartAdapter.ChartTitleAdapter GetTitleView()
		{
			return owner.GetChartTitleView();
		}
	}
}
