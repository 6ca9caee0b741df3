namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Error bar end styles.
	/// </summary>
	public enum EndStyleCap
	{
		NoCap = 0,
		Cap = 1
	}
}
