internal partial class FormulaNodes
{
	/// <summary>
	/// Addition whose left side is the stored constant, so only the right operand is evaluated. The constant is carried over when the node is cloned.
	/// </summary>
	internal sealed class ConstantPlusNode : FormulaNodes.AddNode
	{
		private double constant;

		internal ConstantPlusNode(FormulaNode left, FormulaNode right, double constant) : base(left, right)
		{
			this.constant = constant;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.method_54(ref state, this.constant + this.right.ReadDouble(ref state));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter input, ResultSink sink)
		{
			sink.method_54(ref state, this.constant + input.EvaluateDouble(ref state));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// Only the right operand is handed to EvaluateSingle; the left node is never
			// evaluated.
			this.EvaluateSingle(ref state, result, this.right);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreCheckedNumber(ref state, this.constant + this.right.ReadDouble(ref state));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ValidateNumber(this.constant + this.right.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Accumulator.Add(this.constant + this.right.ReadDouble(ref state));
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = this.left;
			FormulaNode second = this.right;
			if (!visitor.VisitOperands(ref first, ref second))
			{
				// When the visitor reports no change, this same node is kept instead of a copy.
				return this;
			}
			// The constant is passed to the new node; without it the clone would lose the stored
			// value.
			return visitor.Intern(new ConstantPlusNode(first, second, this.constant));
		}
	}
}
