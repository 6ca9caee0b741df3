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

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			this.operand.BindTo(ref state, result);
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			this.operand.Emit(ref state, result);
		}

		/// <summary>
		/// A wrapper resolves as its operand does.
		/// </summary>
		internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode)
		{
			return this.operand.Resolve(ref state, index, mode);
		}

		/// <summary>
		/// The node takes its operand's flags again.
		/// </summary>
		internal override void Accept(CalcEngine engine)
		{
			this.operand.Accept(engine);
			this.method_44(engine, this.operand.GetFlags());
		}

		/// <summary>
		/// A wrapper writes its operand's text.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer)
		{
			this.operand.WriteFormulaText(ref state, parent, ref buffer);
		}

		/// <summary>
		/// A wrapper adds no token of its own.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			this.operand.WriteBytecode(ref state);
		}

		internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink sink)
		{
			this.operand.Compile(ref state, sink);
		}
	}
}
