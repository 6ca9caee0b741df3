namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Trendline types. Linear is stored as a polynomial of order 1.
	/// </summary>
	public enum TrendlineType
	{
		Linear = -1,
		Polynomial = 0,
		Exponential = 1,
		Logarithmic = 2,
		Power = 3,
		MovingAvg = 4
	}
}
