internal partial class FormulaNodes
{
	internal class FormulaSlot
	{
	}
}
