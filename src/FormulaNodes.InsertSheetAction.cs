internal partial class FormulaNodes
{
	/// <summary>
	/// After a sheet was inserted at int_0 in class720_0, each link to that workbook inserts it
	/// too.
	/// </summary>
	internal sealed class InsertSheetAction
	{
		internal Workbook2 class720_0;

		internal int int_0;

		internal void method_0(ExternalLink link)
		{
			link.InsertSheet(this.class720_0, this.int_0);
		}
	}
}
