namespace SpreadsheetGear.Commands
{
	/// <summary>
	/// How the command manager treats a command for undo.
	/// </summary>
	public enum CommandUndoSupport
	{
		None,
		Ignore,
		Full
	}
}
