/// <summary>
/// Passes the input handler and chart builder unchanged to ChartToolBase and adds no behavior of
/// its own.
/// </summary>
internal class ShapeBaseShim : ChartToolBase
{
	internal ShapeBaseShim(SheetInputHandler inputHandler, ChartBuilderBase builder) : base(inputHandler, builder) {}
}
