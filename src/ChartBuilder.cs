/*
 * Lays out and draws a chart's plot area. The abstract base computes two rectangles, and its two
 * subclasses choose which one is used for drawing, hit testing and selection handles. ApplyLayout
 * runs only when the context's format state asks for it. It moves back and forth between saving
 * rectangles into the ChartUpdateContext and having the redrawer lay out elements or axes, and the
 * padding those axis passes collect shrinks or grows the rectangles. The results, an outer
 * primaryBounds and an inner secondaryBounds, are read back through GetActiveRect by
 * UpdateVisuals, AddHandles and HitTest. SetBounds and RequestRefresh set flags on the host's
 * update state so that layout runs again.
 */
using SpreadsheetGear.Charts;
using System;

internal abstract class ChartBuilder : IEnumSource
{
	/// <summary>
	/// Works on the inner (secondary) rectangle, so fill, border, handles and hit testing cover
	/// only the area inside the axis padding.
	/// </summary>
	internal class GroupChartBuilder : ChartBuilder
	{
		internal GroupChartBuilder(ChartLayoutController controller)
			: base(controller)
		{
		}

		internal override bool IsPrimary()
		{
			return false;
		}

		internal override IntRectangle GetActiveRect()
		{
			return this.secondaryBounds;
		}
	}

	/// <summary>
	/// Works on the outer (primary) rectangle, which still includes the space gathered as axis
	/// padding.
	/// </summary>
	internal class AxesChartBuilder : ChartBuilder
	{
		internal AxesChartBuilder(ChartLayoutController controller)
			: base(controller)
		{
		}

		internal override bool IsPrimary()
		{
			return true;
		}

		internal override IntRectangle GetActiveRect()
		{
			return this.primaryBounds;
		}
	}

	private readonly ChartLayoutController controller;

	private readonly SeriesRenderer2.RendererCollection renderers;

	private readonly AxisHolder.ElementRedrawer redrawer;

	/// <summary>
	/// Outer plot rectangle, rounded to whole units, from the last ApplyLayout or SetBounds;
	/// secondaryBounds is the inner rectangle after padding is taken off.
	/// </summary>
	private IntRectangle primaryBounds;

	private IntRectangle secondaryBounds;

	internal ChartBuilder(ChartLayoutController controller)
	{
		this.controller = controller;
		this.renderers = new SeriesRenderer2.RendererCollection(this);
		this.redrawer = new AxisHolder.ElementRedrawer(this);
	}

	internal AxisHolder.ElementRedrawer GetRedrawer()
	{
		return this.redrawer;
	}

	internal IChart GetChartObject()
	{
		return this.controller.GetChart();
	}

	internal SeriesRenderer2.RendererCollection GetElementFormat()
	{
		return this.renderers;
	}

	internal ChartAdapter GetSeriesData()
	{
		return this.controller.GetChartView();
	}

	internal ChartLayoutController GetChartHost()
	{
		return this.controller;
	}

	internal IPlotArea GetPlotArea()
	{
		return this.controller.GetPlotArea();
	}

	internal ChartAdapter.ChartDebugView GetLayoutData()
	{
		return this.controller.GetPlotAreaView();
	}

	internal IntRectangle GetPrimaryBounds()
	{
		return this.primaryBounds;
	}

	internal IntRectangle GetSecondaryBounds()
	{
		return this.secondaryBounds;
	}

