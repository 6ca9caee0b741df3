internal partial class FormulaNodes
{
	internal class ChartEventArgs
	{
	}
}
