internal partial class FormulaNodes
{
	internal abstract class FormulaSelector : FormulaNodes.FormulaNode
	{
	}
}
