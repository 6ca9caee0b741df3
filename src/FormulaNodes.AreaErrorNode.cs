internal partial class FormulaNodes
{
	/// <summary>
	/// The #REF! left of an area reference (an area error token): an ErrorValueNode whose token
	/// carries eight unused bytes instead of four.
	/// </summary>
	internal sealed class AreaErrorNode : ErrorValueNode
	{
		internal AreaErrorNode(FormulaNodes.ArgumentTypes.FunctionKind A_0)
			: base(A_0)
		{
		}

		internal override FormulaNode CloneWith(NodeVisitor A_0)
		{
			// A node with no sheet has nothing to remap, so it is copied only when the visitor
			// asks for copies.
			if (!A_0.AlwaysCopy())
			{
				return this;
			}
			return A_0.Intern(new AreaErrorNode(this.GetNodeType()));
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
		{
			A_0.struct52_1.WriteKind(this.GetNodeType());
			A_0.struct52_1.WriteZeros(8);
		}
	}
}
