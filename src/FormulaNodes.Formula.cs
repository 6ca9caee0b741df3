internal partial class FormulaNodes
{
	/// <summary>
	/// An entry of the engine's shared set of formulas (see CalcEngine.InternReference): the set
	/// keeps one instance of equal entries. Nothing in the code makes one, so equal means the same
	/// instance.
	/// </summary>
	internal class Formula : IdentifiedObject, IKeyedSet<Formula>
	{
		bool IKeyedSet<Formula>.IsEquivalentTo(Formula other)
		{
			return object.ReferenceEquals(this, other);
		}
	}
}
