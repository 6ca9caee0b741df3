namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The axes of a chart.
	/// </summary>
	public interface IAxes
	{
		IAxis this[AxisType axisType] { get; }
		IAxis this[AxisType axisType, AxisGroup axisGroup] { get; }
	}
}
