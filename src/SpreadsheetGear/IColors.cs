namespace SpreadsheetGear
{
	public interface IColors
	{
		Color this[int index] { get; }

		int Count { get; }
	}
}
