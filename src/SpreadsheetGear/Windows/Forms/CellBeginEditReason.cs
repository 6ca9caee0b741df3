namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Why cell editing begins (CellBeginEditEventArgs.Reason).
	/// </summary>
	public enum CellBeginEditReason
	{
	}
}
