internal partial class FormulaNodes
{
	/// <summary>
	/// The addition operator (left + right).
	/// </summary>
	internal class AddNode : FormulaNodes.BinaryNode2
	{
		internal AddNode(FormulaNode left, FormulaNode right) : base(ArgumentTypes.FunctionKind.Add, FunctionFlags.Number | FunctionFlags.flag_15, left, right)
		{
		}

		/// <summary>
		/// The left operand is read before the right one, so any error raised on the left is
		/// recorded first.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.method_54(ref state, this.left.ReadDouble(ref state) + this.right.ReadDouble(ref state));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.method_54(ref state, first.EvaluateDouble(ref state) + second.EvaluateDouble(ref state));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreCheckedNumber(ref state, this.left.ReadDouble(ref state) + this.right.ReadDouble(ref state));
		}

		/// <summary>
		/// This path and ReadCoordinate pass the sum through a check; BindTo, ApplyPair and
		/// StoreNumber hand it on unchecked.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ValidateNumber(this.left.ReadDouble(ref state) + this.right.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Accumulator.Add(this.left.ReadDouble(ref state) + this.right.ReadDouble(ref state));
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = this.left;
			FormulaNode second = this.right;
			// When the visitor changes neither operand, this node is shared as is instead of being
			// rebuilt and interned.
			if (!visitor.VisitOperands(ref first, ref second))
			{
				return this;
			}
			return visitor.Intern(new AddNode(first, second));
		}

		protected override string OperatorText(ref CalcEngine.EvalState state)
		{
			return "+";
		}
	}
}
