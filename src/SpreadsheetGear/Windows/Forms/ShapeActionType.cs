namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// The user action on a shape that raised a ShapeAction event.
	/// </summary>
	public enum ShapeActionType
	{
		Click,
		CheckStateChanged,
		SelectedIndexChanged,
		ValueChanged,
		DoubleClick,
		TextChanged
	}
}
