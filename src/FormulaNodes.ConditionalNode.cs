internal partial class FormulaNodes
{
	internal sealed partial class ConditionalNode
	{
		/// <summary>
		/// IF(condition, whenTrue[, whenFalse]); whenFalse may be null.
		/// </summary>
		internal ConditionalNode(ArgumentTypes.FunctionKind kind, FormulaNode condition, FormulaNode whenTrue, FormulaNode whenFalse)
			: base(kind, ComputeFlags(kind, whenTrue, whenFalse), condition, whenTrue, whenFalse)
		{
		}

		/// <summary>
		/// The .xls function number of IF.
		/// </summary>
		internal override int FunctionId()
		{
			return (int)FuncNum.IF;
		}
	}
}
