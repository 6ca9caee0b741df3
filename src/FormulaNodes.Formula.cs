internal partial class FormulaNodes
{
	internal class Formula
	{
	}
}
