using SpreadsheetGear.Charts;

internal abstract class ChartRendererBase : IChartHost
{
	private IChart sourceChart;

	private ChartAdapter GetAdapter()
	{
		// Assumes the chart given to the constructor is a ChartAdapter, or the cast throws
		// InvalidCastException.
		return (ChartAdapter)sourceChart;
	}

	IChart IChartHost.Chart()
	{
		return sourceChart;
	}

	ChartAdapter.SelectionState IChartHost.ChartInfo()
	{
		return null;
	}

	internal abstract RenderContext CreateContext(ViewMetrics metrics);

	internal ChartRendererBase(IChart chart)
	{
		sourceChart = chart;
	}

	internal void Render(ViewMetrics metrics)
	{
		ChartAdapter.ChartArea2 chart = GetAdapter().GetChartArea();
		ChartLayoutController controller = new ChartLayoutController(this);
		// A new controller has no builder yet, so every part is flagged for the first layout, as the
		// print path does.
		controller.GetUpdateState().SetFlags(BorderFlag.All);
		// The context is disposed once the refresh completes.
		using (RenderContext context = CreateContext(metrics))
		{
			int hAlign = metrics.GetIndentFromPosition(chart.GetWidth());
			int vAlign = metrics.GetRowOverflow(chart.GetHeight());
			controller.SetSize(hAlign, vAlign);
			controller.Refresh(context);
		}
	}
}
