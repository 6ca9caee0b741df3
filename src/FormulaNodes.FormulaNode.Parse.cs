internal partial class FormulaNodes
{
	internal abstract partial class FormulaNode
	{
		/// <summary>
		/// Gives a parsed operand the class (reference, value or array) that its place in the
		/// formula calls for, as the parse location works it out from the kind of argument
		/// expected; the node is remade for that class when it differs. Tokens without a class
		/// (operators) are left as they are.
		/// </summary>
		internal static void smethod_2(ref CalcEngine.CellLocation location, ref FormulaNode node)
		{
			NodeCategory category = node.GetCategory();
			if (category == 0)
			{
				return;
			}
			NodeCategory wanted = location.ResolveSpaceOperator(category, node);
			if (wanted != category)
			{
				node = node.CreateNode(ref location, FormulaNode.CombineKind(node.GetNodeType(), wanted));
			}
		}
	}
}
