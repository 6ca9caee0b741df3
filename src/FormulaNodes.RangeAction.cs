internal partial class FormulaNodes
{
	internal sealed class RangeAction
	{
	}
}
