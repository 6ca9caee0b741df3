namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The gridlines of an axis.
	/// </summary>
	public interface IGridlines
	{
		IChartFormat Format { get; }
	}
}
