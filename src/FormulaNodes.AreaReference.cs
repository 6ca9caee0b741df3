internal partial class FormulaNodes
{
	internal class AreaReference
	{
	}
}
