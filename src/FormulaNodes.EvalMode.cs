internal partial class FormulaNodes
{
	/// <summary>
	/// How far a node's operands are resolved. Modes are ordered, and MaxValueKind raises a mode
	/// to at least another.
	/// </summary>
	internal enum EvalMode
	{
		Reference,
		Value,
		OnDemand,
	}
}
