internal partial class FormulaNodes
{
	/// <summary>
	/// Base of functions called without arguments, such as TRUE() or the volatile value
	/// functions.
	/// </summary>
	internal abstract class ValueNodeBase : FormulaNodes.FormulaNode
	{
		internal ValueNodeBase(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags) : base(kind, flags, 0)
		{
		}
	}
}
