namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The fill and line format of a chart element.
	/// </summary>
	public interface IChartFormat
	{
		SpreadsheetGear.Shapes.IFillFormat Fill { get; }
		SpreadsheetGear.Shapes.ILineFormat Line { get; }
	}
}
