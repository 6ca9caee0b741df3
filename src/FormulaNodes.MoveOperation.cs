internal partial class FormulaNodes
{
	internal sealed class MoveOperation
	{
	}
}
