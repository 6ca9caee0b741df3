internal partial class FormulaNodes
{
	internal sealed partial class CellReference3
	{
		internal sealed class CellRecordInfo : PooledItem<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo>.LocalPool, SpreadsheetGear.INames
		{
		}
	}
}
