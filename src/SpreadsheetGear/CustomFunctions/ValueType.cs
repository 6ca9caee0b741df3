namespace SpreadsheetGear.CustomFunctions
{
	/// <summary>
	/// The type of a custom function's value.
	/// </summary>
	public enum ValueType
	{
		Error,
		Text,
		Number,
		Logical
	}
}
