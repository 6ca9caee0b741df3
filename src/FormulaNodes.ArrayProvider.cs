internal partial class FormulaNodes
{
	internal sealed class ArrayProvider : FormulaNodes.FormulaNode
	{
	}
}
