internal partial class FormulaNodes
{
	internal struct IterationState
	{
		internal enum AccumulatorMode
		{
		}
	}
}
