internal partial class FormulaNodes
{
	/// <summary>
	/// A binary operator node (arithmetic, comparison, concatenation). Unlike BinaryNode, which
	/// combines references, it works on the operands' values. The node inherits the operands'
	/// flags through the FormulaNode constructor.
	/// </summary>
	internal abstract class BinaryNode2 : FormulaNodes.FormulaNode
	{
		protected FormulaNodes.FormulaNode left;

		protected FormulaNodes.FormulaNode right;

		internal BinaryNode2(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right) : base(kind, flags, left.GetFlags() | right.GetFlags(), 2)
		{
			this.left = left;
			this.right = right;
		}

		/// <summary>
		/// Index 0 is the left operand; any other index is the right one.
		/// </summary>
		internal override FormulaNodes.FormulaNode GetChild(int index)
		{
			if (index != 0)
			{
				return this.right;
			}
			return this.left;
		}

		internal override void SetChild(int index, FormulaNodes.FormulaNode child)
		{
			if (index == 0)
			{
				this.left = child;
				return;
			}
			this.right = child;
		}

		/// <summary>
		/// Recomputes the flags after Accept, the same way the constructor does: the operands'
		/// inheritable flags are merged in, and array-class kinds keep flag_13.
		/// </summary>
		internal void AcceptOperands(CalcEngine engine, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right)
		{
			left.Accept(engine);
			right.Accept(engine);
			if (FormulaNodes.IsHighVariant(this.GetNodeType()))
			{
				flags |= FormulaNodes.FunctionFlags.flag_13;
			}
			FormulaNodes.FunctionFlags inherited = left.GetFlags() | right.GetFlags();
			if ((flags & FormulaNodes.FunctionFlags.Constant) == 0)
			{
				flags |= inherited & FormulaNodes.FunctionFlags.flag_19;
			}
			else
			{
				flags |= inherited & FormulaNodes.FunctionFlags.flag_4;
			}
			this.flags = flags;
		}
	}
}
