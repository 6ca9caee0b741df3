internal partial class FormulaNodes
{
	internal sealed class BoolValue : FormulaNodes.FormulaNode
	{
	}
}
