namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The tick labels of an axis.
	/// </summary>
	public interface ITickLabels
	{
		IFont Font { get; }
		string NumberFormat { get; set; }
		bool NumberFormatLinked { get; set; }
		int Orientation { get; set; }
	}
}