	internal void ApplyLayout(ChartUpdateContext context)
	{
		ChartUpdateFlags flags = context.GetFormatState();
		// When no format is needed, the previous bounds stay as they were.
		if (!flags.NeedsFormat())
		{
			return;
		}
		ChartAdapter.ChartDebugView view = this.GetLayoutData();
		ElementLayout layout = view.GetLayout();
		ElementLayout innerLayout = view.GetInnerLayout();
		// When true, the stored layout describes the inner area, so the outer rectangle is later
		// grown from it by the padding; when false, the inner area is derived by shrinking the
		// outer one.
		bool flag = layout.IsInnerTarget();
		FloatRectangle outerRect = this.controller.CreateRect(layout);
		FloatRectangle innerRect = outerRect;
		// The first element passes see one undivided rectangle as both start and end.
		context.SaveRects(innerRect, outerRect);
		this.redrawer.LayoutElements(context, ChartType2.Line);
		this.redrawer.LayoutElements(context, ChartType2.Bar);
		this.redrawer.LayoutElements(context, ChartType2.Scatter);
		if (flag)
		{
			innerRect = this.controller.CreateRect(innerLayout);
		}
		else
		{
			// Medium axis pass: padding is cleared, gathered by the axes, then taken off the outer
			// rectangle to give the inner one.
			context.ResetChartPadding();
			this.redrawer.LayoutAxes(context, ZoomLevel.Medium);
			context.ApplyChartPadding(ref innerRect, shrink: true);
		}
		context.SaveRects(innerRect, outerRect);
		this.redrawer.LayoutElements(context, ChartType2.Bar);
		this.redrawer.LayoutElements(context, ChartType2.Area);
		// Padding is cleared again so the Small axis pass measures against the settled inner
		// rectangle; what it gathers sizes the final rectangles below.
		context.ResetChartPadding();
		this.redrawer.LayoutAxes(context, ZoomLevel.Small);
		if (flag)
		{
			// Inner-target layouts grow the outer rectangle out of the inner one, then keep it
			// within the controller's limits.
			outerRect = innerRect;
			context.ApplyChartPadding(ref outerRect, false);
			this.controller.ClampPlotBounds(ref outerRect);
		}
		// The inner rectangle is recomputed from the final outer one so both reflect the same
		// padding.
		innerRect = outerRect;
		context.ApplyChartPadding(ref innerRect, shrink: true);
		if (this.renderers.AnyForcesAxisOffset())
		{
			// A renderer that forces an axis offset gets a square centered in the inner area, for
			// example 200x100 at (10,20): side 100, half 50, x = 10+100-50 = 60, y = 20+50-50 =
			// 20, giving (60,20,100,100); the outer rectangle is then regrown from it.
			float num = innerRect.GetWidth();
			float num2 = innerRect.GetHeight();
			float num3 = Math.Min(num, num2);
			float num4 = num3 / 2f;
			float x = innerRect.GetX() + num / 2f - num4;
			float y = innerRect.GetY() + num2 / 2f - num4;
			innerRect = new FloatRectangle(x, y, num3, num3);
			outerRect = innerRect;
			context.ApplyChartPadding(ref outerRect, false);
		}
		context.SaveRects(innerRect, outerRect);
		this.redrawer.LayoutElements(context, ChartType2.Bar);
		this.redrawer.LayoutElements(context, ChartType2.Column);
		this.redrawer.LayoutElements(context, ChartType2.Pie);
		this.primaryBounds = IntRectangle.Round(outerRect);
		this.secondaryBounds = IntRectangle.Round(innerRect);
		// The rectangle written back is the same kind that was read: the outer one for
		// inner-target layouts, the inner one otherwise.
		if (flag)
		{
			this.controller.SaveLayout(layout, outerRect);
		}
		else
		{
			this.controller.SaveLayout(innerLayout, innerRect);
		}
		this.renderers.UpdateGeometry(context);
		// The plot-area flag is cleared only after every pass and the geometry update have
		// returned.
		flags.ClearFlags(BorderFlag.PlotArea);
	}

	internal void RequestRefresh()
	{
		this.GetChartHost().GetUpdateState().SetFlags(BorderFlag.Axes | BorderFlag.Layout | BorderFlag.PlotArea | BorderFlag.Title);
	}

	internal void UpdateVisuals(ChartUpdateContext context)
	{
		IntRectangle bounds = this.GetActiveRect();
		// An empty or inverted active rectangle draws nothing at all.
		if (bounds.GetWidth() <= 0 || bounds.GetHeight() <= 0)
		{
			return;
		}
		RenderContext renderContext = null;
		IChartFormat chartFormat = null;
		// Background fill and border are drawn only while a renderer is attached; the element and
		// renderer passes run either way.
		bool flag = context.HasActiveRenderer();
		if (flag)
		{
			renderContext = context.GetRenderer();
			chartFormat = this.GetPlotArea().Format;
			BorderStyle2 fill = context.CreateChartFillStyle(chartFormat, bounds);
			renderContext.FillRectangle(fill, bounds);
		}
		// Drawing order: background, middle-anchored elements, border, two renderer stages,
		// top-anchored elements, four more renderer stages, then bottom-anchored elements last.
		this.redrawer.RenderElements(context, TextAnchor.Middle);
		if (flag)
		{
			LineStyle2 line = context.GetChartLineStyle(chartFormat);
			renderContext.StrokeRectangle(line, bounds);
		}
		this.renderers.Render(context, ErrorCode2.Failure);
		this.renderers.Render(context, ErrorCode2.Denied);
		this.redrawer.RenderElements(context, TextAnchor.Top);
		this.renderers.Render(context, ErrorCode2.Timeout);
		this.renderers.Render(context, ErrorCode2.Warning);
		this.renderers.Render(context, ErrorCode2.Ok);
		this.renderers.Render(context, ErrorCode2.Unknown);
		this.redrawer.RenderElements(context, TextAnchor.Bottom);
	}

	internal void SetBounds(FloatRectangle value)
	{
		IntRectangle rect = IntRectangle.Round(value);
		// Only a change in the rounded rectangle flags the plot area, so repeated equal values
		// mark nothing.
		if (!this.primaryBounds.Equals(rect))
		{
			this.primaryBounds = rect;
			this.GetChartHost().GetUpdateState().SetFlags(BorderFlag.PlotArea);
		}
	}

	ChartElementKind IEnumSource.GetElementKind()
	{
		return ChartElementKind.PlotArea;
	}

	void IEnumSource.AddHandles(SelectionHandles handles)
	{
		handles.AddHandles(this.GetActiveRect(), DrawFlags.Resizable);
	}

	bool IEnumSource.HitTest(int x, int y)
	{
		return this.GetActiveRect().Contains(x, y);
	}

	internal abstract bool IsPrimary();

	internal abstract IntRectangle GetActiveRect();
}
