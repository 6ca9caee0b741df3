internal partial class FormulaNodes
{
	/// <summary>
	/// A node with exactly one operand, such as a parenthesis or a wrapper that replaces an
	/// operand's value. Node questions such as ReturnsNumber are passed on to the operand.
	/// </summary>
	internal abstract class UnaryNode : FormulaNodes.FormulaNode
	{
		protected FormulaNodes.FormulaNode operand;

		/// <summary>
		/// The node takes its operand's flags.
		/// </summary>
		internal UnaryNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode operand) : this(kind, operand.GetFlags(), operand)
		{
		}

		internal UnaryNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode operand) : base(kind, flags, 1)
		{
			this.operand = operand;
		}

		internal override FormulaNodes.FormulaNode GetChild(int index)
		{
			return this.operand;
		}

		internal override void SetChild(int index, FormulaNodes.FormulaNode child)
		{
			this.operand = child;
		}

		/// <summary>
		/// Stores the flags recomputed by Accept. As in the constructor, array-class kinds keep
		/// flag_13.
		/// </summary>
		internal void AcceptFlags(CalcEngine engine, FormulaNodes.FunctionFlags flags)
		{
			if (FormulaNodes.IsHighVariant(this.GetNodeType()))
			{
				flags |= FormulaNodes.FunctionFlags.flag_13;
			}
			this.flags = flags;
		}
	}
}
