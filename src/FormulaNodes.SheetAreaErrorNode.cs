internal partial class FormulaNodes
{
	/// <summary>
	/// The #REF! left of an area reference to another sheet (a 3-D area error token): a
	/// SheetErrorNode whose token carries eight unused bytes after the sheet instead of four.
	/// </summary>
	internal sealed class SheetAreaErrorNode : SheetErrorNode
	{
		internal SheetAreaErrorNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.ArrayFormulaBlock block)
			: base(kind, block)
		{
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			ArrayFormulaBlock target = visitor.MapSheet(this.GetSheet());
			// Even without a forced copy, a new node is built when the visitor maps the sheet
			// to a different one.
			if (!visitor.AlwaysCopy() && target == this.GetSheet())
			{
				return this;
			}
			return visitor.Intern(new SheetAreaErrorNode(this.GetNodeType(), target));
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			state.TokenWriter.WriteKind(this.GetNodeType());
			state.TokenWriter.method_4(this.GetSheet());
			state.TokenWriter.WriteZeros(8);
		}
	}
}
