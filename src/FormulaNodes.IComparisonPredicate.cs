internal partial class FormulaNodes
{
	/// <summary>
	/// Test gets the integer result of a comparison and says whether the predicate accepts it.
	/// </summary>
	internal interface IComparisonPredicate
	{
		bool Test(int comparison);
	}
}
