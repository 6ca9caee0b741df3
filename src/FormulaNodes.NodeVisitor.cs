internal partial class FormulaNodes
{
	internal class NodeVisitor
	{
	}
}
