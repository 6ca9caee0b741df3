namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// What the size value of a bubble chart represents.
	/// </summary>
	public enum SizeRepresents
	{
		Area = 1,
		Width = 2
	}
}
