internal partial class FormulaNodes
{
	/// <summary>
	/// After the sheets int_0 to int_1 of class720_0 were removed, each link to that workbook
	/// removes them too.
	/// </summary>
	internal sealed class RemoveSheetsAction
	{
		internal Workbook2 class720_0;

		internal int int_0;

		internal int int_1;

		internal void method_0(ExternalLink link)
		{
			link.RemoveSheets(this.class720_0, this.int_0, this.int_1);
		}
	}
}
