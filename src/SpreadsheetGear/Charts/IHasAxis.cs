namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Whether a chart shows each axis.
	/// </summary>
	public interface IHasAxis
	{
		bool this[AxisType axisType, AxisGroup axisGroup] { get; set; }
	}
}
