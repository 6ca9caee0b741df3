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

		internal override bool MatchesNode(FormulaNodes.FormulaNode other)
		{
			FormulaNodes.BinaryNode2 node = (FormulaNodes.BinaryNode2)other;
			return this.GetNodeType() == node.GetNodeType() && object.ReferenceEquals(this.left, node.left) && object.ReferenceEquals(this.right, node.right);
		}

		/// <summary>
		/// Equal nodes (see MatchesNode) hash alike: the kind and the operands' identities.
		/// </summary>
		public override int GetHashCode()
		{
			return Hashing.Mix3((int)this.GetNodeType(), this.left.GetBaseHashCode(), this.right.GetBaseHashCode());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			this.EvaluatePair(ref state, result, this.left, this.right);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperands(engine, this.GetFlags(), this.left, this.right);
		}

		/// <summary>
		/// The node's own result kind narrowed by both operands', as BinaryNode does; both operands
		/// are resolved, so each can name the block the formula depends on.
		/// </summary>
		internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode)
		{
			return FormulaNodes.FormulaNode.GetResultKind(this.GetFlags()) & this.left.Resolve(ref state, index, mode) & this.right.Resolve(ref state, index, mode);
		}

		/// <summary>
		/// The operator as written between the operands, such as "-" or "&lt;=".
		/// </summary>
		protected abstract string OperatorText(ref CalcEngine.EvalState state);

		/// <summary>
		/// Left operand, operator, right operand; the white space kept by parent goes around the
		/// operator.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer)
		{
			this.left.WriteFormulaText(ref state, null, ref buffer);
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			buffer.Append(this.OperatorText(ref state));
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
			this.right.WriteFormulaText(ref state, null, ref buffer);
		}
	}
}
