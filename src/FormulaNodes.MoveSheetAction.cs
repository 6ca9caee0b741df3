internal partial class FormulaNodes
{
	/// <summary>
	/// After a sheet of class720_0 moved from int_0 to int_1, each link to that workbook moves it
	/// too.
	/// </summary>
	internal sealed class MoveSheetAction
	{
		internal Workbook2 class720_0;

		internal int int_0;

		internal int int_1;

		internal void method_0(ExternalLink link)
		{
			link.MoveSheet(this.class720_0, this.int_0, this.int_1);
		}
	}
}
