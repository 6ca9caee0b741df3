namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// The series of a chart or of a chart group.
	/// </summary>
	public interface ISeriesCollection
	{
		int Count { get; }
		ISeries this[int index] { get; }
		ISeries Add();
	}
}
