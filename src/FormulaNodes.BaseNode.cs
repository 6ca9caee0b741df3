internal partial class FormulaNodes
{
	internal abstract partial class BaseNode
	{
		/// <summary>
		/// third may be null (a function given two arguments); the node then has two children.
		/// </summary>
		internal BaseNode(ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode first, FormulaNode second, FormulaNode third)
			: base(kind, flags, first.GetFlags() | second.GetFlags() | (third != null ? third.GetFlags() : FunctionFlags.None), third != null ? 3 : 2)
		{
			firstArgument = first;
			secondArgument = second;
			thirdArgument = third;
		}
	}
}
