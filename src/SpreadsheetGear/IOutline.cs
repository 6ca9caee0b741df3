namespace SpreadsheetGear
{
	public interface IOutline
	{
		SummaryColumn SummaryColumn { get; set; }
		SummaryRow SummaryRow { get; set; }
		/// <summary>
		/// Sets the row and column levels to show in one call.
		/// </summary>
		void ShowLevels(int rowLevels, int columnLevels);
	}
}
