/*
 * Builds a GraphicsContext for chart drawing, taking the Graphics from view metrics expected to be
 * a GdiRenderer, and switches chart mode on.
 */
using SpreadsheetGear.Charts;

internal class ChartRendererFactory : ChartRendererBase
{
	internal ChartRendererFactory(IChart chart)
		: base(chart)
	{
	}

	internal override RenderContext CreateContext(ViewMetrics metrics)
	{
		GraphicsContext context = new GraphicsContext();
		GdiRenderer renderer = metrics as GdiRenderer;
		context.Initialize(renderer.GetGraphics(), metrics, false, false, false);
		context.SetChartMode(true);
		return context;
	}
}
