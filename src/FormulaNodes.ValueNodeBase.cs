internal partial class FormulaNodes
{
	/// <summary>
	/// Base of functions called without arguments, such as TRUE() or the volatile value
	/// functions.
	/// </summary>
	internal abstract class ValueNodeBase : FormulaNodes.ArgumentNode
	{
		internal ValueNodeBase(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags) : base(kind, flags, 0)
		{
		}

		/// <summary>
		/// Without arguments there is nothing for the visitor to change.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
		{
			return this;
		}
	}
}
