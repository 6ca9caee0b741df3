namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Why cell editing begins (CellBeginEditEventArgs.Reason). The values are those of the view's
	/// internal edit reason (DataType), which WorkbookView casts to this type; value 1 is never
	/// passed.
	/// </summary>
	public enum CellBeginEditReason
	{
		/// <summary>Editing begins in the formula bar.</summary>
		FormulaBar = 0,
		/// <summary>A key begins the edit: F2, Backspace or a typed character.</summary>
		Keyboard = 2,
		/// <summary>The mouse begins the edit, as a double-click on the cell does.</summary>
		Mouse = 3,
		/// <summary>A command begins the edit, as editing a comment or inserting a text box does.</summary>
		Command = 4
	}
}
