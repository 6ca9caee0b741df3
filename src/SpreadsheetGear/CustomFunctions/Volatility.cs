namespace SpreadsheetGear.CustomFunctions
{
	/// <summary>
	/// When a custom function is recalculated. The default (0) is not volatile.
	/// </summary>
	public enum Volatility
	{
		VolatileEveryInstance = 1
	}
}
