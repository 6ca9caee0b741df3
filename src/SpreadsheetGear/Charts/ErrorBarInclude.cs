namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Which halves of an error bar are shown.
	/// </summary>
	public enum ErrorBarInclude
	{
		None = 0,
		MinusValues = 1,
		PlusValues = 2,
		Both = 3
	}
}
