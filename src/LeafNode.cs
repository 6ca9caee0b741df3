/// <summary>
/// Base of formula nodes without operands (missing arguments, error constants). Two leaves match
/// when they have the same kind.
/// </summary>
internal abstract class LeafNode : FormulaNodes.FormulaNode
{
	internal LeafNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags) : base(kind, flags, 0)
	{
	}

	internal override bool MatchesNode(FormulaNodes.FormulaNode other)
	{
		return this.GetNodeType() == other.GetNodeType();
	}

	public override int GetHashCode()
	{
		return (int)this.GetNodeType();
	}
}
