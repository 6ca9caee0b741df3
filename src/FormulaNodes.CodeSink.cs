using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// Keeps the white space of formula text as stored in .xls: a node wrapped with the data word
	/// of an Attribute token with the Space flag (low byte the kind of space, high byte the
	/// count). Kinds with bit 2 clear come before the wrapped node; the others come before its
	/// closing token, where the node asks the sink to write itself.
	/// </summary>
	internal sealed class CodeSink : FormulaNodes.UnaryNode
	{
		internal readonly ushort attribute;

		internal CodeSink(ushort attribute, FormulaNodes.FormulaNode node) : base(node.GetNodeType(), node)
		{
			this.attribute = attribute;
		}

		internal override bool MatchesNode(FormulaNodes.FormulaNode other)
		{
			FormulaNodes.CodeSink sink = (FormulaNodes.CodeSink)other;
			return this.attribute == sink.attribute && object.ReferenceEquals(this.operand, sink.operand);
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2(this.attribute, this.operand.GetBaseHashCode());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			this.operand.Emit(ref state, result);
		}

		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
		{
			FormulaNodes.FormulaNode copy = this.operand.CloneWith(visitor);
			if (object.ReferenceEquals(copy, this.operand))
			{
				return this;
			}
			return visitor.Intern(new FormulaNodes.CodeSink(this.attribute, copy));
		}

		internal override void Accept(CalcEngine engine)
		{
			this.operand.Accept(engine);
			this.method_44(engine, this.operand.GetFlags());
		}

		/// <summary>
		/// The wrapped node writes its text with this sink as its parent, which adds the space.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer)
		{
			this.operand.WriteFormulaText(ref state, this, ref buffer);
		}

		/// <summary>
		/// A token without operands gets the Attribute token just before it; a node with operands
		/// writes it before its own closing token (Compile).
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			if (this.operand.ArgumentCount() == 0)
			{
				this.WriteAttribute(ref state);
				this.operand.WriteBytecode(ref state);
				return;
			}
			this.operand.Compile(ref state, this);
		}

		/// <summary>
		/// Writes the Attribute token that records the space.
		/// </summary>
		internal void WriteAttribute(ref CalcEngine.EvalState state)
		{
			state.Serializer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
			state.Serializer.WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags.Space);
			state.Serializer.WriteUInt16(this.attribute);
		}
	}
}
