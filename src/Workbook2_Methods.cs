internal partial class Workbook2
{
	internal ItemEta GetActiveSubstream()
	{
		return this.normalStyle;
	}

	/// <summary>
	/// Calls method_17 on the new style before storing it.
	/// </summary>
	internal void SetActiveSubstream(ItemEta style)
	{
		style.method_17();
		this.normalStyle = style;
	}

	/// <summary>
	/// The visitor first gets the default cell format by reference, so it can replace it, and is
	/// then passed to each sheet's ForEachCell.
	/// </summary>
	internal void InvokeOnAllSheets(CellVisitor visitor)
	{
		visitor(ref this.defaultCellFormat);
		for (int i = 0; i < this.sheetCount; i++)
		{
			this.sheetArray[i].ForEachCell(visitor);
		}
	}

	internal CellFormat2 GetChartsSubstream()
	{
		return this.defaultCellFormat;
	}

	/// <summary>
	/// Calls method_17 on the new format and drops the previous one before storing the new one.
	/// </summary>
	internal void SetChartsSubstream(CellFormat2 format)
	{
		format.method_17();
		if (this.defaultCellFormat != null)
		{
			this.defaultCellFormat.Drop();
		}
		this.defaultCellFormat = format;
	}
}
