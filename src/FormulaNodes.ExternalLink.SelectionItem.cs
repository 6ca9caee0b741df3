internal partial class FormulaNodes
{
	internal sealed partial class ExternalLink
	{
		internal struct SelectionItem
		{
		}
	}
}
