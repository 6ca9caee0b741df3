internal partial class FormulaNodes
{
	/// <summary>
	/// A logical constant (TRUE or FALSE typed as a value). The engine holds one shared node for
	/// each value (CalcEngine.GetBool).
	/// </summary>
	internal sealed class BoolValue : FormulaNodes.FormulaNode
	{
		private readonly bool value;

		internal BoolValue(bool value) : base(FormulaNodes.ArgumentTypes.FunctionKind.Boolean, FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Boolean, 0)
		{
			this.value = value;
		}

		internal override bool MatchesNode(FormulaNodes.FormulaNode other)
		{
			return this.value == ((FormulaNodes.BoolValue)other).value;
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2((int)this.GetNodeType(), this.value ? 1 : 0);
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			result.method_13(this.value);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			result.method_13(this.value);
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			return this.value;
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.value ? 1.0 : 0.0;
		}

		/// <summary>
		/// A constant is the same in every copy.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
		{
			return this;
		}

		internal override void Accept(CalcEngine engine)
		{
			this.flags = FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Boolean;
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer)
		{
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			buffer.Append(state.GetActiveCalculator().BooleanText(this.value));
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// The Boolean token and its byte, 1 for TRUE.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			state.Serializer.WriteKind(this.GetNodeType());
			state.Serializer.WriteByte(this.value ? 1 : 0);
		}
	}
}
