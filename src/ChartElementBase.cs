internal abstract class ChartElementBase
{
	internal ChartElementBase(ViewControllerBase controller) { }
}
