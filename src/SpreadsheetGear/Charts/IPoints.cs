namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The data points of a series.
	/// </summary>
	public interface IPoints
	{
		IPoint this[int index] { get; }
		int Count { get; }
	}
}
