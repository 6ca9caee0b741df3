internal partial class FormulaNodes
{
	internal sealed partial class ConcatenateNode
	{
		/// <summary>
		/// The kind is fixed to Concatenate, whatever operands are passed.
		/// </summary>
		internal ConcatenateNode(FormulaNode left, FormulaNode right)
			: base(ArgumentTypes.FunctionKind.Concatenate, FunctionFlags.Text | FunctionFlags.flag_15, left, right)
		{
		}
	}
}
