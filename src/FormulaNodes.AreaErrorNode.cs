internal partial class FormulaNodes
{
	/// <summary>
	/// The #REF! left of an area reference (an area error token): an ErrorValueNode whose token
	/// carries eight unused bytes instead of four.
	/// </summary>
	internal sealed class AreaErrorNode : ErrorValueNode
	{
		internal AreaErrorNode(FormulaNodes.ArgumentTypes.FunctionKind kind)
			: base(kind)
		{
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			// A node with no sheet has nothing to remap, so it is copied only when the visitor
			// asks for copies.
			if (!visitor.AlwaysCopy())
			{
				return this;
			}
			return visitor.Intern(new AreaErrorNode(this.GetNodeType()));
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			state.TokenWriter.WriteKind(this.GetNodeType());
			state.TokenWriter.WriteZeros(8);
		}
	}
}
