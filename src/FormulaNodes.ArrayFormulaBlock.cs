internal partial class FormulaNodes
{
	internal class ArrayFormulaBlock
	{
	}
}
