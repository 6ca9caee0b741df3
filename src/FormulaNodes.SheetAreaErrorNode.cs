internal partial class FormulaNodes
{
	/// <summary>
	/// The #REF! left of an area reference to another sheet (a 3-D area error token): a
	/// SheetErrorNode whose token carries eight unused bytes after the sheet instead of four.
	/// </summary>
	internal sealed class SheetAreaErrorNode : SheetErrorNode
	{
		internal SheetAreaErrorNode(FormulaNodes.ArgumentTypes.FunctionKind A_0, FormulaNodes.ArrayFormulaBlock A_1)
			: base(A_0, A_1)
		{
		}

		internal override FormulaNode CloneWith(NodeVisitor A_0)
		{
			ArrayFormulaBlock target = A_0.MapSheet(this.GetSheet());
			// Even without a forced copy, a new node is built when the visitor maps the sheet
			// to a different one.
			if (!A_0.AlwaysCopy() && target == this.GetSheet())
			{
				return this;
			}
			return A_0.Intern(new SheetAreaErrorNode(this.GetNodeType(), target));
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
		{
			A_0.struct52_1.WriteKind(this.GetNodeType());
			A_0.struct52_1.method_4(this.GetSheet());
			A_0.struct52_1.WriteZeros(8);
		}
	}
}
