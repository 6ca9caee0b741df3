namespace SpreadsheetGear
{
	public interface IPane
	{
		/// <summary>
		/// Index is read-only; panes are reached through IPanes.
		/// </summary>
		int Index { get; }
		int ScrollColumn { get; set; }
		int ScrollRow { get; set; }
		void Activate();
	}
}
