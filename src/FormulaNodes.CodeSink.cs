internal partial class FormulaNodes
{
	internal sealed class CodeSink : FormulaNodes.UnaryNode
	{
	}
}
