/// <summary>
/// Forwards a key handler and chart builder to CellInputHandler, adding nothing.
/// </summary>
internal class ContextRecordBinder : CellInputHandler
{
	internal ContextRecordBinder(KeyHandlerBase keyHandler, ChartBuilderBase chartBuilder) : base(keyHandler, chartBuilder)
	{
	}
}
