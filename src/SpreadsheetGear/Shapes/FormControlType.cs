namespace SpreadsheetGear.Shapes
{
	public enum FormControlType
	{
		/// <summary>
		/// ButtonControl is 0, so it is the default.
		/// </summary>
		ButtonControl,
		CheckBox,
		DropDown,
		GroupBox,
		Label,
		ListBox,
		OptionButton,
		ScrollBar,
		Spinner
	}
}
